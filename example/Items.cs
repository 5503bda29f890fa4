// The level item prefabs ("fruit", "line", "cactus", ...), shared by the game and editor scenes.
using System.Collections.Generic;
using UnityEngine;

public static partial class Host {
    /// <summary>
    /// The keys ItemPrefab builds and Loader walks; each must match a case in BuildItem or else it
    /// reaches the bonus branch.
    /// </summary>
    public static readonly string[] ItemNames = { "fruit", "line", "FruitsPattern", "bumper", "platform", "cactus", "sand",
        "stego", "bird", "invincible", "chili", "cape", "magnet" };
    static readonly Dictionary<string, GameObject> items = new Dictionary<string, GameObject>();

    /// <summary>The level item prefab of that name (as ItemsList names items), built once per run.</summary>
    public static GameObject ItemPrefab(string name) {
        // The extra truth test uses the engine's object check, so a cached prefab that has been
        // destroyed is built again instead of returned.
        if (items.TryGetValue(name, out GameObject prefab) && prefab) return prefab;
        // Prefabs that need the fruit prefab ask ItemPrefab for it while they are being built, so
        // the fruit is built and cached first and then shared.
        return items[name] = Engine.Prefab(() => BuildItem(name));
    }

    /// <summary>A LevelLoader with a prefab for every item name.</summary>
    public static LevelLoader Loader(GameObject go) {
        var loader = go.AddComponent<LevelLoader>();
        foreach (string n in ItemNames)
            typeof(LevelLoader).GetField((n == "line" ? "fruitsLine" : n == "FruitsPattern" ? "fruitsPattern" : n) + "Prefab").SetValue(loader, ItemPrefab(n));
        return loader;
    }

    /// <summary>The layer of that name, added to the project's layers on first use.</summary>
    public static int Layer(string name) {
        // The name is appended to the layer list only once, so NameToLayer can then find it and
        // later calls return the same layer.
        if (!LayerMask.names.Contains(name)) LayerMask.names.Add(name);
        return LayerMask.NameToLayer(name);
    }

