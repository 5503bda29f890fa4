// The "editor" scene, and the persistent canvas's community screen with its level-panel template.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Editor = EvvoNex.Editor.Editor;

public static partial class Host {
    /// <summary>
    /// Builds the level editor scene: a camera with a hidden screenshot camera that renders to a
    /// texture, the editor's world objects, the tool tabs, the action buttons and the screenshot
    /// mode. Fill(editor) runs last, after every field set here.
    /// </summary>
    static void EditorScene() {
        Obj("EventSystem").AddComponent<EventSystem>();
        GameObject camera = Obj("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(5, 3, -10);
        camera.AddComponent<Camera>().orthographicSize = 5;
        // The screenshot camera's parent is what screenshot mode shows and hides.
        GameObject shotView = Obj("ScreenshotView", camera, false);
        var shotCamera = Obj("ScreenshotCamera", shotView).AddComponent<Camera>();
        // The render texture is sized from the screenshot constants with a 24-bit depth buffer.
        // This one texture goes to the editor, the screenshot controller and the preview RawImage,
        // so all three share the same image.
        shotCamera.targetTexture = new RenderTexture(Constants.SCREENSHOT_WIDTH, Constants.SCREENSHOT_HEIGHT, 24) { name = "ScreenshotTexture" };

        GameObject world = Obj("Editor");
        var editor = world.AddComponent<Editor>();
        // The LineRenderer is added disabled.
        world.AddComponent<LineRenderer>().enabled = false;
        editor.levelLoader = Loader(world);
        editor.mainCamera = camera.GetComponent<Camera>();
        editor.screenshotCamera = shotCamera;
        editor.rendTex = shotCamera.targetTexture;
        // Items are not spawned automatically in the editor.
        editor.AutoSpawnItems = false;
        editor.selectedColor = new Color(0, 1, 0);
        editor.ground = Obj("Ground", world);
        editor.ground.tag = "Ground";
        editor.ground.transform.position = new Vector3(0, -2, 0);
        editor.ground.AddComponent<SpriteRenderer>().sprite = Art("ground", 512, 128);
        // The collider is the art size divided by 100: 512 by 128 gives 5.12 by 1.28.
        editor.ground.AddComponent<BoxCollider2D>().size = new Vector2(5.12f, 1.28f);
        editor.leftWall = Obj("LeftWall", world);
        editor.leftWall.transform.position = new Vector3(-2, 0, 0);
        editor.roof = Obj("Roof", world);
        editor.endFlag = Obj("EndFlag", world);
        editor.endFlag.tag = "End";
        // The flag sits at x = default level length × snap grid size, i.e. the end of a
        // default-length level.
        editor.endFlag.transform.position = new Vector3(Constants.LEVEL_DEFAULT_LENGTH * Constants.SNAP_GRID_SIZE, 0, 0);
        editor.endFlag.AddComponent<SpriteRenderer>().sprite = Art("end_flag");
        editor.endFlag.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 2f);
        editor.runner = Obj("Runner", world);
        editor.runner.tag = "Player";
        // Where Runner.Reset puts a runner: on the ground.
        editor.runner.transform.position = new Vector3(0, Constants.GROUND_POSITION, 0);
        editor.runner.AddComponent<SpriteRenderer>().sprite = Art("runner");
        editor.runner.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);
        editor.levelItems = Obj("LevelItems", world);
        // The spawner is handed the same ground and end flag objects as the editor.
        var spawner = world.AddComponent<GroundSpawner>();
        spawner.firstGround = editor.ground;
        spawner.endFlag = editor.endFlag;
        editor.fruit = ItemPrefab("fruit");
        editor.cactus = ItemPrefab("cactus");
        editor.sand = ItemPrefab("sand");
        editor.patternTool = ItemPrefab("FruitsPattern");

