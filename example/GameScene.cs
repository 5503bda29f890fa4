// The "game" scene (a race: runner, level, ghosts, HUD), the "prefabs/Ghost" prefab and the characters'
// animator controllers; "playtest" stays a bare scene.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvvoNex.Game;

public static partial class Host {
    // The characters' animator states: from ("" any), on a parameter ("!p" false, "" after the state's length), to.
    static readonly (string, string, string)[] RunnerStates = {
        ("", "Hit", "hit"), ("", "Eat", "eat"), ("hit", "", "run"), ("eat", "", "run"),
        ("stand", "Running", "run"), ("fly", "Running", "run"), ("run", "!Running", "stand"),
        ("run", "Hungry", "hungry"), ("hungry", "!Hungry", "run"), ("run", "Invincible", "invincible"), ("invincible", "!Invincible", "run"),
        ("run", "Chili", "chili"), ("chili", "!Chili", "run"), ("run", "Cape", "cape"), ("cape", "!Cape", "run"),
    };

    /// <summary>
    /// Registers builders for three resource paths; each builder ignores its argument.
    /// </summary>
    static void GameResources() {
        Resources.Register("prefabs/Ghost", _ => GhostPrefab());
        Resources.Register("AnimatorController/runner/", _ => Controller(true));
        Resources.Register("AnimatorController/ghost/", _ => Controller(false));
    }

    /// <summary>
    /// Builds a controller that starts in "stand" with every RunnerStates transition. Only the
    /// runner version adds behaviours: RecordPlayAnim on "", the any-state key, and HitExitTrigger
    /// on "hit". The ghost version has transitions only.
    /// </summary>
    static RuntimeAnimatorController Controller(bool runner) {
        var controller = new RuntimeAnimatorController { defaultState = "stand" };
        // Example: from "run", Hungry true moves to "hungry", and Hungry false goes back to "run".
        // From any state, Hit moves to "hit", which returns to "run" once its length has passed.
        controller.transitions.AddRange(RunnerStates);
        if (runner) {
            controller.behaviours.Add(("", ScriptableObject.CreateInstance<RecordPlayAnim>()));
            controller.behaviours.Add(("hit", ScriptableObject.CreateInstance<HitExitTrigger>()));
        }
        return controller;
    }

    /// <summary>
    /// The ghost prefab has only a 100 by 100 sprite and an animator, with no body or collider.
    /// </summary>
    static GameObject GhostPrefab() {
        GameObject ghost = Obj("Ghost");
        ghost.AddComponent<SpriteRenderer>().sprite = Art("ghost", 100, 100);
        ghost.AddComponent<Animator>();
        return ghost;
    }

