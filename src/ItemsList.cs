/*
 * Converts placed level objects to and from a grid-snapped JSON form. Each coordinate class
 * divides world positions by Constants.SNAP_GRID_SIZE and stores whole cell numbers. Subclasses
 * add a title, a part count, a rotation or patrol bounds. ItemsList either fills its public arrays
 * straight from JSON, or collects scene objects through AddItem into private lists that Serialize
 * copies into those arrays the first time it runs. The _itemsListConverted flag decides which
 * source Serialize writes, so every AddItem call must come before the first Serialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SimpleCoord
{
    public int x;
    public int y;

    public SimpleCoord(float x, float y)
    {
        // Math.Round with zero digits rounds halves to the even cell. With a grid size of 0.5, x =
        // 1.3 gives 2.6 and cell 3, while x = 1.25 gives 2.5 and cell 2.
        this.x = (int)Math.Round((x / Constants.SNAP_GRID_SIZE), 0);
        this.y = (int)Math.Round((y / Constants.SNAP_GRID_SIZE), 0);
    }


}

[Serializable]
public class LineCoord
{
    /// <summary>
    /// Snapped positions of a fruit line's three handles, plus how many fruits it holds.
    /// </summary>
    public SimpleCoord left;
    public SimpleCoord right;
    public SimpleCoord middle;
    public int nbFruits;

    public LineCoord(Vector2 left, Vector2 right, Vector2 middle, int nbFruits)
    {
        this.left = new SimpleCoord(left.x, left.y);
        this.right = new SimpleCoord(right.x, right.y);
        this.middle = new SimpleCoord(middle.x, middle.y);
        this.nbFruits = nbFruits;
    }
}

[Serializable]
public class FruitsPatternCoord : SimpleCoord
{
    public string title;

    public FruitsPatternCoord(float x, float y, string title) : base(x, y)
    {
        this.title = title;
    }
}

[Serializable]
public class SandCoord : SimpleCoord
{
    /// <summary>
    /// Part count for a sand strip; PlatformCoord reuses it for platform parts and adds a rotation.
    /// </summary>
    public int nbParts;

    public SandCoord(float x, float y, int nbParts) : base(x, y)
    {
        this.nbParts = nbParts;
    }
}

[Serializable]
public class PlatformCoord : SandCoord
{
    /// <summary>
    /// Kept as a float number of degrees, unlike BumperCoord, which rounds its angle to a whole
    /// number.
    /// </summary>
    public float rotation;

    public PlatformCoord(float x, float y, int nbParts, float rotation) : base(x, y, nbParts)
    {
        this.rotation = rotation;
    }
}

[Serializable]
public class BumperCoord : SimpleCoord
{
    public int rotation;

    public BumperCoord(float x, float y, int rotation) : base(x, y)
    {
        this.rotation = rotation;
    }
}


[Serializable]
public class StegoCoord : SimpleCoord
{
    /// <summary>
    /// Only the x of the two patrol handles is stored, snapped to cells the same way as the
    /// position.
    /// </summary>
    public int leftX;
    public int rightX;
    public int direction;

    public StegoCoord(float x, float y, float leftX, float rightX, int direction) : base(x, y)
    {
        this.leftX = (int)Math.Round((leftX / Constants.SNAP_GRID_SIZE), 0);
        this.rightX = (int)Math.Round((rightX / Constants.SNAP_GRID_SIZE), 0);
        this.direction = direction;
    }
}


/// <summary>
/// JsonUtility writes and reads only the public arrays. It skips the private lists and the flag, so
/// a JSON string carries only the arrays.
/// </summary>
[Serializable]
public class ItemsList
{
    public SimpleCoord[] fruits;
    public LineCoord[] fruitsLines;
    public FruitsPatternCoord[] fruitsPatterns;
    public SimpleCoord[] cactus;
    public BumperCoord[] bumpers;
    public SimpleCoord[] birds;
    public SimpleCoord[] invincibles;
    public SimpleCoord[] chilis;
    public SimpleCoord[] capes;
    public SimpleCoord[] magnets;
    public PlatformCoord[] platforms;
    public SandCoord[] sands;
    public StegoCoord[] stegos;
    /// <summary>
    /// Set after loading JSON or after the first copy from the lists; while false, Serialize
    /// rebuilds the arrays from the lists.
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

    public ItemsList(string jsonString)
    {
        // Keys missing from the JSON leave the matching array as it was, which is null for arrays
        // never assigned.
        JsonUtility.FromJsonOverwrite(jsonString, this);
        // Marking the data as converted stops a later Serialize from replacing the loaded arrays
        // with the empty lists.
        _itemsListConverted = true;
    }

    public ItemsList(List<GameObject> items)
    {
        foreach(GameObject item in items)
        {
            AddItem(item);
        }
    }

    public string Serialize()
    {
        // The copy runs only once, so items added after the first call never reach later output.
        if (!_itemsListConverted)
        {
            _convertItemsListToArray();
        }
        return JsonUtility.ToJson(this);
    }

    public void AddItem(GameObject item)
    {
        // Dispatch is on the exact GameObject name. An instance still carrying Unity's "(Clone)"
        // suffix falls through to the default case and is only logged.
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
                LineCoord lineCoord = new LineCoord(line.leftHandle.transform.position, line.rightHandle.transform.position, line.middleHandle.transform.position, line.GetNbFruits());
                _fruitsLines.Add(lineCoord);
                break;
            case "bumper":
                // eulerAngles.z lies in 0 to 360, so a tilt of -30 degrees is saved as 330, and
                // 89.6 rounds to 90.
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
                var stegoCoord = new StegoCoord(item.transform.position.x, item.transform.position.y, item.GetComponent<StegoEditor>().leftHandle.transform.position.x, item.GetComponent<StegoEditor>().rightHandle.transform.position.x, item.GetComponent<StegoEditor>().GetDirection());
                _stegos.Add(stegoCoord);
                break;
            default:
                Debug.Log("Unsuported object: " + item.name);
                break;
        }
    }

    private void _convertItemsListToArray()
    {
        fruits = _fruits.ToArray();
        fruitsLines = _fruitsLines.ToArray();
        fruitsPatterns = _fruitsPatterns.ToArray();
        cactus = _cactus.ToArray();
        birds = _birds.ToArray();
        bumpers = _bumpers.ToArray();
        platforms = _platforms.ToArray();
        sands = _sands.ToArray();
        stegos = _stegos.ToArray();
        invincibles = _invincibles.ToArray();
        chilis = _chilis.ToArray();
        capes = _capes.ToArray();
        magnets = _magnets.ToArray();

        _itemsListConverted = true;
    }
}
