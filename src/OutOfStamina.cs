/*
 * Shows a modal when the selected character lacks stamina, offering to go home, watch a rewarded
 * video, or open the character selector. Show puts the character's name into the message, resets a
 * timer and computes how many seconds remain until stamina reaches the campaign cost and the
 * maximum. While the modal is active, Update counts those times down and rewrites both refill
 * labels every frame. The video path grants stamina through the profile, starts the server
 * coroutine and refreshes the profile display. It does so from the ad result callback, or straight
 * away when no video is ready.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using EvvoNex;
using EvvoNex.Api;
using EvvoNex.Utils;

public class OutOfStamina : Singleton<OutOfStamina>
{
    public Button home;
    public Button ad;
    public Button shop;
    public Button characterSelector;
    public TextMeshProUGUI message;
    public TextMeshProUGUI refillCampaignCost;
    public TextMeshProUGUI refillFull;

    public GameObject modal;

    private string messageTemplate;
    /// <summary>
    /// {0} receives a stamina amount and {1} a formatted remaining time; the sprite tag draws the
    /// stamina icon inline in the TextMeshPro text.
    /// </summary>
    private string refillTemplate = "{0}<size=+5><sprite name=stamina></size> in {1}";
    private float refillCampaignTime;
    private float refillFullTime;
    private float timeElapsed = 0f;
    
    private void Start()
    {
        home.onClick.AddListener(() => {
            if (SceneManager.GetActiveScene().name != "home") {
                Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
            }
            modal.SetActive(false);
        });
        ad.onClick.AddListener(() => {
            ShowVideoAd();
            modal.SetActive(false);
        });
        characterSelector.onClick.AddListener(() => {
            GoToCharacterSelector();
            modal.SetActive(false);
        });

        // The label's authored text is kept as the template, so each Show substitutes a fresh name
        // instead of editing a string that was already replaced.
        messageTemplate = message.text;
    }

    private void Update()
    {
        if (modal.activeSelf) {
            timeElapsed += Time.deltaTime;
            
            // Clamped at zero, so a countdown that has run out, or a target the stamina already
            // meets, shows zero instead of a negative time.
            float rc = Mathf.Max(0, refillCampaignTime - timeElapsed);
            refillCampaignCost.text = string.Format(refillTemplate, GameParameters.stamina_campaign_cost, Utils.FormatLongTime(rc));

            float rf = Mathf.Max(0, refillFullTime - timeElapsed);
            refillFull.text = string.Format(refillTemplate, GameParameters.stamina_max_stock, Utils.FormatLongTime(rf));
        }
    }

    public void Show()
    {
        CharacterType ct = (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter);
        string characterName = Character.CharactersNames[ct];
        // Replaces the character name written into the authored text with the name of the selected
        // character.
        message.text = messageTemplate.Replace("Dundy", characterName);
        timeElapsed = 0;

        int stamina = Globals.profile.characters[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)].stamina;
        // Seconds per stamina point: a recover time of 300 with an amount of 1 gives 300, so
        // stamina 2 against a campaign cost of 5 yields 900 seconds.
        float speed = GameParameters.stamina_recover_time / GameParameters.stamina_recover_amount;
        refillCampaignTime = (GameParameters.stamina_campaign_cost - stamina) * speed;
        refillFullTime = (GameParameters.stamina_max_stock - stamina) * speed;

        modal.SetActive(true);
    }

    public void GoToCharacterSelector()
    {
        if (SceneManager.GetActiveScene().name != "home") {
            Globals.openCharacterSelector = true;
            Singleton<PersistentCanvas>.Instance.LoadScene("home", 0.25f, 0.25f);
        } else {
            Singleton<CharacterSelector>.Instance.Show();
        }
    }

    public void ShowVideoAd()
    {
        var options = new UnityEngine.Advertisements.ShowOptions { resultCallback = HandleShowResult };

        // When no rewarded video is ready, the player still gets full stamina and the server is
        // told an ad was viewed, followed by an explanatory modal.
        if (UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo")) {
            UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", options);
        } else {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("NoVideoAvailable");
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.AdViewed(
                (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)
            ));
            Globals.profile.IncrementStamina(
                GameParameters.stamina_max_stock, 
                (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)
            );
            Singleton<PlayerProfileDisplay>.Instance.RefreshDisplay();
            ModalManager.Instance().NewModal("No video available\nPlease try again later", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
        }
    }

    /// <summary>
    /// Only a finished video grants stamina; skipped and failed results just show a message, and
    /// the button handler has already hidden the modal.
    /// </summary>
    private void HandleShowResult(UnityEngine.Advertisements.ShowResult result)
    {
        if (result == UnityEngine.Advertisements.ShowResult.Finished) 
        {
            Singleton<ApiCaller>.Instance.StartCoroutine(Api.AdViewed(
                (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)
            ));
            modal.SetActive(false);
            ModalManager.Instance().NewModal("Stamina restored", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
            Globals.profile.IncrementStamina(
                GameParameters.stamina_max_stock, 
                (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)
            );
            Singleton<PlayerProfileDisplay>.Instance.RefreshDisplay();
        } 
        else if (result == UnityEngine.Advertisements.ShowResult.Skipped) 
        {
            ModalManager.Instance().NewModal("Video was skipped\nPlease try again later", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
        } 
        else if (result == UnityEngine.Advertisements.ShowResult.Failed) 
        {
            ModalManager.Instance().NewModal("Video failed to play\nPlease try again later", Constants.MODAL_DEFAULT_WIDTH, Constants.MODAL_DEFAULT_HEIGHT, false);
        }
    }
}
