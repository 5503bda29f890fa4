/*
 * A developer screen that shows every level from LevelsManager as a panel under contentPanel and
 * lets the user narrow the panels by state, assignment, creator or a saved level list. Start
 * copies Globals and saved PlayerPrefs into the widgets, fills the dropdowns and builds the
 * panels. After that, UI handlers update Globals, PlayerPrefs or the filter fields and then re-run
 * FilterLevels or DisplayLevelList. API work runs as coroutines on ApiCaller; a sync ends in
 * LevelsSynced, which rebuilds the panels and reapplies the current view.
 */
using UnityEngine;
using UnityEngine.UI;
using EvvoNex.Api;
using System.IO;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

public class Dev : MonoBehaviour
{
    public Transform contentPanel;
    public GameObject levelPanel;
    public Dropdown stateFilterDropdown;
    public Dropdown assignementFilterDropdown;
    public Dropdown envDropdown;
    public Dropdown levelListsDropdown;
    public Dropdown createdByDropdown;
    public GameObject loginPanel;
    public Toggle unlockLevels;
    public Toggle contestMode;
    public Toggle petsOnGroundOnly;
    public Text loggedInAs;
    public Button SyncLevelsButton;

    /// <summary>
    /// Holds one panel per level from the last LoadLevelsList; filtering only toggles these objects
    /// and never rebuilds them. The list is created in Start, so handlers that run before Start
    /// would find it null.
    /// </summary>
    private List<GameObject> _levelPanels;

    public Dropdown playAsDropdown;
    public Button loginButton;
    public InputField playerNameInput;
    public Button createPlayerButton;
    /// <summary>
    /// Null means no state filter; StateFilterChanged sets it to null when the dropdown is at index
    /// 0.
    /// </summary>
    private LevelState? _stateFilter;
    private AssignementState? _assignementFilter;
    private HashSet<string> _createdBy;
    /// <summary>
    /// Empty means no creator filter; otherwise it must equal the panel's CreateadBy value exactly.
    /// </summary>
    private string _filterCreatedBy = string.Empty;
    public InputField customEnvInput;
    public Button saveCustomEnvButton;

    /// <summary>
    /// Static, so it stays false for every later load of this scene in the process. While it is
    /// true, Start can set envDropdown.value and trigger EnvChanged without starting a sync.
    /// </summary>
    private static bool firstStart = true;

    public Text MaxSpeedLabel;
    public Slider MaxSpeedSlider;
    public Text MinSpeedLabel;
    public Slider MinSpeedSlider;
    public Text FruitIncrementLabel;
    public Slider FruitIncrementSlider;
    public Text FruitFactorLabel;
    public Slider FruitFactorSlider;

    void LoadLevelsList()
    {
        // Clear only empties the list, so a caller that rebuilds must destroy the old panels
        // first, as LevelsSynced does.
        _levelPanels.Clear();

        // The HashSet keeps each creator name once, even when several levels share it.
        var creators = new HashSet<string>();
        foreach (var levelData in Singleton<LevelsManager>.Instance.GetLevels())
        {
            GameObject level = Instantiate(levelPanel);
            // Passing false keeps the prefab's local layout values under the content panel instead
            // of preserving its world position.
            level.transform.SetParent(contentPanel, false);
            level.GetComponent<LevelPanel>().Setup(levelData, true);
            _levelPanels.Add(level);
            creators.Add(levelData.created_by_username);
        }

        // Index 0 is the "Created by" placeholder, which CreatedByDropdownChanged treats as no
        // filter; creator names follow in HashSet order.
        createdByDropdown.ClearOptions();
        createdByDropdown.options.Add(new Dropdown.OptionData() { text = "Created by" });
        foreach (var creator in creators)
        {
            createdByDropdown.options.Add(new Dropdown.OptionData() { text = creator });
        }
    }

    public void SwitchLevelsPass(bool state)
    {
        Globals.levelPass = state;
    }

    public void SwitchContestMode(bool state)
    {
        Globals.inContestMode = state;
    }

    public void CreatedByDropdownChanged(int index)
    {
        // For any other index the selected creator name is read from the caption.
        if (index == 0)
        {
            _filterCreatedBy = string.Empty;
        }
        else
        {
            _filterCreatedBy = createdByDropdown.captionText.text;
        }

        FilterLevels();
    }

