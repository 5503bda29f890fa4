// The "dev" scene, and the persistent canvas's shop screen (tabs, bonuses, coins, characters, referral) and skills shop.
using System.Collections.Generic;
using System.Linq;
using EvvoNex.Game;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static partial class Host {
    /// <summary>
    /// Builds the dev scene: the camera, an event system, one canvas, and a Dev component whose
    /// fields receive every control made here. Controls call Dev's methods by plain string names,
    /// so each name must match a Dev method exactly.
    /// </summary>
    static void DevScene() {
        // Played directly (as the editor plays it), the dev scene brings the persistent objects it uses.
        if (Object.FindObjectOfType<PersistentCanvas>() == null) PersistentScene();
        Camera();
        // The EventSystem routes pointer input to the canvas controls. Without it, none of the
        // dropdowns, toggles or buttons below receive clicks.
        Obj("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject canvas = Canvas("DevCanvas");
        var dev = Obj("Dev").AddComponent<Dev>();
        dev.contentPanel = Ui("Levels", canvas).transform;
        // allowSwitchOff lets every toggle in the level list be off at once. A selected level can
        // then be deselected, and none has to start selected.
        dev.contentPanel.gameObject.AddComponent<ToggleGroup>().allowSwitchOff = true;
        // This is the same template builder that CommunityScreen uses, so the dev list and the
        // community list show levels with one layout.
        dev.levelPanel = Engine.Prefab(LevelPanelPrefab); // the community's level panel (EditorScene.cs)
        // The state filter starts with only its catch-all option.
        dev.stateFilterDropdown = DevDropdown("StateFilter", canvas, dev, "StateFilterChanged", "All states");
        dev.assignementFilterDropdown = DevDropdown("AssignementFilter", canvas, dev, "AssignementFilterChanged", "All", "Tutorial", "Campaign", "Unassigned");
        // A Dropdown's value is the index of the chosen option. Here 0 is STAGING and 3 is LOCAL,
        // so reordering these strings changes what each index means to EnvChanged.
        dev.envDropdown = DevDropdown("Env", canvas, dev, "EnvChanged", "STAGING", "PROD", "CUSTOM", "LOCAL");
        // This list starts with a single empty option.
        dev.levelListsDropdown = DevDropdown("LevelLists", canvas, dev, "DisplayLevelList", "");
        // No options are passed, so the params array is empty and this dropdown starts with no
        // entries.
        dev.createdByDropdown = DevDropdown("CreatedBy", canvas, dev, "CreatedByDropdownChanged");
        // The null target makes DevDropdown skip the listener, so this choice is only read from
        // the dropdown's value. Index 0 is the "Play as" prompt, and the characters are 1 to 3.
        dev.playAsDropdown = DevDropdown("PlayAs", canvas, null, null, "Play as", "Rex", "Ptera", "Trike");
        dev.loginPanel = Ui("LoginPanel", canvas);
        Label("LoggingIn", dev.loginPanel, "Logging in...");
        // The panel starts hidden, so "Logging in..." only appears once something activates it.
        dev.loginPanel.SetActive(false);
        dev.unlockLevels = DevToggle("UnlockLevels", canvas, dev, "SwitchLevelsPass");
        dev.contestMode = DevToggle("ContestMode", canvas, dev, "SwitchContestMode");
        dev.petsOnGroundOnly = DevToggle("PetsOnGroundOnly", canvas, dev, "PetsOnGroundOnly");
        dev.loggedInAs = Label("LoggedInAs", canvas);
        dev.SyncLevelsButton = Btn("SyncLevels", canvas, dev, "SyncLevels");
        dev.loginButton = Btn("LoginAs", canvas, dev, "LoginAs");
        // The custom environment input and its save button are created and then hidden at once, so
        // neither shows when the scene opens.
        dev.customEnvInput = Ui("CustomEnv", canvas).AddComponent<InputField>();
        dev.saveCustomEnvButton = Btn("SaveIP", canvas, dev, "SaveIP");
        dev.customEnvInput.gameObject.SetActive(false);
        dev.saveCustomEnvButton.gameObject.SetActive(false);
        // Each button is named after the Dev method it calls. An entry here must therefore also be
        // an existing method name on Dev.
        foreach (string action in new[] { "NewLevel", "StartTutorial", "StartCampaign", "Disconnect", "LoadPlayTestScene", "ResetPlayerPrefs" })
            Btn(action, canvas, dev, action);
        (dev.MaxSpeedLabel, dev.MaxSpeedSlider) = DevSlider("MaxSpeed", canvas, dev, "OnChangeCape");
        (dev.MinSpeedLabel, dev.MinSpeedSlider) = DevSlider("MinSpeed", canvas, dev, "OnChangeMagnetForce");
        (dev.FruitIncrementLabel, dev.FruitIncrementSlider) = DevSlider("FruitIncrement", canvas, dev, "OnChangeFruitIncrementSlider");
        (dev.FruitFactorLabel, dev.FruitFactorSlider) = DevSlider("FruitFactor", canvas, dev, "OnChangeFruitFactorSlider");
    }

    /// <summary>
    /// Builds a dropdown under parent with a child caption label and adds the options in the given
    /// order. It hooks target's method to value changes only when target is non-null. Called with
    /// no options, the dropdown starts empty.
    /// </summary>
    static Dropdown DevDropdown(string name, GameObject parent, Object target, string method, params string[] options) {
        var dropdown = Ui(name, parent).AddComponent<Dropdown>();
        // The caption is the Text the dropdown writes the selected option's text into.
        dropdown.captionText = Label("Label", dropdown.gameObject);
        dropdown.AddOptions(options.ToList());
        // The listener is skipped for a null target, so a dropdown can be used purely by reading
        // its value, as PlayAs is.
        if (target != null) dropdown.onValueChanged.AddPersistentListener(target, method);
        return dropdown;
    }

    /// <summary>
    /// Unlike DevDropdown, there is no null check here; the listener is always added, so callers
    /// must pass a real target.
    /// </summary>
    static Toggle DevToggle(string name, GameObject parent, Object target, string method) {
        var toggle = Ui(name, parent).AddComponent<Toggle>();
        toggle.onValueChanged.AddPersistentListener(target, method);
        return toggle;
    }

    /// <summary>
    /// Returns the slider together with a separate label named name + "Label". The label is created
    /// under the same parent as the slider, as its sibling rather than its child.
    /// </summary>
    static (Text, Slider) DevSlider(string name, GameObject parent, Object target, string method) {
        var slider = Ui(name, parent).AddComponent<Slider>();
        // The slider runs from Slider's default minimum of 0 up to 10.
        slider.maxValue = 10;
        slider.onValueChanged.AddPersistentListener(target, method);
        return (Label(name + "Label", parent), slider);
    }

    // The persistent canvas's "shop" screen, under the canvas's content.
    static void ShopScreen(GameObject content) {
        // Shop and InAppPurchase share this root. Later the bonus shop receives this root as its
        // inAppPurchase object, and every product button reports purchase results to the
        // InAppPurchase component.
        GameObject root = Ui("Shop", content);
        var shop = root.AddComponent<Shop>();
        var purchases = root.AddComponent<InAppPurchase>();
        shop.content = Ui("ShopContent", root);
        // The tab toggles share one ToggleGroup, so turning one tab on turns the previous one off.
        var group = Ui("Tabs", shop.content).AddComponent<ToggleGroup>();
        shop.tabs = new List<Toggle>();
        // Each tab is a labelled toggle in the group, paired with a hidden panel under the shop
        // content. The toggle's change drives that panel's SetActive.
        GameObject Tab(string name) {
            var tab = Ui(name, group.gameObject).AddComponent<Toggle>();
            tab.group = group;
            Label("Label", tab.gameObject, name);
            GameObject panel = Ui(name + "Panel", shop.content);
            panel.SetActive(false);
            tab.onValueChanged.AddPersistentListener(panel, "SetActive");
            // The order of these adds sets the tab indices: 0 is BonusTab, 1 is Coins, 2 is
            // CharactersTab and 3 is ReferralTab.
            shop.tabs.Add(tab);
            return panel;
        }
        GameObject bonus = Tab("BonusTab"), coins = Tab("Coins"), characters = Tab("CharactersTab"), referral = Tab("ReferralTab");
        // The whole shop content starts hidden, and every tab panel is also hidden.
        shop.content.SetActive(false);

        bonus.AddComponent<AudioSource>();
        shop.bonusShop = bonus.AddComponent<BonusShop>();
        shop.bonusShop.bonusPrice = Ui("Price", bonus).AddComponent<TextMeshProUGUI>();
        shop.bonusShop.bonusPrice.text = "Price:";
        // This is the root GameObject, the one that carries the InAppPurchase component.
        shop.bonusShop.inAppPurchase = root;
        // Builds one bonus button. It records the bonus type, a stock text, and a lock overlay
        // holding an unlock text, and its click calls the button's own Buy.
        ShopBonusButton BonusButton(string name, BonusType type) {
            var button = Btn(name, bonus).gameObject.AddComponent<ShopBonusButton>();
            button.bonusType = type;
            button.bonusStock = Ui("Stock", button.gameObject).AddComponent<TextMeshProUGUI>();
            button.lockImage = Ui("Lock", button.gameObject);
            Ui("Unlock", button.lockImage).AddComponent<TextMeshProUGUI>();
            button.GetComponent<Button>().onClick.AddPersistentListener(button, "Buy");
            return button;
        }
        shop.bonusShop.chili = BonusButton("Chili", BonusType.BONUS_CHILI);
        shop.bonusShop.magnet = BonusButton("Magnet", BonusType.BONUS_MAGNET);
        shop.bonusShop.invincible = BonusButton("Invincible", BonusType.BONUS_INVINCIBLE);
        shop.bonusShop.cape = BonusButton("Cape", BonusType.BONUS_CAPE);

        // Adds a product definition whose payout carries quantity and data to the store listener's
        // instance before creating the button. The IAPButton then routes completion and failure to
        // the shared InAppPurchase component.
        Button Product(string name, GameObject parent, string id, double quantity, string data) {
            CodelessIAPStoreListener.Instance.AddProduct(new ProductDefinition(id) { payout = new PayoutDefinition { quantity = quantity, data = data } });
            Button button = Btn(name, parent);
            var iap = button.gameObject.AddComponent<IAPButton>();
            iap.productId = id;
            iap.onPurchaseComplete.AddPersistentListener(purchases, "PurchaseFulfilled");
            iap.onPurchaseFailed.AddPersistentListener(purchases, "PurchaseFailed");
            return button;
        }
        // Builds four coin packs. The id is built from the count: 2000 gives an id ending
        // "2000coins", with payout quantity 2000 and empty data.
        foreach (int n in new[] { 2000, 6000, 14000, 80000 }) Product("Buy" + n, coins, "net.garrarex.evvonex." + n + "coins", n, "");

        // Each character gets its own button, with a product button nested inside it. That
        // product's payout has quantity 1 and the character's name as data.
        var characterShop = characters.AddComponent<CharacterShop>();
        characterShop.buttons = new[] { "dodo", "justin", "marvin" }.Select(name => {
            Button button = Btn(name, characters);
            // This search runs before Product adds its nested button. It can therefore only find a
            // text already under the character button, never the nested Buy button's text;
            // inactive children are included.
            button.gameObject.AddComponent<ShopCharacterButton>().price = button.GetComponentInChildren<TextMeshProUGUI>(true);
            Product("Buy" + name, button.gameObject, "net.garrarex.evvonex." + name, 1, name);
            return button.gameObject;
        }).ToArray();
        // The restore button gets no listener here; CharacterShop only receives it as a
        // GameObject.
        characterShop.restoreButton = Btn("Restore", characters).gameObject;

        var refer = referral.AddComponent<ReferralController>();
        refer.referralCode = Ui("Code", referral).AddComponent<TextMeshProUGUI>();
        refer.referrerUsername = Ui("Referrer", referral).AddComponent<TextMeshProUGUI>();
        // The referrer name starts hidden.
        refer.referrerUsername.gameObject.SetActive(false);
        refer.referralLevel = Ui("LevelRequired", referral).AddComponent<TextMeshProUGUI>();
        refer.referralLevel.text = "Your friends get you a token at level ";
        refer.viewPortContent = Ui("ReferredPlayers", referral);
        refer.referredPlayerPanel = Engine.Prefab(() => {
            GameObject entry = Ui("ReferredPlayer");
            Ui("Name", entry).AddComponent<TextMeshProUGUI>();
            Ui("Progression", entry).AddComponent<TextMeshProUGUI>();
            return entry;
        });
        // The argument 2 is the CharactersTab index from the tab order above, so this button jumps
        // straight to the character shop.
        refer.unlockButton = Btn("UnlockCharacter", referral, shop, "SelectTab", 2).gameObject;
        refer.sendButton = Btn("EnterCode", referral, refer, "OpenReferralModal").gameObject;
        Btn("Share", referral, refer, "ShareReferral");
        // The button's click calls the component's own Click.
        var fb = Btn("ConnectFacebook", referral).gameObject.AddComponent<FbConnect>();
        fb.GetComponent<Button>().onClick.AddPersistentListener(fb, "Click");

        // The skills shop, opened by the profile display's ShowSkillShop, beside the content that ToggleScreen hides.
        var skills = Ui("SkillsShop", content.transform.parent.gameObject).AddComponent<SkillsShop>();
        // The skills content is a child of the SkillsShop object, so hiding it leaves the
        // SkillsShop component itself active.
        skills.content = Ui("SkillsContent", skills.gameObject);
        skills.skillPoints = Ui("Points", skills.content).AddComponent<TextMeshProUGUI>();
        skills.saveButton = Btn("Save", skills.content, skills, "SendUpgradeRequests");
        Btn("Close", skills.content, skills, "Close");
        skills.buttons = new List<SkillButton>();
        // One upgrade button per bonus, in the same order as the bonus shop. Each button's name is
        // looked up in Bonuses.BonusesNames, so every type listed here needs an entry there.
        foreach (BonusType type in new[] { BonusType.BONUS_CHILI, BonusType.BONUS_MAGNET, BonusType.BONUS_INVINCIBLE, BonusType.BONUS_CAPE }) {
            Button button = Btn("Upgrade" + Bonuses.BonusesNames[type], skills.content);
            var skill = button.gameObject.AddComponent<SkillButton>();
            skill.bonusType = type;
            skill.gauge = Ui("Gauge", button.gameObject).AddComponent<Image>();
            button.onClick.AddPersistentListener(skill, "UpgradeBonus");
            skills.buttons.Add(skill);
        }
        // The skills content starts hidden until something shows it.
        skills.content.SetActive(false);
    }
}
