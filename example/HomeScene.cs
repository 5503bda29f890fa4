// The "home" scene and "end_world".
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Host {
    // Map spots in world units: level button i sits at MapSpot(i); the camera looks down +z.
    public static Vector3 MapSpot(int i) => new Vector3(i % 2 == 0 ? -3 : 3, 8 * i, 0);
    /// <summary>
    /// Four level buttons go at y 0, 8, 16 and 24, with x alternating -3 and 3. The next spot,
    /// MapSpot(4) = (-3, 32, 0), is where the gate goes.
    /// </summary>
    public const int MapLevelButtons = 4;
    /// <summary>
    /// orthographicSize is half the view's height, so the map camera shows 40 world units
    /// vertically.
    /// </summary>
    public const float MapCameraSize = 20f;

    /// <summary>
    /// Builds the home map scene: a scrolling camera, the menu canvas, the profile header, the map
    /// with its level buttons, path and gate, the character selector and the out-of-stamina panel.
    /// </summary>
    static void HomeScene() {
        Obj("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        var camera = Obj("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -40);
        camera.AddComponent<Camera>().orthographicSize = MapCameraSize;
        var scroll = camera.AddComponent<TouchScroll>();
        scroll.minY = -10;
        // The scroll stops at y 32, the height of MapSpot(4), where the gate stands.
        scroll.maxY = 8 * MapLevelButtons;

        GameObject canvas = Canvas("Canvas");
        // The Shop, Community and out-of-stamina Shop buttons all call this component's Toggle
        // with a screen name.
        var toggleScreen = canvas.AddComponent<ToggleMenuScreen>();
        // The map first: its Start counts the stars that Home's Start shows.
        var map = Obj("Map").AddComponent<Map>();
        var home = Obj("Home").AddComponent<Home>();
        home.soundButton = Btn("Sound", canvas);
        // Each button passes itself to swapButtonClicked, so one handler can tell which was
        // pressed.
        home.soundButton.onClick.AddPersistentListener(home, "swapButtonClicked", home.soundButton);
        home.musicButton = Btn("Music", canvas);
        home.musicButton.onClick.AddPersistentListener(home, "swapButtonClicked", home.musicButton);
        home.soundButton.targetGraphic = home.soundButton.GetComponent<Image>();
        home.musicButton.targetGraphic = home.musicButton.GetComponent<Image>();
        Btn("Website", canvas, home, "OpenLink", "https://example.com");
        home.menuButtons.Add(Btn("Shop", canvas, toggleScreen, "Toggle", "shop").gameObject);
        home.menuButtons.Add(Btn("Community", canvas, toggleScreen, "Toggle", "community").gameObject);
        Fill(home);

        ProfileHeader(canvas);

        // The map: level buttons from the prefab, two inactive spots past them (the gate), the path through them.
        GameObject buttonPrefab = Engine.Prefab(LevelButtonPrefab);
        // The array has 4 + 2 = 6 entries: indices 0 to 3 are buttons cloned from the prefab,
        // named LevelButton1 to LevelButton4, and indices 4 and 5 are inactive GateSpot objects.
        map.levels = new GameObject[MapLevelButtons + 2];
        for (int i = 0; i < map.levels.Length; i++) {
            map.levels[i] = i < MapLevelButtons ? Object.Instantiate(buttonPrefab, MapSpot(i), Quaternion.identity) : Obj("GateSpot", null, false);
            if (i < MapLevelButtons) map.levels[i].name = "LevelButton" + (i + 1);
            // The position is set again for every entry. This is what puts the gate spots at
            // MapSpot(4) and MapSpot(5).
            map.levels[i].transform.position = MapSpot(i);
        }
        // The path has 2 × 6 - 1 = 11 points. An even index is a spot and an odd index is the
        // midpoint of its neighbours: for example, point 3 = ((3, 8) + (-3, 16)) / 2 = (0, 12),
        // and point 10 = MapSpot(5).
        map.levelsPath = new Transform[2 * map.levels.Length - 1];
        for (int i = 0; i < map.levelsPath.Length; i++) {
            map.levelsPath[i] = Obj("Path" + i, map.gameObject).transform;
            map.levelsPath[i].position = (MapSpot(i / 2) + MapSpot((i + 1) / 2)) / 2;
        }
        map.iconImages = new[] { Resources.Load<Sprite>("icons/level0"), Resources.Load<Sprite>("icons/level1") };
        // The map character exists both as a template and as one live instance built directly.
        map.mapCharacterPrefab = Engine.Prefab(MapCharacter);
        map.mapCharacter = MapCharacter();
        map.gate = Obj("Gate").AddComponent<Gate>();
        // The gate stands at MapSpot(4), the first gate spot.
        map.gate.transform.position = MapSpot(MapLevelButtons);
        map.gate.required_text = Obj("RequiredText", map.gate.gameObject);
        map.gate.required_text.AddComponent<TextMeshPro>().text = Constants.VOLCANO_REQUIRED_STARS + " stars needed";
        map.gate.comingSoon = Obj("ComingSoon", map.gate.gameObject, false);
        map.gate.comingSoon.AddComponent<TextMeshPro>().text = "Coming soon";
        map.gate.animator = map.gate.gameObject.AddComponent<Animator>();
        // The gate's animator is added disabled.
        map.gate.animator.enabled = false;
        map.levelModal = Engine.Prefab(LevelModalPrefab);

        // Character selector: a toggle per character; a locked one shows its unlock button.
        var selector = Ui("CharacterSelector", canvas).AddComponent<CharacterSelector>();
        selector.map = map;
        map.characterSelector = selector;
        selector.content = Ui("Characters", selector.gameObject);
        var group = selector.content.AddComponent<ToggleGroup>();
        // The toggle's name capitalises only the first letter, so "dodo" becomes "Dodo", and its
        // label shows that name. ChangeCharacter still receives the lowercase name.
        Toggle Character(string name) {
            var toggle = Ui(char.ToUpper(name[0]) + name.Substring(1), selector.content).AddComponent<Toggle>();
            Label("Name", toggle.gameObject, toggle.name);
            // Dundy is owned from the start: no unlock button.
            if (name != "dundy") Btn("Unlock", toggle.gameObject, selector, "ShopCharacterShop");
            toggle.group = group;
            toggle.onValueChanged.AddPersistentListener(selector, "ChangeCharacter", name);
            return toggle;
        }
        selector.dundy = Character("dundy");
        selector.dodo = Character("dodo");
        selector.justin = Character("justin");
        selector.marvin = Character("marvin");
        Btn("Close", selector.content, selector, "Hide");
        // The list starts hidden; the Characters button calls Show, and Close calls Hide.
        selector.content.SetActive(false);
        Btn("Characters", canvas, selector, "Show");
        // Both Fill calls come after the selector and the map reference each other.
        Fill(selector);
        Fill(map);

        // Out of stamina panel: its script wires Home, Ad and Characters; Shop goes to the shop screen.
        var outOfStamina = Ui("OutOfStamina", canvas).AddComponent<OutOfStamina>();
        // Here the modal is a plain UI child that is hidden at the end of this method, unlike the
        // game scene's modal, which is created inactive.
        outOfStamina.modal = Ui("Panel", outOfStamina.gameObject);
        outOfStamina.message = Ui("Message", outOfStamina.modal).AddComponent<TextMeshProUGUI>();
        outOfStamina.message.text = "Dundy is out of stamina!";
        outOfStamina.refillCampaignCost = Ui("RefillCampaign", outOfStamina.modal).AddComponent<TextMeshProUGUI>();
        outOfStamina.refillFull = Ui("RefillFull", outOfStamina.modal).AddComponent<TextMeshProUGUI>();
        outOfStamina.home = Btn("Home", outOfStamina.modal);
        outOfStamina.ad = Btn("Watch a video", outOfStamina.modal);
        outOfStamina.characterSelector = Btn("Change character", outOfStamina.modal);
        // Shop's two listeners run in order: first the shop screen is toggled, then the modal is
        // hidden.
        outOfStamina.shop = Btn("Shop", outOfStamina.modal, toggleScreen, "Toggle", "shop");
        outOfStamina.shop.onClick.AddPersistentListener(outOfStamina.modal, "SetActive", false);
        outOfStamina.modal.SetActive(false);
    }

    // Profile header: level, XP gauge, stamina; its avatar button opens the skills shop; the points badge hides when none.
    static PlayerProfileDisplay ProfileHeader(GameObject canvas) {
        // The avatar field holds the Image of a button whose click calls ShowSkillShop. The points
        // text is nested one level down, inside a SkillPoints object.
        var profile = Ui("Profile", canvas).AddComponent<PlayerProfileDisplay>();
        profile.avatar = Btn("Avatar", profile.gameObject, profile, "ShowSkillShop").GetComponent<Image>();
        profile.level = Ui("Level", profile.gameObject).AddComponent<TextMeshProUGUI>();
        profile.xp = Ui("Xp", profile.gameObject).AddComponent<TextMeshProUGUI>();
        profile.staminaText = Ui("Stamina", profile.gameObject).AddComponent<TextMeshProUGUI>();
        profile.skillPointsAvailable = Ui("Points", Ui("SkillPoints", profile.gameObject)).AddComponent<TextMeshProUGUI>();
        Fill(profile);
        return profile;
    }

    /// <summary>
    /// The level button template is scaled 2×, with its BoxCollider disabled. Its unlocked object
    /// and stars start hidden, and it gets three faint stars.
    /// </summary>
    static GameObject LevelButtonPrefab() {
        GameObject root = Obj("LevelButton");
        root.tag = "LevelButton";
        root.transform.localScale = new Vector3(2, 2, 1);
        root.AddComponent<BoxCollider>().enabled = false;
        var button = Add<LevelButton>(root, 0);
        // unlocked and stars are used right after Add, so both must be set by then.
        button.unlocked.SetActive(false);
        // The star sprites start at 30% alpha.
        for (int i = 0; i < 3; i++) Obj("Star" + i, button.stars).AddComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.3f);
        button.stars.SetActive(false);
        return root;
    }

    /// <summary>
    /// The map character is a root with one Sprite child that holds a sprite renderer, an animator
    /// and a 3D text.
    /// </summary>
    static GameObject MapCharacter() {
        GameObject root = Obj("MapCharacter");
        GameObject sprite = Obj("Sprite", root);
        sprite.AddComponent<SpriteRenderer>();
        sprite.AddComponent<Animator>();
        sprite.AddComponent<TextMeshPro>();
        return root;
    }

    /// <summary>
    /// The level modal template shows the level number, name and screenshot, and has Play and Close
    /// buttons. It also holds a leaderboard with three section labels (friends hidden), a loading
    /// image, a reload button and a score-row template.
    /// </summary>
    static GameObject LevelModalPrefab() {
        GameObject root = Ui("LevelModal");
        root.AddComponent<Image>();
        var modal = root.AddComponent<LevelSelectionModal>();
        modal.levelNumberText = Ui("Number", root).AddComponent<TextMeshProUGUI>();
        modal.levelNameText = Ui("Name", root).AddComponent<TextMeshProUGUI>();
        modal.levelScreenshot = Ui("Screenshot", root).AddComponent<Image>();
        // buttonText is the text under the Play button, so the modal can set the button's caption.
        modal.buttonText = Btn("Play", root, modal, "Play").GetComponentInChildren<TextMeshProUGUI>();
        Btn("Close", root, modal, "Close");

        var board = Ui("Leaderboard", root).AddComponent<Leaderbord>();
        modal.leaderboard = board;
        board.content = Ui("Content", board.gameObject);
        board.yourBest = Label("YourBest", board.content, "Your best").gameObject;
        board.worldRecords = Label("WorldRecords", board.content, "World records").gameObject;
        board.yourFriends = Label("YourFriends", board.content, "Your friends").gameObject;
        board.yourFriends.SetActive(false);
        board.loadingDundy = Ui("LoadingDundy", board.gameObject);
        board.loadingDundy.AddComponent<Image>();
        Btn("Reload", board.gameObject, board, "ReloadLeaderboard");
        // Each score row has a name, a time, a Replay button calling Play and a Share button.
        board.scorePrefab = Engine.Prefab(() => {
            GameObject row = Ui("PlayerScore");
            var score = row.AddComponent<PlayerScore>();
            score.playerName = Ui("PlayerName", row).AddComponent<TextMeshProUGUI>();
            score.time = Ui("Time", row).AddComponent<TextMeshProUGUI>();
            Btn("Replay", row, score, "Play");
            score.shareButton = Btn("Share", row, score, "Share").gameObject;
            Fill(score);
            return row;
        });
        Fill(board);
        return root;
    }

    /// <summary>
    /// The end-world scene is a ground strip, a runner that the camera follows, and EndWorld with
    /// its camera spot.
    /// </summary>
    static void EndWorldScene() {
        Obj("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        Canvas("Canvas");
        GameObject ground = Obj("Ground");
        ground.transform.position = new Vector3(80, -0.5f, 0);
        // The ground is 200 wide, centred at x 80 and y -0.5, so it spans x 20 to 180 with its top
        // at y 0.
        ground.AddComponent<BoxCollider2D>().size = new Vector2(200, 1);

        // The runner starts before the two jumps and stops at 104.4; the camera follows it until EndWorld pans.
        GameObject body = Obj("Runner");
        body.transform.position = new Vector3(60, 0.5f, 0);
        body.AddComponent<Animator>();
        body.AddComponent<SpriteRenderer>();
        body.AddComponent<Rigidbody2D>();
        var camera = Obj("Main Camera");
        camera.tag = "MainCamera";
        // The camera starts at x 66, six units ahead of the runner at x 60.
        camera.transform.position = new Vector3(66, 3, -10);
        var runner = body.AddComponent<Runner>();
        runner.mainCamera = camera.AddComponent<Camera>();
        camera.AddComponent<CameraRunnerScript>().runner = body.transform;
        // Both colliders keep their default sizes.
        runner.normalCollider = body.AddComponent<BoxCollider2D>();
        runner.capeCollider = body.AddComponent<BoxCollider2D>();
        runner.leftGroundCheck = Obj("LeftGroundCheck", body).transform;
        runner.rightGroundCheck = Obj("RightGroundCheck", body).transform;
        runner.ghostSprites = Add<GhostSprites>(Obj("GhostSprites", body));
        runner.ghostSprites.enabled = false;
        Add<Fx>(Obj("Fx", body));
        runner.powerBar = Obj("PowerBar").AddComponent<PowerBar>();
        runner.powerBar.bar = Obj("Bar", runner.powerBar.gameObject);
        runner.powerBar.bar.AddComponent<Image>();
        runner.powerBar.logo = Obj("Logo", runner.powerBar.gameObject);
        runner.powerBar.logo.AddComponent<Image>();
        Fill(runner);

        var end = Obj("EndWorld").AddComponent<EndWorld>();
        end.runner = runner;
        Fill(end);
        // This uses cameraSpot straight after Fill(end), so Fill must have set it. The spot is
        // placed at x 110, past the runner's stop.
        end.cameraSpot.transform.position = new Vector3(110, 5, 0);
    }
}
