/*
 * Holds a level's metadata together with its ItemsList for JSON round trips. AddItem mirrors
 * ItemsList.AddItem case for case and collects scene objects into private lists. Serialize copies
 * those lists into the nested items arrays once and writes the whole object with JsonUtility.
 * DeSerialize overwrites the fields from JSON and marks the data as already converted. As in
 * ItemsList, every AddItem call must come before the first Serialize.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelSerializer
{
    public string uuid;
    public string cloned_from;
    public string name;
    public string screenshot;
    public int[] tutorial_images;
    public int version;
    /// <summary>
    /// Dates stay as the raw strings found in the JSON and are not parsed.
    /// </summary>
    public string modified;
    public string created;
    public string created_by_username;
    public string created_by_id;
    public int likes;
    public int dislikes;
    public int length;
    public LevelState state;

    /// <summary>
    /// The nested ItemsList is written as a JSON object of its public arrays, and the lists below,
    /// not its own, feed those arrays.
    /// </summary>
    public ItemsList items = new ItemsList(string.Empty);
    /// <summary>
    /// Set by the first Serialize or by DeSerialize; while false, Serialize refills items from the
    /// lists.
    /// </summary>
    private bool _itemsListConverted = false;

    private List<SimpleCoord> _fruits = new List<SimpleCoord>();
    private List<LineCoord> _fruitsLines = new List<LineCoord>();
    private List<FruitsPatternCoord> _fruitsPatterns = new List<FruitsPatternCoord>();
    private List<SimpleCoord> _cactus = new List<SimpleCoord>();
    private List<BumperCoord> _bumpers = new List<BumperCoord>();
    private List<SimpleCoord> _birds = new List<SimpleCoord>();
    private List<SimpleCoord> _invincibles = new List<SimpleCoord>();
    private List<SimpleCoord> _chilis = new List<SimpleCoord>();
    private List<SimpleCoord> _capes = new List<SimpleCoord>();
    private List<SimpleCoord> _magnets = new List<SimpleCoord>();
    private List<PlatformCoord> _platforms = new List<PlatformCoord>();
    private List<SandCoord> _sands = new List<SandCoord>();
    private List<StegoCoord> _stegos = new List<StegoCoord>();

    /// <summary>
    /// Names are matched exactly, so objects must carry their prefab names; unknown names are only
    /// logged.
    /// </summary>
    public void AddItem(GameObject item)
    {
        switch (item.name)
        {
            case "fruit":
            case "cactus":
            case "bird":
            case "invincible":
            case "chili":
            case "cape":
            case "magnet":
                SimpleCoord coord = new SimpleCoord(item.transform.position.x, item.transform.position.y);
                if (item.name == "fruit")
                {
                    _fruits.Add(coord);
                }
                else if (item.name == "cactus")
                {
                    _cactus.Add(coord);
                }
                else if (item.name == "bird")
                {
                    _birds.Add(coord);
                }
                else if (item.name == "invincible")
                {
                    _invincibles.Add(coord);
                }
                else if (item.name == "chili")
                {
                    _chilis.Add(coord);
                }
                else if (item.name == "cape")
                {
                    _capes.Add(coord);
                }
                else if (item.name == "magnet")
                {
                    _magnets.Add(coord);
                }
                break;

            case "line":
                FruitsLine line = item.GetComponent<FruitsLine>();
                // Uses the world positions of the three handles, each snapped to cells by
                // SimpleCoord.
                LineCoord lineCoord = new LineCoord(line.leftHandle.transform.position, line.rightHandle.transform.position, line.middleHandle.transform.position, line.GetNbFruits());
                _fruitsLines.Add(lineCoord);
                break;
            case "bumper":
                // Angles become whole degrees, and 359.7 rounds up to 360 rather than wrapping to
                // 0.
                BumperCoord bumperCoord = new BumperCoord(item.transform.position.x, item.transform.position.y, Mathf.RoundToInt(item.transform.eulerAngles.z));
                _bumpers.Add(bumperCoord);
                break;

            case "FruitsPattern":
                var fp = item.GetComponent<FruitsPattern>();
                var fruitsPatternCoord = new FruitsPatternCoord(item.transform.position.x, item.transform.position.y, fp.GetTitle());
                _fruitsPatterns.Add(fruitsPatternCoord);
                break;

            case "platform":
                PlatformCoord platformCoord = new PlatformCoord(item.transform.position.x, item.transform.position.y, item.GetComponent<Platform>().GetNbParts(), item.transform.eulerAngles.z);
                _platforms.Add(platformCoord);
                break;
            case "sand":
                SandCoord sandCoord = new SandCoord(item.transform.position.x, item.transform.position.y, item.GetComponent<Sand>().GetNbParts());
                _sands.Add(sandCoord);
                break;
            case "stego":
                // Requires a StegoEditor with both handles, and keeps only the handles' x
                // positions.
                var stegoCoord = new StegoCoord(item.transform.position.x, item.transform.position.y, item.GetComponent<StegoEditor>().leftHandle.transform.position.x, item.GetComponent<StegoEditor>().rightHandle.transform.position.x, item.GetComponent<StegoEditor>().GetDirection());
                _stegos.Add(stegoCoord);
                break;
            default:
                Debug.Log("Unsuported object: " + item.name);
                break;
        }
    }

    private void _convertedItemsListToArray()
    {
        // Replaces each array of the nested items with a new copy of the matching list.
        items.fruits = _fruits.ToArray();
        items.fruitsLines = _fruitsLines.ToArray();
        items.fruitsPatterns = _fruitsPatterns.ToArray();
        items.cactus = _cactus.ToArray();
        items.birds = _birds.ToArray();
        items.bumpers = _bumpers.ToArray();
        items.platforms = _platforms.ToArray();
        items.sands = _sands.ToArray();
        items.stegos = _stegos.ToArray();
        items.invincibles = _invincibles.ToArray();
        items.chilis = _chilis.ToArray();
        items.capes = _capes.ToArray();
        items.magnets = _magnets.ToArray();

        _itemsListConverted = true;
    }


    public string Serialize()
    {
        if (!_itemsListConverted)
        {
            _convertedItemsListToArray();
        }
        // The output includes the metadata fields and the nested items, while JsonUtility leaves
        // the private fields out.
        return JsonUtility.ToJson(this);
    }

    public void DeSerialize(string jsonString)
    {
        // Keys missing from the JSON keep their current values, so a missing items key keeps the
        // ItemsList created at construction.
        JsonUtility.FromJsonOverwrite(jsonString, this);
        // Marked as converted so a later Serialize writes the loaded items instead of the empty
        // lists.
        _itemsListConverted = true;
    }
}
