/*
 * Turns a Level's scene objects into stored JSON and back. Save builds an ItemsList from
 * level.items, writes its JSON into level.items_list and hands the level to LevelsManager. Load
 * fetches a level by uuid, parses items_list and rebuilds the objects through LoadItems. LoadItems
 * creates one prefab instance per stored coordinate, converts cell indices back to world units,
 * and renames every instance to its prefab name so that AddItem recognises it on the next save.
 * Globals.gameState decides whether the objects are set up for editing or for play.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
    /// <summary>
    /// Prefab names must match the names ItemsList.AddItem switches on, since each instance takes
    /// its prefab's name.
    /// </summary>
    public GameObject fruitPrefab;
    public GameObject fruitsLinePrefab;
    public GameObject fruitsPatternPrefab;
    public GameObject bumperPrefab;
    public GameObject platformPrefab;
    public GameObject cactusPrefab;
    public GameObject sandPrefab;
    public GameObject stegoPrefab;
    public GameObject birdPrefab;
    public GameObject invinciblePrefab;
    public GameObject chiliPrefab;
    public GameObject capePrefab;
    public GameObject magnetPrefab;


    public void Save(Level level)
    {
        var items = new ItemsList(level.items);

        level.items_list = items.Serialize();
        // Tutorial images are always saved as an empty JSON array.
        level.tutorial_images_list = "[]";
        // The items JSON is written first so the stored level carries the current objects.
        LevelsManager.Instance.CreateOrUpdateLevel(level);
    }

    public Level Load(string uuid)
    {
        // When LevelsManager has no level for the uuid, this logs an error and returns null, so
        // callers must check the result.
        Level level = LevelsManager.Instance.GetLevel(uuid);
        if (level != null)
        {
            var itemsList = new ItemsList(level.items_list);
            level.items = LoadItems(itemsList);
            return level;
        }
        Debug.LogError("Level [" + uuid + "] not found");
        return null;
    }

    private List<GameObject> LoadItems(ItemsList items) 
    {
        var objects = new List<GameObject>();

        // Stored cells are multiplied back by the grid size: with a grid size of 0.5, cell (3, -2)
        // lands at (1.5, -1). Each instance is renamed because Instantiate appends "(Clone)" to
        // the name.
        foreach (SimpleCoord fruit in items.fruits)
        {
            GameObject fruitObj = Instantiate(fruitPrefab, new Vector3(fruit.x * Constants.SNAP_GRID_SIZE, fruit.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
            fruitObj.name = fruitPrefab.name;
            objects.Add(fruitObj);
        }
        // A null array, as left when the JSON lacks the key, just means there are no items of that
        // kind.
        if (items.fruitsLines != null)
        {
            foreach (LineCoord line in items.fruitsLines)
            {
                // The line object sits at the origin; Init places it from the three handle
                // positions and the fruit count.
                GameObject fruitsLineObj = Instantiate(fruitsLinePrefab, new Vector3(0, 0), Quaternion.identity);
                FruitsLine fl = fruitsLineObj.GetComponent<FruitsLine>();
                fl.Init(
                    new Vector2(line.left.x * Constants.SNAP_GRID_SIZE, line.left.y * Constants.SNAP_GRID_SIZE),
                    new Vector2(line.right.x * Constants.SNAP_GRID_SIZE, line.right.y * Constants.SNAP_GRID_SIZE),
                    new Vector2(line.middle.x * Constants.SNAP_GRID_SIZE, line.middle.y * Constants.SNAP_GRID_SIZE),
                    line.nbFruits
                );
                fruitsLineObj.name = fruitsLinePrefab.name;
                // The editor keeps the line so it can still be edited, while
                // play adds only its separate fruits.
                if (Globals.gameState == GameState.IN_EDITOR)
                {
                    objects.Add(fruitsLineObj);
                }
                else
                {
                    foreach (GameObject f in fl.GetFruits())
                    {
                        objects.Add(f);
                    }
                }
                
            }
        }

        if (items.fruitsPatterns != null)
        {
            foreach (FruitsPatternCoord fruitsPatternCoord in items.fruitsPatterns)
            {
                GameObject fruitsPatternObj = Instantiate(fruitsPatternPrefab, new Vector3(fruitsPatternCoord.x * Constants.SNAP_GRID_SIZE, fruitsPatternCoord.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
                var fruitsPattern = fruitsPatternObj.GetComponent<FruitsPattern>();
                fruitsPattern.Init(fruitsPatternCoord.title);
                fruitsPatternObj.name = fruitsPatternPrefab.name;
                objects.Add(fruitsPatternObj);
            }
        }

        foreach (BumperCoord bumper in items.bumpers)
        {
            GameObject bumperObj = Instantiate(bumperPrefab, new Vector3(bumper.x * Constants.SNAP_GRID_SIZE, bumper.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
            // The saved whole-degree angle becomes a rotation about z, matching the eulerAngles.z
            // value read at save time.
            bumperObj.transform.rotation = Quaternion.Euler(0, 0, bumper.rotation);
            bumperObj.name = bumperPrefab.name;
            objects.Add(bumperObj);
        }
        
        foreach (SimpleCoord cactus in items.cactus)
        {
            GameObject cactusObj = Instantiate(cactusPrefab, new Vector3(cactus.x * Constants.SNAP_GRID_SIZE, cactus.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
            cactusObj.name = cactusPrefab.name;
            objects.Add(cactusObj);
        }

        // The shared static counter is reset before any bird is created, so each load starts it
        // from zero rather than continuing from an earlier load.
        Bird.globalZIndex = 0;
        foreach (SimpleCoord bird in items.birds)
        {
            GameObject birdObj = Instantiate(birdPrefab, new Vector3(bird.x * Constants.SNAP_GRID_SIZE, bird.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
            birdObj.name = birdPrefab.name;
            objects.Add(birdObj);
            // In the editor, the bird's own script and animation are switched off and its sound is
            // muted, so it stays still and silent while being placed.
            if (Globals.gameState == GameState.IN_EDITOR)
            {
                birdObj.GetComponent<Bird>().enabled = false;
                birdObj.GetComponent<Animator>().enabled = false;
                birdObj.GetComponent<AudioSource>().mute = true;
            }
        }

        if (items.invincibles != null)
        {
            foreach (SimpleCoord invinvible in items.invincibles)
            {
                GameObject invincibleObj = Instantiate(invinciblePrefab, new Vector3(invinvible.x * Constants.SNAP_GRID_SIZE, invinvible.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
                invincibleObj.name = invinciblePrefab.name;
                objects.Add(invincibleObj);
            }
        }

        if (items.chilis != null)
        {
            foreach (SimpleCoord chili in items.chilis)
            {
                GameObject chiliObj = Instantiate(chiliPrefab, new Vector3(chili.x * Constants.SNAP_GRID_SIZE, chili.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
                chiliObj.name = chiliPrefab.name;
                objects.Add(chiliObj);
            }
        }

        if (items.capes != null)
        {
            foreach (SimpleCoord cape in items.capes)
            {
                GameObject capeObj = Instantiate(capePrefab, new Vector3(cape.x * Constants.SNAP_GRID_SIZE, cape.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
                capeObj.name = capePrefab.name;
                objects.Add(capeObj);
            }
        }

        if (items.magnets != null)
        {
            foreach (SimpleCoord magnet in items.magnets)
            {
                GameObject magnetObj = Instantiate(magnetPrefab, new Vector3(magnet.x * Constants.SNAP_GRID_SIZE, magnet.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
                magnetObj.name = magnetPrefab.name;
                objects.Add(magnetObj);
            }
        }

        foreach (PlatformCoord platform in items.platforms)
        {
            // Platforms get z = 1 and sands z = -1, while every other kind stays at z = 0, which
            // gives a fixed depth order between them.
            GameObject platformObj = Instantiate(platformPrefab, new Vector3(platform.x * Constants.SNAP_GRID_SIZE, platform.y * Constants.SNAP_GRID_SIZE, 1f), Quaternion.identity);
            platformObj.GetComponent<Platform>().Init(platform.nbParts, platform.rotation);
            platformObj.name = platformPrefab.name;
            objects.Add(platformObj);
        }

        foreach (SandCoord sand in items.sands)
        {
            GameObject sandObj = Instantiate(sandPrefab, new Vector3(sand.x * Constants.SNAP_GRID_SIZE, sand.y * Constants.SNAP_GRID_SIZE, -1f), Quaternion.identity);
            sandObj.GetComponent<Sand>().Init(sand.nbParts);
            sandObj.name = sandPrefab.name;
            objects.Add(sandObj);
        }
        
        Stego.globalZIndex = 0;
        foreach (StegoCoord stego in items.stegos)
        {
            GameObject stegoObj = Instantiate(stegoPrefab, new Vector3(stego.x * Constants.SNAP_GRID_SIZE, stego.y * Constants.SNAP_GRID_SIZE), Quaternion.identity);
            stegoObj.name = stegoPrefab.name;
            objects.Add(stegoObj);
            // Patrol bounds are converted from cells back to world x before Init, like every
            // position here.
            stegoObj.GetComponent<Stego>().Init(stego.leftX * Constants.SNAP_GRID_SIZE, stego.rightX * Constants.SNAP_GRID_SIZE, stego.direction);
            if (Globals.gameState == GameState.IN_EDITOR)
            {
                stegoObj.GetComponent<Stego>().enabled = false;
                stegoObj.GetComponent<Animator>().enabled = false;
                stegoObj.GetComponent<AudioSource>().mute = true;

                var sc = stegoObj.GetComponent<StegoEditor>();
                // The handles go back at y = 0. Only their x is saved, so the y value is never
                // read on save.
                sc.leftHandle.transform.position = new Vector3(stego.leftX * Constants.SNAP_GRID_SIZE, 0, 0);
                sc.rightHandle.transform.position = new Vector3(stego.rightX * Constants.SNAP_GRID_SIZE, 0, 0);
            }
        }

        if(Globals.gameState == GameState.IN_EDITOR)
        { 
            foreach (var go in objects)
            {
                // This runs after every kind is created, so each object in the list, line objects
                // included, ends up under the editor's levelItems. Assigning transform.parent
                // keeps world positions.
                go.transform.parent = EvvoNex.Editor.Editor.Instance.levelItems.transform;
            }
        }

        // List order follows the kinds above: fruits, then lines or their fruits, patterns,
        // bumpers, cactus, birds, invincibles, chilis, capes, magnets, platforms, sands and
        // stegos.
        return objects;
    }
}