        GameObject canvas = Canvas("EditorCanvas");
        editor.canvas = canvas.GetComponent<Canvas>();
        GameObject panel = Ui("EditorPanel", canvas);
        // Tabs of tool buttons; each tool button picks its item as the current tool.
        var menu = panel.AddComponent<EditorMenu>();
        menu.editor = editor;
        // Four tabs, each a list of item names. Tab i becomes a button "Tab" + (i + 1) with a
        // panel "Tools" + (i + 1).
        string[][] tabs = { new[] { "fruit", "line", "FruitsPattern" }, new[] { "cactus", "bird", "stego", "bumper" },
            new[] { "platform", "sand" }, new[] { "invincible", "chili", "cape", "magnet" } };
        menu.tabs = new GameObject[tabs.Length];
        menu.tabPanels = new GameObject[tabs.Length];
        // FruitsPattern is the exception: its button is named Patterns and calls
        // ToggleFruitPatternPanel. Every other item calls ToolSelected with its own prefab.
        for (int i = 0; i < tabs.Length; i++) {
            // switchTab receives the zero-based index, so Tab1 passes 0.
            menu.tabs[i] = Btn("Tab" + (i + 1), panel, menu, "switchTab", i).gameObject;
            menu.tabPanels[i] = Ui("Tools" + (i + 1), panel);
            // Only the first tab's tool panel starts visible.
            menu.tabPanels[i].SetActive(i == 0);
            foreach (string item in tabs[i])
                Btn(item == "FruitsPattern" ? "Patterns" : item, menu.tabPanels[i], editor, item == "FruitsPattern" ? "ToggleFruitPatternPanel" : "ToolSelected", ItemPrefab(item));
        }
        editor.fruitPatternsIconsPanel = Ui("PatternIcons", panel);
        editor.fruitPatternsIconsPanel.SetActive(false);
        // The pattern icon template is a parentless button carrying FruitsPatternButton.
        editor.fruitsPatternIcon = Engine.Prefab(() => {
            GameObject icon = Btn("PatternIcon", null).gameObject;
            icon.AddComponent<FruitsPatternButton>();
            return icon;
        });
        editor.duplicateButton = Btn("Duplicate", panel, editor, "Duplicate");
        editor.deslectAllButton = Btn("DeselectAll", panel, editor, "UnSelectAllItems");
        editor.trashButton = Btn("Trash", panel, editor, "DeleteSelectedItems");
        editor.plusButton = Btn("Plus", panel, editor, "AddFruit");
        editor.minusButton = Btn("Minus", panel, editor, "RemoveFruit");
        editor.undoButton = Btn("Undo", panel, editor, "Undo");
        editor.saveButton = Btn("Save", panel, editor, "Save");
        // These six buttons start non-interactable. Select, PlayTest, Home and Save are left
        // interactable.
        foreach (Button b in new[] { editor.duplicateButton, editor.deslectAllButton, editor.trashButton, editor.plusButton,
            editor.minusButton, editor.undoButton })
            b.interactable = false;
        Btn("Select", panel, editor, "ToggleSelectionTool");
        Btn("PlayTest", panel, editor, "Play");
        Btn("Home", panel, editor, "Home");
        editor.levelNameInput = Ui("LevelName", panel).AddComponent<InputField>();
        // onEndEdit fires when editing ends, not on every keystroke, so UpdateName sees the
        // finished name.
        editor.levelNameInput.onEndEdit.AddPersistentListener(editor, "UpdateName");
        editor.moveCoordPanel = Ui("MovePanel", canvas);
        editor.moveCoordPanel.SetActive(false);
        editor.horizontalMoveText = Label("HorizontalMove", editor.moveCoordPanel);
        editor.verticalMoveText = Label("VerticalMove", editor.moveCoordPanel);
        // Only the rotation value text is handed to the editor; the panel itself starts hidden.
        GameObject rotation = Ui("RotationPanel", canvas);
        rotation.SetActive(false);
        editor.rotationValue = Ui("RotationValue", rotation).AddComponent<TextMeshProUGUI>();

