/*
 * Keeps one canvas alive across scenes to run faded scene transitions, background music, the
 * header menu and currency panels, and the shop and community screens. LoadScene fades a
 * full-screen panel in through iTween and loads the scene in the completion callback. The
 * sceneLoaded handler then fades the panel out and hides it. iTween reaches UpdateAlpha, FadedIn
 * and FadedOut by their string names, so those methods must keep their names and signatures.
 * ToggleScreen tracks at most one open screen in loadedScreenName, which CloseCurrentScreen,
 * ShowShop and ShowContent also read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PersistentCanvas : Singleton<PersistentCanvas>
{
    public CurrenciesManager currenciesManager;

    public Image sceneTransitionPanel;
    public HorizontalLayoutGroup headerPanel;

    public GameObject menuPanel;
    public GameObject currenciesPanel;
    public GameObject overlay;
    public GameObject content;

    private string loadedScreenName;
    private bool currenciesSetup;
    private AudioSource _music;

    private float fadeInDuration = 0.25f;
    private float fadeOutDuration = 0.25f;

    private void OnEnable()
    {
        if (menuPanel) {
            menuPanel.SetActive(false);
        }
        if (currenciesPanel) {
            currenciesPanel.SetActive(false);
        }
    }

	private void Start()
	{
        // Keeps this object, its music source and the scene event subscriptions when scenes
        // change; without it the fade-out after a load would have no handler.
        DontDestroyOnLoad(this);
        // A stored 1 means disabled; any other value, including a missing key read as 0, leaves
        // sound and music on.
        Globals.soundOn = PlayerPrefs.GetInt(PrefsKey.SoundDisabled) == 1 ? false : true;
        Globals.musicOn = PlayerPrefs.GetInt(PrefsKey.MusicDisabled) == 1 ? false : true;

        _music = GetComponent<AudioSource>();
        if (!Globals.musicOn)
        {
            _music.Stop();
        }

        SceneManager.activeSceneChanged += ChangeActiveScene;
        SceneManager.sceneLoaded += FadeOut;
	}

    public void ChangeActiveScene(Scene prevScene, Scene nextScene)
    {
        // Every scene switch starts with the menu, currencies, content and overlay hidden, and a
        // scene that wants them must turn them back on.
        menuPanel.SetActive(false);
        currenciesPanel.SetActive(false);
        content.SetActive(false);
        overlay.SetActive(false);
    }
	
    public void LoadScene(string scene, float fadeInDuration = 0.25f, float fadeOutDuration = 0.25f)
    {
        this.fadeInDuration = fadeInDuration;
        this.fadeOutDuration = fadeOutDuration;

        // A zero or negative fade-in skips both the music fade and the panel fade and loads the
        // scene at once.
        if (fadeInDuration > 0)
        {
            if (Globals.musicOn) 
            {
                // Music fades out over two seconds when entering the game scene, and fades back in
                // when returning home if it had stopped.
                if (scene == "game")
                {
                    StartCoroutine(AudioFade.FadeOut(_music, 2.0f));
                } 
                else if (scene == "home" && !_music.isPlaying) 
                {
                    StartCoroutine(AudioFade.FadeIn(_music, 2.0f));
                }
            }

            FadeIn(() => SceneManager.LoadScene(scene));
        }
        else
        {
            SceneManager.LoadScene(scene);
        }
    }

    public void PlayMusic()
    {
        StartCoroutine(AudioFade.FadeIn(_music, 0.5f));
    }

    public void StopMusic()
    {
        _music.Stop();
    }

    public void FadeOut(Scene scene, LoadSceneMode mode)
    {
        // Runs after every scene load; a zero duration still starts the tween, which ends by
        // hiding the panel through FadedOut.
        if (fadeOutDuration >= 0)
        {
            Hashtable ht = new Hashtable();
            ht.Add("name", "fade_out");
            ht.Add("time", fadeOutDuration);
            ht.Add("from", 1.0f);
            ht.Add("to", 0f);
            ht.Add("onupdate", "UpdateAlpha");
            ht.Add("oncomplete", "FadedOut");
    
            iTween.ValueTo(gameObject, ht);
        }
    }

    public void FadeIn(Action callback)
    {
        Hashtable ht = new Hashtable();
        ht.Add("name", "fade_in");
        ht.Add("time", fadeInDuration);
        ht.Add("from", 0f);
        ht.Add("to", 1.0f);
        ht.Add("onupdate", "UpdateAlpha");
        ht.Add("oncomplete", "FadedIn");
        // The scene-loading action is passed as the completion parameter, so the load happens only
        // once the panel is fully opaque.
        ht.Add("oncompleteparams", callback);

        iTween.ValueTo(gameObject, ht);
        // Activated so the tween's alpha changes are visible; FadedOut deactivates it again.
        sceneTransitionPanel.gameObject.SetActive(true);
    }

    public void UpdateAlpha(float alpha)
    {
        var color = sceneTransitionPanel.color;
        color.a = alpha;
        if (sceneTransitionPanel != null)
        {
            sceneTransitionPanel.color = color;
        }
    }

    public void FadedOut()
    {
        if (sceneTransitionPanel != null)
        {
            sceneTransitionPanel.gameObject.SetActive(false);
        }
        UpdateAlpha(0f);
    }

    public void FadedIn(Action switchScene)
    {
        switchScene();
    }

    public void CloseCurrentScreen()
    {
        switch (loadedScreenName)
        {
            case "shop":
                Singleton<Shop>.Instance.Hide();
                break;
            case "community":
                Singleton<Community>.Instance.Hide();
                break;
        }

        overlay.SetActive(false);
        loadedScreenName = null;
    }

    public void ToggleScreen(string screenName) 
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Home:" + screenName);
        // The name that was open before closing decides the toggle. Requesting the open screen
        // closes it, another known name swaps to that screen, and an unknown name just closes.
        var open = loadedScreenName;

        if (Singleton<SkillsShop>.isLoaded && Singleton<SkillsShop>.Instance.isActive) {
            Singleton<SkillsShop>.Instance.Close();
        }

        if (loadedScreenName != null)
        {
            CloseCurrentScreen();
        }

        if (open != screenName)
        {
            switch (screenName)
            {
                case "shop":
                    Singleton<Shop>.Instance.Show();
                    Singleton<Shop>.Instance.SelectTab(0);
                    loadedScreenName = screenName;
                    break;
                case "community":
                    Singleton<Community>.Instance.Show();
                    loadedScreenName = screenName;
                    break;
                default:
                    loadedScreenName = null;
                    break;
            }
        }

        // Overlay and content follow whether a screen is still open after the toggle.
        overlay.SetActive(loadedScreenName != null);
        content.SetActive(loadedScreenName != null);
    }
    
    public void ShowMenu(bool show)
    {
        menuPanel.SetActive(show);
    }

    public void ShowShop(int tab)
    {
        // Toggling only when the shop is not already open avoids closing it; the toggle opens the
        // shop on tab 0, and the requested tab is selected afterwards.
        if (loadedScreenName != "shop")
        {
            ToggleScreen("shop");
        }
        Singleton<Shop>.Instance.SelectTab(tab);
    }

    public void ShowContent(bool show)
    {
        content.SetActive(show);
        overlay.SetActive(show && loadedScreenName != null);
    }

    public void SetupCurrencies()
    {
        // Runs only once per canvas lifetime, seeding the currency widgets from the profile and
        // the star count.
        if (!currenciesSetup)
        {
            currenciesManager.SetupCurrency(CurrencyType.COIN, Globals.profile.Coins);
            currenciesManager.SetupCurrency(CurrencyType.GEM, Globals.profile.Gems);
            currenciesManager.SetupCurrency(CurrencyType.STARS, Globals.stars);
            currenciesSetup = true;
        }
    }
    
    public void ShowCurrencies(bool show)
    {
        currenciesPanel.SetActive(show);
    }

    public void SetupMenu(List<GameObject> menuButtons)
    {
        // Existing children are destroyed before the new buttons are reparented; Destroy takes
        // effect at frame end, so the old objects are still children during this call.
        foreach (Transform child in menuPanel.transform)
        {
            Destroy(child.gameObject);
        }
        
        foreach (var button in menuButtons)
        {
            button.transform.SetParent(menuPanel.transform);
        }
    }
}