    /// <summary>
    /// A blank texture of that name (51 by 51 unless given) as a full-size sprite pivoted at its
    /// centre.
    /// </summary>
    public static Sprite Art(string name, int w = 51, int h = 51) => Sprite.Create(new Texture2D(w, h) { name = name }, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));

    static T Box<T>(GameObject go, float w, float h, bool trigger = true) where T : Collider2D {
        T c = go.AddComponent<T>();
        if (c is BoxCollider2D b) b.size = new Vector2(w, h);
        // A circle uses only w as its diameter and ignores h: Box<CircleCollider2D>(go, 0.5f,
        // 0.5f) gives radius 0.25.
        if (c is CircleCollider2D r) r.radius = w / 2;
        // Colliders are triggers unless the caller passes false.
        c.isTrigger = trigger;
        return c;
    }

    static GameObject Handle(string name, GameObject parent) {
        GameObject h = Obj(name, parent);
        // Tagged "Handle" and given a trigger circle of radius 0.25.
        h.tag = "Handle";
        Box<CircleCollider2D>(h, 0.5f, 0.5f);
        return h;
    }

    static GameObject Item(string name, string tag, float w, float h) {
        GameObject go = Obj(name);
        go.tag = tag;
        go.AddComponent<SpriteRenderer>().sprite = Art(name);
        // A width of 0 adds no box, leaving the caller to add its own collider, as the fruit,
        // bumper and bonuses do.
        if (w > 0) Box<BoxCollider2D>(go, w, h);
        return go;
    }

    static GameObject Fruit() {
        GameObject go = Item("fruit", "Fruit", 0, 0);
        Box<CircleCollider2D>(go, 0.45f, 0.45f);
        var fruit = go.AddComponent<Fruit>();
        fruit.sprites = new[] { Art("apple"), Art("banana"), Art("cherry") };
        fruit.colors = new[] { Color.red, new Color(1, 0.9f, 0.2f), Color.red };
        fruit.fx = Art("fruit_fx");
        fruit.fruitJuiceEmitter = Obj("FruitJuice", go).AddComponent<ParticleSystem>();
        return go;
    }

    static GameObject Enemy(string name, string tag, float w, float h) {
        GameObject go = Item(name, tag, w, h);
        var death = go.AddComponent<EnemyDeath>();
        death.fx = Art(name + "_fx");
        death.enemyDestructionEmitter = Obj("DestructionEmitter", go).AddComponent<ParticleSystem>();
        return go;
    }

    static GameObject Tile(string name, string tag, bool trigger, float h) {
        GameObject go = Obj(name);
        go.tag = tag;
        var tile = go.AddComponent<HorizontalTile>();
        tile.left = new Texture2D(51, 51) { name = name + "_left" };
        tile.middle = new Texture2D(51, 51) { name = name + "_middle" };
        tile.right = new Texture2D(51, 51) { name = name + "_right" };
        // Only platforms may be rotated; sand keeps a fixed orientation.
        tile.allowRotation = tag == "Platform";
        tile.leftHandle = Handle("LeftHandle", go);
        tile.rightHandle = Handle("RightHandle", go);
        // Width 0 here; only the height is set from h.
        Box<BoxCollider2D>(go, 0, h, trigger);
        if (!trigger) {
            go.layer = Layer("Ground");
            // A solid tile sits on the Ground layer and also gets a trigger box 0.1 taller: a
            // platform of height 0.5 has a solid 0.5 box and a 0.6 trigger box, while sand keeps
            // its single trigger box.
            Box<BoxCollider2D>(go, 0, h + 0.1f);
        }
        return go;
    }

    static GameObject BuildItem(string name) {
        GameObject go;
        switch (name) {
            case "fruit":
                return Fruit();
            case "line":
                go = Obj("line");
                go.tag = "Line";
                var line = go.AddComponent<FruitsLine>();
                // The line uses the shared fruit prefab from the cache rather than a copy of its
                // own.
                line.fruit = ItemPrefab("fruit");
                line.leftHandle = Handle("LeftHandle", go);
                line.middleHandle = Handle("MiddleHandle", go);
                line.rightHandle = Handle("RightHandle", go);
                return go;
            case "FruitsPattern":
                go = Obj("FruitsPattern");
                go.tag = "FruitsPattern";
                go.AddComponent<FruitsPattern>().fruit = ItemPrefab("fruit");
                return go;
            case "bumper":
                go = Item("bumper", "Bumper", 0, 0);
                go.AddComponent<LineRenderer>();
                var bumper = go.AddComponent<Bumper>();
                bumper.bumper_triggered = new Texture2D(51, 51) { name = "bumper_triggered" };
                // Both colliders are triggers: a circle of radius 0.25 and a 1 by 1 box.
                bumper.normalCollider = Box<CircleCollider2D>(go, 0.5f, 0.5f);
                bumper.editorCollider = Box<BoxCollider2D>(go, 1f, 1f);
                bumper.handle = Handle("Handle", go);
                // The handle sits four units above the bumper's centre.
                bumper.handle.transform.localPosition = new Vector2(0, 4);
                bumper.editorRotationText = Obj("RotationText", go).AddComponent<TMPro.TextMeshPro>();
                return go;
            case "platform":
                go = Tile("platform", "Platform", false, 0.5f);
                go.AddComponent<Platform>();
                return go;
            case "sand":
                go = Tile("sand", "Sand", true, 0.5f);
                go.AddComponent<Sand>();
                return go;
            case "cactus":
                return Enemy("cactus", "Cactus", 0.5f, 1f);
            case "bird":
                go = Enemy("bird", "Bird", 0.8f, 0.5f);
                go.AddComponent<Animator>();
                go.AddComponent<AudioSource>();
                go.AddComponent<Bird>();
                return go;
            case "stego":
                go = Enemy("stego", "Stego", 1.5f, 1f);
                go.AddComponent<Animator>();
                go.AddComponent<AudioSource>();
                go.AddComponent<LineRenderer>();
                go.AddComponent<Stego>();
                var stego = go.AddComponent<StegoEditor>();
                // Its walk bounds: four grid steps each side, on the ground line the handles keep (y 0).
                stego.leftHandle = Handle("LeftHandle", go);
                // With Constants.SNAP_GRID_SIZE as s, the handles sit at x -4s and +4s.
                stego.leftHandle.transform.localPosition = new Vector2(-4 * Constants.SNAP_GRID_SIZE, 0);
                stego.rightHandle = Handle("RightHandle", go);
                stego.rightHandle.transform.localPosition = new Vector2(4 * Constants.SNAP_GRID_SIZE, 0);
                return go;
            default:
                // The bonuses: invincible, chili, cape, magnet, each with its halo as first child.
                go = Item(name, char.ToUpper(name[0]) + name.Substring(1), 0, 0);
                // Added before any other child, so the halo is the first child.
                Obj("Halo", go).AddComponent<SpriteRenderer>().sprite = Art("halo");
                Box<CircleCollider2D>(go, 0.6f, 0.6f);
                go.AddComponent<Bonus>().fx = Art(name + "_fx");
                return go;
        }
    }
}
