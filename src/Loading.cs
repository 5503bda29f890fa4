/*
 * Drives the startup scene. Start stops at a forced-update modal if one is set; otherwise it
 * activates Google Play Games, notes a missing connection and starts loading the persistent scene
 * additively. Update calls Load once the scene has loaded and the connection is up. Load logs in
 * with a saved token or through platform authentication, and each login path ends in
 * LoginSuccessful or the server error text. LoginSuccessful asks for the friends list and the
 * level sync, whose callback reveals the play button; Play then opens the home scene or the next
 * tutorial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using EvvoNex.Api;
using GameAnalyticsSDK;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Google.FlatBuffers;
using GhostSchema;

public class Playtest : MonoBehaviour
{
}

public class Loading : MonoBehaviour
{
    public GameObject loadingText;
    public GameObject playButton;
    public GameObject ingameDebugConsole;
	private string referralCode = string.Empty;

    private AsyncOperation _persistentSceneLoading;
    private bool _persistentSceneLoaded;
    private bool _syncDone;
    private bool _noInternet;

    private string replayPublicID;

	/// <summary>
	/// Returns null, so LoginSuccessful takes its branch for starts without a URL.
	/// </summary>
	private static string GetLaunchURL()
	{
		return null;
	}

    private void LevelsSynced()
	{
        Debug.Log("LevelsSynced");
        _syncDone = true;
        DisplayPlayButton();
	}

    /// <summary>
    /// The opponent and level are stored in Globals before the game scene load starts.
    /// </summary>
    private void ScoreFetched(Opponent opponent, string level_uuid)
    {
        Globals.loadLevel = level_uuid;
        Globals.replayOpponent = opponent;
        Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
    }

    private void LevelLoaded()
    {
        Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
    }

    private void DisplayPlayButton()
    {
        // Load calls this right after starting login, before any sync, so the flag keeps the
        // button hidden until LevelsSynced sets it.
        if (_syncDone) {
            loadingText.SetActive(false);
            playButton.SetActive(true);
        }
    }

    private void InitGameAnalytics()
    {
        GameAnalytics.Initialize();
        // The build string is "v" plus the application version, so 1.2.0 becomes v1.2.0.
        GameAnalytics.SetBuildAllPlatforms("v" + Application.version);
    }

    void FriendsLoaded(bool success)
    {
        if (success) {
            // Only the friends' platform ids are collected and sent to the server as one array.
            List<string> friendIds = new List<string>();
            Debug.Log("friends count: " + Social.localUser.friends.Length);
            foreach (IUserProfile profile in Social.localUser.friends) {
                friendIds.Add(profile.id);
            }
            
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.UpdateFriends(friendIds.ToArray()));
        } else {
            Debug.LogError("Getting friends list failed");
        }
    }

    private void LoadFriends(bool loggedIn)
    {
        if (loggedIn) {
            Debug.Log("LoginSuccessful, retrieve friends list");
            Social.localUser.LoadFriends(FriendsLoaded);
        }
    }

    /// <summary>
    /// A start URL skips the level sync unless it is a referral link; a referral code is sent
    /// only if it has at least 5 characters.
    /// </summary>
    private void LoginSuccessful()
    {
        GameAnalytics.SetCustomId(Globals.public_id);
        GameAnalytics.NewDesignEvent("Loading:SyncLevels");

        // Retrieve user Friends after authentication
        if (Social.localUser.authenticated) {
            LoadFriends(true);
        } else {
            // If the platform session is not authenticated yet, authentication is tried again, and
            // friends are loaded only when it succeeds.
            Social.localUser.Authenticate(LoadFriends);
        }

        // Start Game with custom URL
        string startURL = GetLaunchURL();
        if (startURL != null) {
            Debug.Log("LoginSuccessful, Start URL: [" + startURL + "]");
            OpenWithUrl(startURL);
        }
        // referralCode is filled by OpenWithUrl just above, so that call has to come before this
        // check.
        if (startURL == null || referralCode != string.Empty) {
            Debug.Log("LoginSuccessful, sync levels");
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.SyncLevels(this.LevelsSynced));

			if (referralCode.Length >= Constants.REFERRAL_CODE_MIN_LENGTH) {
				SendReferralCode();
			}
        }
    }

    void LoginFailed(ApiErrorCode errorCode)
    {
        Debug.Log("Login failed: " + errorCode);
		GameAnalytics.NewErrorEvent(GAErrorSeverity.Critical, "Login failed");

        // Only invalid credentials lead to a new get-or-create request, which uses the platform id
        // and name when authenticated and empty strings otherwise; any other error goes straight
        // to the server error text.
        if (errorCode == ApiErrorCode.INVALID_CREDENTIALS) {
            if (Social.localUser.authenticated) {
                Singleton<ApiCaller>.Instance.StartCoroutine(Api.GetOrCreateUser(Social.localUser.id, Social.localUser.userName, LoginSuccessful, GetOrCreateUserFailed));
            } else {
                Singleton<ApiCaller>.Instance.StartCoroutine(Api.GetOrCreateUser(string.Empty, string.Empty, LoginSuccessful, GetOrCreateUserFailed));
            }
        } else {
            GetOrCreateUserFailed();
        }
    }

    void GetOrCreateUserFailed()
    {
        loadingText.GetComponent<Text>().text = "An error has occured with our server :(";
        loadingText.GetComponent<Text>().fontSize = 25;
    }

    void ProcessAuthentication(bool success)
    {
        if (success) {
            Debug.Log("Authenticated: " + Social.localUser);
            // Both outcomes reach the server; a failed platform login still calls GetOrCreateUser,
            // with an empty id and name.
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.GetOrCreateUser(Social.localUser.id, Social.localUser.userName, LoginSuccessful, GetOrCreateUserFailed));
        } else {
            Debug.Log("Failed to authenticate to GC");
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.GetOrCreateUser(string.Empty, string.Empty, LoginSuccessful, GetOrCreateUserFailed));
        }
    }

    private void GooglePlayGamesAuthentication()
    {
        // The default configuration has no extra options; Activate makes Play Games the platform
        // behind Social, which the later authentication calls use.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .Build();
        
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
    }

    public void Play()
    {
        GameAnalytics.NewDesignEvent("Loading:Play");
        
        if (Tutorials.areTutorialsDone()) {
            Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
        } else {
            Globals.gameState = GameState.IN_TUTORIAL;
            Tutorials.LoadNextTutorial();
        }
    }

    /// <summary>
    /// Reached from Update once, when the persistent scene has loaded and the connection is there,
    /// whichever comes last.
    /// </summary>
    private void Load()
	{
        InitGameAnalytics();

        // First load
        loadingText.GetComponent<Text>().text = "Loading...";
        loadingText.GetComponent<Text>().fontSize = 60;

        // Auth and launch app
        if (!PlayerPrefs.HasKey(PrefsKey.Token)) {
            Social.localUser.Authenticate(ProcessAuthentication);
        } else {
            Globals.token = PlayerPrefs.GetString(PrefsKey.Token);
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.LaunchApp(LoginSuccessful, LoginFailed));
        }
        DisplayPlayButton();
    }

    void Start()
    {
        Application.targetFrameRate = 60;

        // A forced-update message blocks startup: the modal is shown and Start returns before the
        // scene load, so _persistentSceneLoading stays null and Update never calls Load.
        if (!string.IsNullOrEmpty(Globals.force_download_message))
        {
            loadingText.GetComponent<Text>().text = string.Empty;
            ModalWindow modal = ModalManager.Instance().NewModal(Globals.force_download_message, new List<ModalButton>(), Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, 50.0f, true);
            if (!string.IsNullOrEmpty(Globals.force_download_link))
            {
                // The OK button is added only when a download link is set; without one, the modal
                // has no buttons.
                modal.SetupButtons(new List<ModalButton>() { new ModalButton("OK", () => {
                    Application.OpenURL(Globals.force_download_link);
                } ) });
            }
            modal.window.transform.Translate(0, -140, 0);
            return;
        }

        // The callback only stores the advertising id and tracking flag in Globals; startup does
        // not wait for it.
        Application.RequestAdvertisingIdentifierAsync (
            delegate (string advertisingId, bool trackingEnabled, string error)
            {
                Debug.Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
                Globals.advertisingId = advertisingId;
                Globals.trackingEnabled = trackingEnabled;
            }
        );

        GooglePlayGamesAuthentication();

		// Check internet connectivity
		if (Application.internetReachability == NetworkReachability.NotReachable) {
            GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "No internet connection");
            
            loadingText.GetComponent<Text>().text = "Please check your internet connection.";
			loadingText.GetComponent<Text>().fontSize = 25;

            _noInternet = true;
		}

        _persistentSceneLoading = SceneManager.LoadSceneAsync("persistent", LoadSceneMode.Additive);
    }

    void Update()
    {
        // If the connection returns in the same frame the scene finishes loading, this block
        // clears the flag without calling Load and the block below calls it, so Load still runs
        // once.
        if (_noInternet && Application.internetReachability != NetworkReachability.NotReachable) {
            _noInternet = false;
            if (_persistentSceneLoaded) Load();
        }

        // isDone is polled every frame; _persistentSceneLoaded keeps this block from running more
        // than once.
        if (!_persistentSceneLoaded && _persistentSceneLoading != null && _persistentSceneLoading.isDone) {
            _persistentSceneLoaded = true;
            if (!_noInternet) Load();
        }
    }

    private void OpenWithUrl(string url)
    {
        // Parse url
        string urlParams = url.Replace("evvonex://", string.Empty);

        // Launch game with params
        char[] delimiterChars = { '/' };
        string[] words = urlParams.Split(delimiterChars);

        // Links with fewer than two segments do nothing, and segments after the second are
        // ignored.
        if (words.Length >= 2) {
            // Replay
            if (words[0] == "replay") {
                replayPublicID = words[1];
                Globals.gameState = GameState.IN_REPLAY;
                Singleton<ApiCaller>.Instance.StartCoroutine(Api.GetScore(replayPublicID, ScoreFetched));
            } else if (words[0] == "level") {
                Globals.loadLevel = words[1];
                Globals.gameState = GameState.IN_COMMUNITY;
                // Community levels are synced first and the game scene is loaded in the callback;
                // the likes and dislikes values are not used here.
                Singleton<ApiCaller>.Instance.StartCoroutine(Api.SyncCommunityLevels((likes, dislikes) => {
                    Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
                }));
            } else if (words[0] == "referral") {
                // This only stores the code; LoginSuccessful then starts the level sync and sends it.
                referralCode = words[1];
            }
        }
    }

    public void SendReferralCode()
    {
        // The empty callback ignores the server's result.
        Singleton<ApiCaller>.Instance.StartCoroutine(Api.SetReferralCode(referralCode, (success, referrer) => {
        }));
    }
}
