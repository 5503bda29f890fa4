/*
 * Drives one level card in a list. Setup copies a Level's data into fields, UpdateText renders
 * them into the card's text, and the buttons call the methods that act on that level. Playing
 * deducts stamina for levels owned by others outside contest mode, then sets Globals and loads the
 * game scene. Replaying first fetches the best score and loads only if one comes back. Publishing
 * checks for a name and a saved screenshot and asks for confirmation; on success, LevelPublished
 * swaps the publish button for share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.IO;
using TMPro;
using EvvoNex.Api;
using EvvoNex.Utils;

public class LevelPanel : MonoBehaviour
{

    /// <summary>
    /// Has seven placeholders, the last being the UUID, which UpdateText supplies only in dev mode.
    /// </summary>
    private const string textPaternDev = "<b>State</b> : {0}\n" +
        "<b>Name</b> : {1}\n" +
        "<b>Length</b> : {2}\n" +
        "<b>Created</b> : {3}\n" +
        "<b>Modified</b> : {4}\n" +
        "<b>By </b> : {5}\n" +
        "<b>UUID</b> : {6}";

    /// <summary>
    /// Has six placeholders. The argument list built in UpdateText must have at least that many
    /// entries, or String.Format throws a FormatException.
    /// </summary>
    private const string textPatern = "<b>State</b> : {0}\n" +
        "<b>Name</b> : {1}\n" +
        "<b>Length</b> : {2}\n" +
        "<b>Created</b> : {3}\n" +
        "<b>Modified</b> : {4}\n" +
        "<b>By </b> : {5}\n";

    public Text indexText;
    public Image image;
    private bool _devMode = false;


    private string _uuid;
    private string _name;
    private int _version;
    private LevelState _levelState;
    private string _createdBy;
    private string _createdById;
    private DateTime _created;
    private DateTime _modified;
    public GameObject publishButton;
    public GameObject needSyncImage;
    public GameObject shareButton;
    public GameObject editButton;
    public GameObject panelBody;
    public Image likesCircle;
    public Animator animator;
    public int likes = 0;
    public int dislikes = 0;
    public int length = 0;
    public DateTime createdDate;
    public string uuid => _uuid;

    public string CreatedById
    {
        get { return _createdById; }
        set { _createdById = value; }
    }

    public TextMeshProUGUI title;
    public TextMeshProUGUI rating;
    public TextMeshProUGUI creationDate;
    public TextMeshProUGUI text;
    public TextMeshProUGUI creator;

    /// <summary>
    /// The '/' and ':' in these custom formats are the current culture's date and time separators,
    /// so the output can differ by device locale.
    /// </summary>
    private string FormatDate(DateTime dateTime, bool withTime = false) {
        if (!withTime) {
            return dateTime.ToString("yyyy/MM/dd");
        } else  {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

    public string CreateadBy() {
        return _createdBy;
    }

    public LevelState GetLevelState() {
        return _levelState;
    }

    public void SwitchView(bool state)
    {
        if (state)
        {
            animator.Play("ExpandPanel");
        }
        else
        {
            animator.Play("HidePanel");
        }
    }

    public void UpdateText()
    {
        var pattern = _devMode ? textPaternDev : textPatern;

        // Versions above 1 are appended: version 3 of a level named Canyon shows as "Canyon v3",
        // while versions 0 and 1 show the bare name. statesNames needs an entry for every state
        // shown.
        List<string> objs = new List<string>
        {
            LevelStates.statesNames[_levelState],
            _name + (_version > 1 ? " v" + _version : string.Empty),
            length.ToString(),
            FormatDate(_created, true),
            FormatDate(_modified, true),
            _createdBy
        };

        if (_devMode){
            // Dev mode adds the UUID as the seventh argument, filling the {6} placeholder.
            objs.Add(_uuid);
            text.text = String.Format(pattern, objs.ToArray());
        } else {
            text.text = String.Format(pattern, objs.ToArray());
        }
        
        // Setup never touches likes and dislikes, so they show whatever was assigned before this
        // call, or 0.
        rating.text = likes +  
            " <sprite name=\"thumbUp\" color=#FFC300> " +
            " " + dislikes + 
            " <sprite name=\"thumbDown\" color=#FFC300>";
        creator.text = _createdBy;

        title.text = _name + (_version > 1 ? " v" + _version : string.Empty);

        creationDate.text = FormatDate(_created);
    }

    public void Setup(Level level, bool devMode = false, bool needSync = false)
    {
        _devMode = devMode;
        _name = level.name;
        _version = level.version;
        _levelState = level.state;
        _createdBy = level.created_by_username;
        _createdById = level.created_by_id;
        createdDate = _created = level.created;
        _modified = level.modified;
        _uuid = level.uuid;
        length = level.length;

        UpdateText();
        
        // Owners, or admins while the active scene is named "dev", get the edit button. Setup only
        // ever turns these buttons on.
        if (level.created_by_id == Globals.public_id || (Globals.profile.IsAdmin && SceneManager.GetActiveScene().name == "dev"))
        {
            editButton.SetActive(true);

            // Publish shows for drafts, and share is hidden until LevelPublished turns
            // it back on.
            if( level.state == LevelState.DRAFT )
            {
                publishButton.SetActive(true);
                shareButton.SetActive(false);
            }
        }

        // Joins this card's toggle to the parent's ToggleGroup, so sibling cards under the same
        // parent share one group.
        Toggle toggle = GetComponentInChildren<Toggle>();
        toggle.group = transform.parent.gameObject.GetComponent<ToggleGroup>();
    }

    public void EditLevel()
    {
        Utils.EditLevel(_uuid, _levelState);
    }

    public void PlayLevel()
    {
        // Rule: No stamina consumed when replaying your own created levels or if scene is the contestMode
        if (!_createdById.Equals(Globals.public_id) && !Globals.inContestMode)
        {
            // The selected character is read from PlayerPrefs and cast to CharacterType. Stamina
            // is deducted locally first; the server call then runs as a coroutine on ApiCaller's
            // object rather than on this panel.
            if (Globals.profile.characters[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)].stamina >= GameParameters.stamina_attempt_cost)
            {
                Globals.profile.IncrementStamina(-GameParameters.stamina_attempt_cost, (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter));          

                ApiCaller.Instance.StartCoroutine(Api.StartLevel(_uuid, GameParameters.stamina_attempt_cost, (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)));
            }
            else if (Globals.profile.characters[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)].stamina < GameParameters.stamina_attempt_cost)
            {
                // With too little stamina, the out-of-stamina screen is shown and the scene is
                // never loaded.
                OutOfStamina.Instance.Show();

                Debug.Log("Not Enought stamina");
                return;
            }

        }

        // Own levels open in IN_TEST state and others' levels in IN_COMMUNITY; Globals.loadLevel
        // carries the uuid to the game scene.
        Globals.gameState = _createdById.Equals(Globals.public_id) ? GameState.IN_TEST : GameState.IN_COMMUNITY;
        Globals.loadLevel = _uuid;
        PersistentCanvas.Instance.LoadScene("game");
    }

    public void ReplayLevel()
    {
        // The call is asynchronous, so nothing happens here until BestScoreFetched is called back.
        ApiCaller.Instance.StartCoroutine(Api.GetBestScore(_uuid, BestScoreFetched));
    }

    private void BestScoreFetched(Opponent opponent)
    {
        // A level with no score has nothing to replay; the game scene reads the opponent at startup.
        if (opponent == null)
        {
            return;
        }
        Globals.gameState = GameState.IN_REPLAY;
        Globals.loadLevel = _uuid;
        Globals.replayOpponent = opponent;
        PersistentCanvas.Instance.LoadScene("game");
    }

    public void ShareLevel()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Home:CommunityShare");
        NativeShare.Share("Play the awesome level \"" + _name + "\" in Dino Rush Race!",
            null,
            Api.Url() + "/r/level/" + _uuid);
    }

    public void PublishLevel()
    {
        // The screenshot is looked up by uuid under the persistent data folder, and publishing
        // waits until that file exists.
        var screenhotPath = Application.persistentDataPath + "/screenshots/" + uuid + ".png";

        if (string.IsNullOrEmpty(_name))
        {
            ModalManager.Instance().NewModal("Level needs a name to be published", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT);
            return;
        }

        if (!System.IO.File.Exists(screenhotPath))
        {
            ModalManager.Instance().NewModal("You need to take a screenshot to publish your level", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT);
            return;
        }

        var modalButtons = new List<ModalButton>();
        modalButtons.Add(new ModalButton("Yes",
            () => {
                // Only the Yes button starts the publish request, and LevelPublished runs as its
                // callback.
                ApiCaller.Instance.StartCoroutine(Api.PublishLevel(_uuid, LevelPublished));
            }, true));
        modalButtons.Add(new ModalButton("No", null, true));
        ModalManager.Instance().NewModal("Published levels, can not be edited anymore.\nContinue ?", modalButtons, Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT);
    }

    public void LevelPublished()
    {
        publishButton.SetActive(false);
        shareButton.SetActive(true);
        // Setting the state and redrawing makes the State line show the new state without
        // reloading the level.
        _levelState = LevelState.PUBLISHED;
        UpdateText();
    }
}
