// The scenes and prefabs the scripts load, each with just the objects and inspector fields they read.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SimpleSQL;

public static partial class Host {
    static void RegisterScenes() {
        // Scene builders are keyed by the names that scripts load.
        Engine.scenes["start"] = StartScene;
        Engine.scenes["persistent"] = PersistentScene;
        Engine.scenes["home"] = HomeScene;
        Engine.scenes["end_world"] = EndWorldScene;
        Engine.scenes["game"] = GameScene;
        Engine.scenes["playtest"] = PlaytestScene;
        Engine.scenes["editor"] = EditorScene;
        Engine.scenes["dev"] = DevScene;
        // The modal prefab is built on demand from its resource path; the argument of the builder
        // is ignored.
        Resources.Register("prefabs/ModalWindow", _ => ModalWindowPrefab());
        GameResources();
    }

    /// <summary>A scene's own canvas, which its modals go on and leave with.</summary>
    static GameObject Canvas(string name) {
        GameObject canvas = Ui(name);
        canvas.AddComponent<Canvas>();
        // The MainCanvasController sits on the canvas itself, next to the Canvas component.
        canvas.AddComponent<MainCanvasController>();
        return canvas;
    }

    static void Camera() {
        var camera = Obj("Main Camera");
        camera.tag = "MainCamera";
        // Ten units back on z, looking at the items that sit on the z 0 plane.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
    }

    static void StartScene() {
        Camera();
        Obj("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject canvas = Canvas("Canvas");
        var loading = Obj("Loading").AddComponent<Loading>();
        loading.loadingText = Label("LoadingText", canvas).gameObject;
        loading.playButton = Btn("Play", canvas, loading, "Play").gameObject;
        // Hidden at the start, so only the loading text is visible at first.
        loading.playButton.SetActive(false);
        // Created inactive and without a parent, so it is neither shown nor listed.
        loading.ingameDebugConsole = Obj("IngameDebugConsole", null, false);
    }

    static void PersistentScene() {
        GameObject canvas = Ui("PersistentCanvas");
        canvas.AddComponent<Canvas>();
        // Looping, so while it plays Show reports it as music.
        canvas.AddComponent<AudioSource>().loop = true;
        // The builder returns the label's parent, so the prefab root is the panel that holds the
        // message.
        canvas.AddComponent<UIPrefabs>().ExtraBonus = Engine.Prefab(() => Label("ExtraBonus", Ui("ExtraBonusPanel"), "New bonus unlocked!").transform.parent.gameObject);
        var persistent = canvas.AddComponent<PersistentCanvas>();
        persistent.sceneTransitionPanel = Ui("SceneTransition", canvas).AddComponent<Image>();
        // Starts inactive, so no transition panel covers the screen until it is shown.
        persistent.sceneTransitionPanel.gameObject.SetActive(false);
        persistent.headerPanel = Ui("Header", canvas).AddComponent<HorizontalLayoutGroup>();
        persistent.menuPanel = Ui("Menu", persistent.headerPanel.gameObject);
        persistent.currenciesPanel = Ui("Currencies", persistent.headerPanel.gameObject);
        // A tap beside an open screen closes it.
        persistent.overlay = Btn("Overlay", canvas, persistent, "CloseCurrentScreen").gameObject;
        // Starts hidden, so the overlay is only active while a screen is open.
        persistent.overlay.SetActive(false);
        persistent.content = Ui("Content", canvas);
        ShopScreen(persistent.content);
        CommunityScreen(persistent.content);
        // On the header, which stays active when a scene hides the currencies panel.
        var currencies = persistent.headerPanel.gameObject.AddComponent<CurrenciesManager>();
        currencies.gameObject.AddComponent<AudioSource>();
        currencies.coins = Currency("Coins", persistent.currenciesPanel, CurrencyType.COIN);
        currencies.gems = Currency("Gems", persistent.currenciesPanel, CurrencyType.GEM);
        currencies.stars = Currency("Stars", persistent.currenciesPanel, CurrencyType.STARS);
        persistent.currenciesManager = currencies;

        GameObject levels = Obj("LevelsManager");
        // The database manager is on the same object as the LevelsManager that uses it.
        levels.AddComponent<LevelsManager>().dbManager = levels.AddComponent<SimpleSQLManager>();
    }

    static Currency Currency(string name, GameObject parent, CurrencyType type) {
        var currency = Ui(name, parent).AddComponent<Currency>();
        currency.type = type;
        // The number is a TMP text on a child named "Number", under the currency's own object.
        currency.textNumber = Ui("Number", currency.gameObject).AddComponent<TextMeshProUGUI>();
        return currency;
    }

    static GameObject ModalWindowPrefab() {
        GameObject root = Ui("ModalWindow");
        root.AddComponent<Image>();
        var modal = root.AddComponent<ModalWindow>();
        // Its persistent listener calls Close on the modal.
        Btn("Exit", root, modal, "Close");
        modal.window = Ui("Window", root);
        modal.container = Ui("Container", modal.window);
        modal.content = Ui("Content", modal.container).AddComponent<TextMeshProUGUI>();
        modal.inputField = Ui("InputField", modal.container).AddComponent<InputField>();
        modal.inputField.placeholder = Label("Placeholder", modal.inputField.gameObject);
        modal.inputField.textComponent = Label("Text", modal.inputField.gameObject);
        // Every change to the field's value calls InputValueChanged on the modal.
        modal.inputField.onValueChanged.AddPersistentListener(modal, "InputValueChanged");
        // Hidden by default; the field only shows when it is activated.
        modal.inputField.gameObject.SetActive(false);
        // The template has no listener and sits under a Buttons panel inside the window.
        modal.buttonTemplate = Btn("ButtonTemplate", Ui("Buttons", modal.window));
        return root;
    }
}