        // Screenshot mode: the preview and its menu replace the editor panel.
        GameObject shot = Ui("Screenshot", canvas);
        shot.AddComponent<Image>().enabled = false;
        var shots = shot.AddComponent<EditorScreenshotController>();
        shots.screenshotCamera = shotCamera.gameObject;
        shots.screenshotTexture = shotCamera.targetTexture;
        shots.editorPanel = panel;
        shots.screenshotPreview = Ui("Preview", shot);
        shots.screenshotPreview.AddComponent<RawImage>().texture = shotCamera.targetTexture;
        shots.screenshotMenu = Ui("ScreenshotMenu", shot);
        shots.screenshotPreview.SetActive(false);
        shots.screenshotMenu.SetActive(false);
        Btn("TakeScreenshot", shots.screenshotMenu, shots, "TakeScreenshot");
        // Back and the ScreenshotMode button both call Activate, passing false and true
        // respectively.
        Btn("Back", shots.screenshotMenu, shots, "Activate", false);
        editor.screenShotButton = Btn("ScreenshotMode", panel, shots, "Activate", true);
        editor.screenShotTarget = shots.screenshotPreview;
        Fill(editor);
    }

    // The persistent canvas's "community" screen, under the canvas's content.
    static void CommunityScreen(GameObject content) {
        // Community sits on the screen object, and its content starts hidden. CommunityLevels sits
        // on that content and backs the sort and filter buttons.
        GameObject screen = Ui("Community", content);
        var community = screen.AddComponent<Community>();
        community.content = Ui("CommunityContent", screen);
        community.content.SetActive(false);
        var levels = community.content.AddComponent<CommunityLevels>();
        Btn("Create", community.content, community, "CreateNewLevel");
        // Sorting and filtering are chosen by string keys: "creation" and "rating" for sorting,
        // "my_levels" and "community" for filtering.
        Btn("ByDate", community.content, levels, "SortLevelList", "creation");
        Btn("ByRating", community.content, levels, "SortLevelList", "rating");
        Btn("MyLevels", community.content, levels, "FilterLevelList", "my_levels");
        Btn("Published", community.content, levels, "FilterLevelList", "community");
        // The loading animator sits two levels down, under Loading, then LoadingDundy.
        levels.loadingDundy = Ui("LoadingDundy", Ui("Loading", community.content)).AddComponent<Animator>();
        GameObject list = Ui("Levels", community.content);
        // Unlike the dev level list, allowSwitchOff keeps its default here.
        list.AddComponent<ToggleGroup>();
        levels.contentPanel = list.transform;
        levels.levelPanel = Engine.Prefab(LevelPanelPrefab);
    }

    /// <summary>
    /// The level panel template: a select toggle, a screenshot image, five text fields, and Play,
    /// Replay, Edit, Publish and Share buttons. Edit and Publish start hidden.
    /// </summary>
    static GameObject LevelPanelPrefab() {
        GameObject root = Ui("LevelPanel");
        var panel = root.AddComponent<LevelPanel>();
        Ui("Select", root).AddComponent<Toggle>();
        panel.image = Ui("Screenshot", root).AddComponent<Image>();
        // The fields are found by name through reflection, and GetField(string) only finds public
        // fields. If a name doesn't match a public LevelPanel field, GetField returns null and
        // SetValue throws.
        foreach (string field in new[] { "title", "rating", "creationDate", "text", "creator" })
            typeof(LevelPanel).GetField(field).SetValue(panel, Ui(field, root).AddComponent<TextMeshProUGUI>());
        Btn("Play", root, panel, "PlayLevel");
        Btn("Replay", root, panel, "ReplayLevel");
        panel.editButton = Btn("Edit", root, panel, "EditLevel").gameObject;
        panel.publishButton = Btn("Publish", root, panel, "PublishLevel").gameObject;
        panel.shareButton = Btn("Share", root, panel, "ShareLevel").gameObject;
        panel.editButton.SetActive(false);
        panel.publishButton.SetActive(false);
        Fill(panel);
        return root;
    }
}