    public void DisplayLevelList(int listIndex)
    {
        // The list is chosen by the caption text, not by listIndex; an empty caption falls back to
        // ordinary filtering.
        var levelListName = levelListsDropdown.captionText.text;

        if (levelListName == string.Empty)
        {
            FilterLevels();
            return;
        }
        
        stateFilterDropdown.value = 0;
        assignementFilterDropdown.value = 0;

        var levelList = Singleton<LevelsManager>.Instance.GetLevelListArray(levelListName);
        // Each slot matches a position in the list, so panels are placed in list order. A uuid
        // that has no panel leaves a null slot, which the second loop skips.
        GameObject[] panels = new GameObject[levelList.Count()];

        foreach (var lp in _levelPanels)
        {
            var panel = lp.GetComponent<LevelPanel>();
            // For a list [a, b, c] and a panel with uuid c, IndexOf returns 2, so the label shows
            // "3" and the panel goes into slot 2; -1 means the panel is not in the list.
            var levelIndex = System.Array.IndexOf(levelList, panel.uuid);
            
            if (levelIndex != -1)
            {
                panel.indexText.gameObject.SetActive(true);
                panel.indexText.text = (levelIndex+1).ToString();
                panels[levelIndex] = lp;
                // The panel is detached here and reattached in array order below, so the layout
                // shows list order.
                panel.transform.SetParent(null);
            }

            // Every panel is hidden, and only the listed ones are shown again in the next loop.
            lp.SetActive(false);
        }

        foreach (var panel in panels)
        {
            if (panel == null)
            {
                continue;
            }

            // Re-parenting appends the panel as the last child, so panels taken in array order end
            // up sorted by their list position.
            panel.transform.SetParent(contentPanel);
            panel.SetActive(true);
        }

    }

    /// <summary>
    /// A panel stays visible only if it passes every active filter, because each failing check
    /// clears the same flag. This also hides the position label that DisplayLevelList shows, and it
    /// ignores any selected level list.
    /// </summary>
    private void FilterLevels()
    {
        foreach (var lp in _levelPanels)
        {
            var panel = lp.GetComponent<LevelPanel>();
            panel.indexText.gameObject.SetActive(false);
            
            var evaluatesTrue = true;
            if (_stateFilter != null)
            {
                if (panel.GetLevelState() != _stateFilter)
                {
                    evaluatesTrue = false;
                }
            }

            if (_assignementFilter != null)
            {
                // TUTORIAL requires the uuid in Tutorials.levels, CAMPAIGN requires it in
                // Map.jungle_levels, and UNASSIGNED requires it in neither. Enum values not listed
                // here leave the panel visible.
                switch (_assignementFilter)
                {
                case AssignementState.TUTORIAL:
                    if (!Tutorials.levels.Contains(panel.uuid))
                    {
                        evaluatesTrue = false;
                    }
                    break;
                case AssignementState.CAMPAIGN:
                    if (!Map.jungle_levels.Contains(panel.uuid))
                    {
                        evaluatesTrue = false;
                    }
                    break;
                case AssignementState.UNASSIGNED:
                    if (Tutorials.levels.Contains(panel.uuid) || Map.jungle_levels.Contains(panel.uuid))
                    {
                        evaluatesTrue = false;
                    }
                    break;
                }
            }

            if (_filterCreatedBy != string.Empty)
            {
                if (panel.CreateadBy() != _filterCreatedBy)
                {
                    evaluatesTrue = false;
                }
            }

            if (evaluatesTrue)
            {
                lp.SetActive(true);
            }
            else
            {
                lp.SetActive(false);
            }
        }
    }

