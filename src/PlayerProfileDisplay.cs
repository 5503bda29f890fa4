/*
 * Draws the player's level, experience gauge, skill points, avatar and stamina gauge, and turns
 * pending earned amounts in Globals into one-second iTween count-up animations. RefreshDisplay
 * runs on each Api.ProfileUpdated event while the component is enabled, and on direct calls. It
 * forwards earned coins and stars to the currency manager and starts experience or stamina
 * animations unless one is already running. iTween calls UpdateExpDisplay, UpdateStaminaDisplay,
 * XpIncremented and StaminaIncremented by name, so those must keep their names and int parameters.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;
using EvvoNex;
using EvvoNex.Api;

public class PlayerProfileDisplay : Singleton<PlayerProfileDisplay>
{
    public GameObject frame;
    public Image expGauge;
    public Image stamGauge;
    public Image avatar;
    public TextMeshProUGUI level;
    public TextMeshProUGUI skillPointsAvailable;
    public TextMeshProUGUI xp;
    public TextMeshProUGUI staminaText;
    
    private bool _incrementXp;
    private float _incrementXpTime;
    private int _refreshingXp = 0;
    private int _currentXp;
    private int _nextLevelXp;

    private bool _incrementStam;
    private float _incrementStamTime;
    private int _refreshingStam = 0;
    private int _currentStam;

    private bool _xpIncRunning;
    private bool _stamIncRunning;
    public bool loadGame = false;
    
    private void OnEnable()
    {
        Api.ProfileUpdated += RefreshDisplay;
    }

    private void OnDisable()
    {
        Api.ProfileUpdated -= RefreshDisplay;
    }

    private void UpdateLevel()
    {
    }

    public void UpdateAvatar(Sprite newAvatar)
    {
        avatar.sprite = newAvatar;
    }

    public void UpdateFrame(Sprite newFrame)
    {
        frame.GetComponent<Image>().sprite = newFrame;
    }

    public void ShowSkillShop()
    {
        if (SceneManager.GetActiveScene().name == "home") {
            Singleton<SkillsShop>.Instance.Show();
        }
    }

    public void RefreshDisplay()
    {
        avatar.sprite = Globals.profile.characters[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)].characterHead;
        // While a level-up is pending, the old level and threshold stay shown so the animation can
        // first fill the previous bar.
        if (!Globals.levelUp) {
            level.text = Globals.profile.Level.ToString();
            _nextLevelXp = Globals.profile.NextLevelXp;
        }
        GetComponentInChildren<Button>().interactable = SceneManager.GetActiveScene().name == "home";

        // The skill points badge shows only in the home scene and only when points are non-zero;
        // its parent object carries the badge.
        if (Globals.profile.SkillPointsAvailable != 0 && SceneManager.GetActiveScene().name == "home") {
            skillPointsAvailable.transform.parent.gameObject.SetActive(true);
            skillPointsAvailable.text = Globals.profile.SkillPointsAvailable.ToString();
        } else {
            skillPointsAvailable.transform.parent.gameObject.SetActive(false);
        }
        
        if (Globals.earnedXp != 0 && !_xpIncRunning)
        {
            IncrementXp();
        }
        else 
        {
            UpdateExpDisplay(Globals.profile.Xp);
        }

        if (Globals.earnedCoins != 0) 
        {
            Singleton<CurrenciesManager>.Instance.IncrementCurrency(CurrencyType.COIN, Globals.earnedCoins);
            // Cleared after forwarding, so a later refresh does not add the same coins again.
            Globals.earnedCoins = 0;
        }
        if (Globals.earnedStars != 0) 
        {
            Globals.stars += Globals.earnedStars;
            Singleton<CurrenciesManager>.Instance.IncrementCurrency(CurrencyType.STARS, Globals.earnedStars);
            Globals.earnedStars = 0;
        }
        if (Globals.earnedStamina != 0 && !_stamIncRunning)
        {
            IncrementStamina();
        }
        else 
        {
            UpdateStaminaDisplay(Globals.profile.characters[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)].stamina);
        }
    }

    public void IncrementXp()
    {
        var startValue = Globals.profile.Xp - Globals.earnedXp;
        var endValue = Globals.profile.Xp;
        if (Globals.levelUp) {
            // With threshold 100, earned 30 and Xp 10, start is 80 and end is 100, leaving
            // earnedXp at 10; after XpIncremented the second pass animates from 0 to 10.
            startValue = _nextLevelXp - (Globals.earnedXp - Globals.profile.Xp);
            endValue = _nextLevelXp;

            Globals.earnedXp -= endValue - startValue;
        }

        Hashtable ht = new Hashtable();
        ht.Add("name", "increment_xp");
        ht.Add("time", 1);
        ht.Add("from", startValue);
        ht.Add("to", endValue);
        ht.Add("onupdate", "UpdateExpDisplay");
        ht.Add("oncomplete", "XpIncremented");

        iTween.ValueTo(gameObject, ht);
        
        // The flag stops RefreshDisplay from starting a second experience animation until
        // XpIncremented clears it.
        _xpIncRunning = true;
    }

    public void IncrementStamina() 
    {
        var endValue = Globals.profile.characters[(CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)].stamina;
        // Counts up from the stamina before the gain to the current value.
        var startValue = endValue - Globals.earnedStamina;

        Hashtable ht = new Hashtable();
        ht.Add("name", "increment_stamina");
        ht.Add("time", 1);
        ht.Add("from", startValue);
        ht.Add("to", endValue);
        ht.Add("onupdate", "UpdateStaminaDisplay");
        ht.Add("oncomplete", "StaminaIncremented");

        iTween.ValueTo(gameObject, ht);
        
        _stamIncRunning = true;
    }

    public void UpdateExpDisplay(int exp)
    {
        // The gauge fills in proportion to the current threshold, so 50 of 200 fills a quarter.
        expGauge.fillAmount = (float)exp / _nextLevelXp;
        xp.text = exp + " / " + _nextLevelXp;
    }

    public void UpdateStaminaDisplay(int stamina)
    {
        stamGauge.fillAmount = (float)stamina / GameParameters.stamina_max_stock;
        staminaText.text = stamina + " / " + GameParameters.stamina_max_stock;
    }

    public void XpIncremented()
    {
        // After the first pass fills the old bar, the level label and threshold move to the new
        // level and a second pass animates the remainder.
        if (Globals.levelUp) {
            Globals.levelUp = false;
            level.text = Globals.profile.Level.ToString();
            _nextLevelXp = Globals.profile.NextLevelXp;
            IncrementXp();
        } else {
            Globals.earnedXp = 0;
            _xpIncRunning = false;
        }
    }

    public void StaminaIncremented()
    {
        Globals.earnedStamina = 0;
        _stamIncRunning = false;
        // loadGame makes the scene change wait until the stamina count-up has finished.
        if (loadGame) {
            Singleton<PersistentCanvas>.Instance.LoadScene("game", 0.25f, 0.25f);
        }
    }
}