    /// <summary>
    /// Builds the race scene: ground, end flag and podium, runner, replay ghost, following camera,
    /// and the HUD. Fill(game) runs near the end, once all the panels are assigned.
    /// </summary>
    static void GameScene() {
        Layer("Ground");
        Obj("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject root = Obj("Game");
        root.AddComponent<AudioSource>();
        var game = root.AddComponent<Game>();
        game.levelLoader = Loader(root);

        // Ground (solid top at y -0.35, where the runner stands) and the end flag; the podium rides with the flag.
        GameObject ground = Obj("Ground");
        ground.tag = "Ground";
        ground.layer = Layer("Ground");
        // If both boxes are centred on the object, the 2-unit box tops out at -1.35 + 1 = -0.35.
        // The 2.2-unit box reaches 0.1 higher, to -0.25.
        ground.transform.position = new Vector3(0, -1.35f, 0);
        ground.AddComponent<SpriteRenderer>().sprite = Art("ground", 1024, 200);
        Box<BoxCollider2D>(ground, 10.24f, 2f, false);
        Box<BoxCollider2D>(ground, 10.24f, 2.2f);
        game.endFlag = Obj("EndFlag");
        game.endFlag.tag = "End";
        game.endFlag.AddComponent<AudioSource>();
        // The fireworks start as an inactive child of the flag.
        Obj("Fireworks", game.endFlag, false).AddComponent<ParticleSystem>();
        var spawner = root.AddComponent<GroundSpawner>();
        spawner.firstGround = ground;
        spawner.endFlag = game.endFlag;
        game.rankingPodium = Obj("RankingPodium", game.endFlag, false);
        var podium = game.rankingPodium.AddComponent<RankingPodiumController>();
        podium.spots = new GameObject[4];
        // These spots are local to the flag. Spot1 at (6, 3) is highest, Spot2 and Spot3 step
        // lower, and Spot4 sits almost at the flag's base height, at 0.15.
        Vector2[] spots = { new Vector2(6, 3), new Vector2(4.5f, 2.5f), new Vector2(7.5f, 2f), new Vector2(9.5f, 0.15f) };
        // The parenthesised assignment stores the spot in the array and sets its local position in
        // one step.
        for (int i = 0; i < 4; i++) (podium.spots[i] = Obj("Spot" + (i + 1), game.rankingPodium)).transform.localPosition = spots[i];

        game.runner = RunnerObject();
        game.ghost = ReplayGhostObject();

        GameObject camera = Obj("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(5, 4, -10);
        camera.AddComponent<Camera>();
        // The camera follows the runner's transform, and the runner in turn gets this camera.
        camera.AddComponent<CameraRunnerScript>().runner = game.runner.transform;
        game.runner.mainCamera = camera.GetComponent<Camera>();

        // The HUD.
        GameObject canvas = Canvas("Canvas");
        game.timerText = Label("Timer", canvas);
        game.bestPanel = Ui("BestPanel", canvas);
        game.bestText = Tmp("Best", game.bestPanel);
        game.toBeatPanel = Ui("ToBeatPanel", canvas);
        game.toBeatPanel.SetActive(false);
        game.toBeatText = Tmp("ToBeat", game.toBeatPanel);
        game.playerRankPanel = Ui("PlayerRankPanel", canvas);
        game.playerRankPanel.SetActive(false);
        game.PlayerRankText = Tmp("PlayerRank", game.playerRankPanel);
        game.rankingPanels = new List<RankController>();
        // Four rank panels, each hidden and holding a RankController that is added to
        // rankingPanels in order.
        for (int i = 0; i < 4; i++) {
            GameObject panel = Ui("Rank" + (i + 1), canvas);
            panel.SetActive(false);
            game.rankingPanels.Add(Add<RankController>(panel));
        }
        game.powerBar = Ui("PowerBar", canvas);
        game.powerBar.AddComponent<Animator>();
        var power = game.powerBar.AddComponent<PowerBar>();
        power.bar = Ui("Bar", game.powerBar);
        power.bar.AddComponent<Image>();
        power.logo = Ui("Logo", game.powerBar);
        power.logo.AddComponent<Image>();
        // The power bar is given to the runner before Fill(runner), after RunnerObject has set the
        // runner's other fields.
        game.runner.powerBar = power;
        Fill(game.runner);

        game.buttonMenu = Ui("ButtonMenu", canvas);
        game.homeButton = Btn("Home", game.buttonMenu, game, "Home").gameObject;
        game.retryButton = Btn("Retry", game.buttonMenu, game, "Retry").gameObject;
        game.retryButton.AddComponent<AudioSource>();
        game.retryCount = Tmp("RetryCount", game.retryButton);
        game.editButton = Btn("Edit", game.buttonMenu, game, "EditLevel").gameObject;
        // The menu buttons are listed in the order Home, Retry, Edit.
        game.menuButtons = new List<GameObject> { game.homeButton, game.retryButton, game.editButton };
        game.staminaDecrementation = Ui("StaminaDecrementation", canvas).AddComponent<Animator>();
        game.staminaDecrementationText = Tmp("StaminaText", game.staminaDecrementation.gameObject);

        game.radar = Ui("Radar", canvas);
        game.radar.SetActive(false);
        Add<RadarController>(game.radar);
        game.versusDisplay = Ui("VersusDisplay", canvas);
        game.versusDisplay.SetActive(false);
        game.versusDisplay.AddComponent<Animator>();
        var vs = Add<VsDisplay>(game.versusDisplay);
        // Three opponent slots, each hidden. A slot's object and its Head image are added to
        // VsDisplay's two lists together, so index i in both lists refers to slot i.
        for (int i = 0; i < 3; i++) {
            GameObject opponent = Ui("Opponent" + (i + 1), game.versusDisplay);
            opponent.SetActive(false);
            Tmp("Name", opponent);
            vs.opponentsObj.Add(opponent);
            vs.charactersHeads.Add(Ui("Head", opponent).AddComponent<Image>());
        }

        // The in-game bonus button is built first because the selector panel needs it.
        game.inGameBonusButton = InGameBonus(canvas, game);
        game.bonusSelector = BonusSelectorPanel(canvas, game.inGameBonusButton);

        game.tutorialPanel = Ui("TutorialPanel", canvas);
        game.tutorialPanel.SetActive(false);
        var tutorial = game.tutorialPanel.AddComponent<TutorialPanel>();
        tutorial.game = game;
        tutorial.tutoImage = Ui("Image", game.tutorialPanel).AddComponent<Image>();
        // Nine images, named tutorial_0 to tutorial_8.
        tutorial.tutorialImages = new Sprite[9];
        for (int i = 0; i < 9; i++) tutorial.tutorialImages[i] = Art("tutorial_" + i);

        game.likePanel = Ui("LikePanel", canvas);
        game.likePanel.SetActive(false);
        Tmp("Like", game.likePanel).text = "Like";
        Tmp("Dislike", game.likePanel).text = "Dislike";
        // Both buttons call LikeLevel, passing true for like and false for dislike.
        Btn("LikeButton", game.likePanel, game, "LikeLevel", true);
        Btn("DislikeButton", game.likePanel, game, "LikeLevel", false);

        // The profile header (level, XP, stamina), as the out-of-stamina panel refreshes it.
        ProfileHeader(canvas);
        game.outOfStaminaPanel = OutOfStaminaPanel(canvas, game);
        Fill(game);
        // gameOpponents is cleared after Fill(game), so it is null when the scene starts.
        game.gameOpponents = null;
    }

    static TextMeshProUGUI Tmp(string name, GameObject parent) => Ui(name, parent).AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// Builds the runner at z -3 with gravity scale 2, a 0.8 by 1 normal collider and a wider 1.2
    /// by 1 cape collider. It also gets two ground checks, an Fx child and a ghost-sprite copier.
    /// </summary>
    static Runner RunnerObject() {
        GameObject go = Obj("Runner");
        go.tag = "Player";
        go.transform.position = new Vector3(0, Constants.GROUND_POSITION, -3);
        var sprite = go.AddComponent<SpriteRenderer>();
        sprite.sprite = Art("runner", 100, 100);
        go.AddComponent<Animator>();
        // Freezing rotation keeps the runner upright when it collides.
        var body = go.AddComponent<Rigidbody2D>();
        body.gravityScale = 2;
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        GameObject fx = Obj("Fx", go);
        fx.AddComponent<Fx>().magnetFx = Obj("MagnetFx", fx, false).AddComponent<ParticleSystem>();
        var runner = go.AddComponent<Runner>();
        runner.normalCollider = Box<BoxCollider2D>(go, 0.8f, 1f, false);
        runner.capeCollider = Box<BoxCollider2D>(go, 1.2f, 1f, false);
        // Only the normal collider starts enabled. The ground checks below sit at x ±0.35, inside
        // the 0.8 width's edges at ±0.4, and at y -0.55, just under the 1-unit box's bottom at
        // -0.5.
        runner.capeCollider.enabled = false;
        (runner.leftGroundCheck = Obj("LeftGroundCheck", go).transform).localPosition = new Vector3(-0.35f, -0.55f, 0);
        (runner.rightGroundCheck = Obj("RightGroundCheck", go).transform).localPosition = new Vector3(0.35f, -0.55f, 0);
        // GhostSprites takes the runner's SpriteRenderer as its source and starts disabled.
        runner.ghostSprites = Obj("GhostSprites", go).AddComponent<GhostSprites>();
        runner.ghostSprites.source = sprite;
        runner.ghostSprites.enabled = false;
        return runner;
    }

    // The replay ghost: plays a score in the runner's place; a kinematic body so its triggers fire.
    static GameObject ReplayGhostObject() {
        GameObject ghost = Obj("ReplayGhost", null, false);
        ghost.AddComponent<SpriteRenderer>().sprite = Art("ghost", 100, 100);
        ghost.AddComponent<Animator>();
        ghost.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        // This collider is the same 0.8 by 1 size as the runner's normal collider.
        Box<BoxCollider2D>(ghost, 0.8f, 1f);
        Obj("PlayerName", ghost).AddComponent<TextMeshPro>();
        ghost.AddComponent<ReplayGhost>();
        return ghost;
    }

    static InGameBonusButton InGameBonus(GameObject canvas, Game game) {
        GameObject go = Ui("InGameBonusButton", canvas);
        var button = go.AddComponent<InGameBonusButton>();
        // The use-bonus button calls the component's own UseBonusButton and starts hidden.
        button.useBonusButton = Btn("UseBonus", go, button, "UseBonusButton");
        button.useBonusButton.gameObject.SetActive(false);
        Fill(button);
        return button;
    }

    /// <summary>
    /// Builds one selector button per bonus. Each button is tagged with its bonus name, and its
    /// click passes its BonusSelectorButton to UpdateSelectedBonus.
    /// </summary>
    static GameObject BonusSelectorPanel(GameObject canvas, InGameBonusButton inGame) {
        GameObject go = Ui("BonusSelector", canvas);
        go.SetActive(false);
        var selector = go.AddComponent<BonusSelector>();
        selector.inGameBonusButton = inGame;
        selector.textColor = Color.white;
        selector.halo = Ui("Halo", go).transform;
        selector.selectorButtons = new List<GameObject>();
        foreach (BonusType type in new[] { BonusType.BONUS_CHILI, BonusType.BONUS_MAGNET, BonusType.BONUS_INVINCIBLE, BonusType.BONUS_CAPE }) {
            string name = Bonuses.BonusesNames[type];
            Button b = Btn(name, go);
            b.tag = name;
            b.gameObject.AddComponent<CanvasGroup>();
            var bonus = b.gameObject.AddComponent<BonusSelectorButton>();
            bonus.bonus = type;
            // The lock and coin images start as inactive children.
            bonus.lockImage = Obj("Lock", b.gameObject, false);
            bonus.coinImage = Obj("Coin", b.gameObject, false);
            b.onClick.AddPersistentListener(selector, "UpdateSelectedBonus", bonus);
            selector.selectorButtons.Add(b.gameObject);
        }
        Fill(selector);
        return go;
    }

    /// <summary>
    /// Builds the in-game out-of-stamina panel, whose modal starts inactive. Only Shop gets
    /// listeners here: it first calls ShowBonusShop on the game, then hides the modal.
    /// </summary>
    static GameObject OutOfStaminaPanel(GameObject canvas, Game game) {
        GameObject go = Ui("OutOfStamina", canvas);
        var panel = go.AddComponent<OutOfStamina>();
        panel.modal = Obj("OutOfStaminaModal", go, false);
        panel.message = Tmp("Message", panel.modal);
        panel.message.text = "Dundy is out of stamina!";
        panel.refillCampaignCost = Tmp("RefillCampaign", panel.modal);
        panel.refillFull = Tmp("RefillFull", panel.modal);
        panel.home = Btn("Home", panel.modal);
        panel.ad = Btn("Watch ad", panel.modal);
        panel.shop = Btn("Shop", panel.modal, game, "ShowBonusShop");
        panel.shop.onClick.AddPersistentListener(panel.modal, "SetActive", false);
        panel.characterSelector = Btn("Characters", panel.modal);
        return go;
    }

    static void PlaytestScene() {
    }
}