    public void EnvChanged(int filter)
    {
        // The choice is stored and the saved sync timestamp is reset to 0 before any sync starts.
        PlayerPrefs.SetInt(PrefsKey.Environement, filter);
        PlayerPrefs.SetInt(PrefsKey.SyncTimestamp, 0);
        PlayerPrefs.Save();
        
        // The custom environment waits for SaveIP to store an address. Other environments sync at
        // once, except during the first Start.
        if (filter == (int)ApiEnv.CUSTOM)
        {
            customEnvInput.gameObject.SetActive(true);
            saveCustomEnvButton.gameObject.SetActive(true);
        }
        else
        {
            customEnvInput.gameObject.SetActive(false);
            saveCustomEnvButton.gameObject.SetActive(false);
            
            if (!firstStart)
            {
                Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.SyncLevels(LevelsSynced));
            }
        }
    }

    public void StateFilterChanged(int filter)
    {
        if (filter > 0)
        {
            // The cast binds before the subtraction, so dropdown index 1 maps to LevelState value
            // 0 and index 3 to value 2. This matches Start, which appends the states in enum order
            // after the existing first option.
            _stateFilter = (LevelState) filter - 1;
        }
        else
        {
            _stateFilter = null;
        }
        
        FilterLevels();
    }

    public void AssignementFilterChanged(int filter)
    {
        // Unlike the state filter, the index is cast without an offset and never becomes null.
        _assignementFilter = (AssignementState) filter;
        
        FilterLevels();
    }

    void LoginSuccessful()
    {
        Globals.clearProgress = true;
        // Saves the token and username from Globals so they are there on the next launch.
        PlayerPrefs.SetString("token", Globals.token);
        PlayerPrefs.SetString("username", Globals.username);
        PlayerPrefs.Save();
        loginPanel.SetActive(false);
        loggedInAs.text = Globals.username;
    }

    void LoginFailed()
    {
        Debug.Log("Login failed");
        loginPanel.SetActive(false);
    }

    /// <summary>
    /// Opens the login panel, activates Play Games and authenticates. On success it asks the API to
    /// fetch or create the user by social id and name. If authentication fails, it only logs, and
    /// the panel stays open.
    /// </summary>
    void Login(string social_id = "")
    {
        loginPanel.SetActive(true);

        PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(configuration);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        Social.localUser.Authenticate((bool success) =>
        {
            if (success)
            {
                Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.GetOrCreateUser(Social.localUser.id, Social.localUser.userName,
                    LoginSuccessful,
                    LoginFailed
                ));
            }
            else
            {
                Debug.Log("Failed to authenticate");
            }
        });
    }

    // Use this for initialization
    void Start()
    {
        Globals.isDevSceneActive = true;
        unlockLevels.isOn = Globals.levelPass;
        contestMode.isOn = Globals.inContestMode;
        petsOnGroundOnly.isOn = Globals.PetsOnGroundOnly;

        _levelPanels = new List<GameObject>();
        
        // GetInt returns 0 when nothing is saved, so the environment defaults to the enum value 0.
        ApiEnv env = (ApiEnv) PlayerPrefs.GetInt(PrefsKey.Environement);
        // If this assignment fires EnvChanged, firstStart is still true, so no sync starts.
        envDropdown.value = (int)env;
        if (env == ApiEnv.CUSTOM)
        {
            customEnvInput.gameObject.SetActive(true);
            saveCustomEnvButton.gameObject.SetActive(true);
            customEnvInput.text = PlayerPrefs.GetString(PrefsKey.CustomEnv);
        }

        // Saved list names are appended after any options the dropdown already has.
        string[] levelListNames = PlayerPrefsX.GetStringArray(PrefsKey.LevelListNames);
        foreach (string name in levelListNames)
        {
            levelListsDropdown.options.Add(new Dropdown.OptionData() {text = name});
        }

        foreach (LevelState state in System.Enum.GetValues(typeof(LevelState)))
        {
            stateFilterDropdown.options.Add(new Dropdown.OptionData() { text = StateLabel.get(state) });
        }

        loggedInAs.text = Globals.username;

        // Setting a slider may fire its change handler, which writes the same value back and
        // refreshes its label.
        MaxSpeedSlider.value = Globals.PetMaxSpeedBoost;
        MinSpeedSlider.value = Globals.PetMinSpeedBoost;
        FruitIncrementSlider.value = Globals.PetFruitIncrement;
        FruitFactorSlider.value = Globals.PetFruitFactor;

        LoadLevelsList();
        // From here on, switching environment starts a sync right away.
        firstStart = false;
    }

    public void NewLevel()
    {
        Globals.gameState = GameState.IN_EDITOR;
        // An empty loadLevel opens the editor with no level loaded.
        Globals.loadLevel = string.Empty;
        Singleton<PersistentCanvas>.Instance.LoadScene("editor");
    }

    public void StartTutorial()
    {
        Globals.gameState = GameState.IN_TUTORIAL;
        Globals.isDevSceneActive = false;
        Tutorials.LoadNextTutorial();
    }

    public void StartCampaign()
    {
        Globals.gameState = GameState.IN_CAMPAIGN;
        Globals.isDevSceneActive = false;
        Singleton<PersistentCanvas>.Instance.LoadScene("home");
    }

    public void Disconnect()
    {
        // The token is cleared in memory and in PlayerPrefs before Login authenticates again.
        Globals.fakePlayer = null;
        Globals.token = string.Empty;
        PlayerPrefs.SetString("token", Globals.token);
        PlayerPrefs.Save();
        Login();
    }

    public void SyncLevels()
    {
        Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.SyncLevels(LevelsSynced));
    }

    public void LevelsSynced()
    {
        foreach(GameObject level in _levelPanels)
        {
            // Destroy is deferred, but LoadLevelsList clears the list, so only the new panels stay
            // tracked.
            Destroy(level);
        }

        LoadLevelsList();
        
        // A selected level list is shown again in list order; otherwise the current filters are
        // reapplied to the new panels.
        if (levelListsDropdown.value != 0)
        {
            DisplayLevelList(levelListsDropdown.value);
        }
        else
        {
            FilterLevels();
        }
    }

    public void LevelSaved(string uuid)
    {
        // The uuid leaves the pending-sync array; List.Remove drops only its first occurrence.
        var levelSyncList = new List<string>(PlayerPrefsX.GetStringArray(PrefsKey.SyncLevels));
        levelSyncList.Remove(uuid);
        PlayerPrefsX.SetStringArray(PrefsKey.SyncLevels, levelSyncList.ToArray());
        foreach (GameObject lp in _levelPanels)
        {
            var level = lp.GetComponent<LevelPanel>();
            // Only the first panel with a matching uuid has its needs-sync marker hidden before
            // the screenshot upload starts.
            if (level.uuid == uuid)
            {
                level.needSyncImage.SetActive(false);
                break;
            }
        }
        Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.SaveScreenshot(uuid));
    }

    public void LoginAs()
    {
        // Index 0 does nothing; any other entry passes its caption text to Login.
        if (playAsDropdown.value > 0)
        {
            string social_username = playAsDropdown.captionText.text;
            Login(social_username);
        }
    }

    public void SaveIP()
    {
        // The address is stored and the sync timestamp reset, then a ping is sent; no level sync
        // starts here.
        PlayerPrefs.SetString(PrefsKey.CustomEnv, customEnvInput.text);
        PlayerPrefs.SetInt(PrefsKey.SyncTimestamp, 0);
        PlayerPrefs.Save();
        Singleton<ApiCaller>.Instance.StartCoroutine(EvvoNex.Api.Api.Ping());
    }

    public void LoadPlayTestScene()
    {
        Singleton<PersistentCanvas>.Instance.LoadScene("playtest");
    }

    public void ResetPlayerPrefs()
    {
        // Deletes every key, including the token, environment and level-list names that Start
        // reads.
        PlayerPrefs.DeleteAll();
    }

    public void OnChangeCape(float value)
    {
        // Each slider handler shows the raw float on its label and stores it in a Globals field
        // read elsewhere.
        MaxSpeedLabel.text = value.ToString();
        Globals.PetMaxSpeedBoost = value;
    }

    public void OnChangeMagnetForce(float value)
    {
        MinSpeedLabel.text = value.ToString();

        Globals.PetMinSpeedBoost = value;
    }

    public void OnChangeFruitIncrementSlider(float value)
    {
        FruitIncrementLabel.text = value.ToString();
        Globals.PetFruitIncrement = value;
    }

    public void OnChangeFruitFactorSlider(float value)
    {
        FruitFactorLabel.text = value.ToString();
        Globals.PetFruitFactor = value;
    }

    public void PetsOnGroundOnly(bool value)
    {
        Globals.PetsOnGroundOnly = value;
    }
}
