/*
 * Holds the player's progress, currencies, bonus stocks and characters, with server-provided
 * values written into private fields by reflection. SetValue maps a key to the field named by an
 * underscore plus the lowercased key, so the snake_case field names are part of the data format.
 * The increment methods change the profile and also add to the earned totals in Globals, which the
 * profile display later animates and clears. Buying and using a bonus also start server
 * coroutines.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using EvvoNex.Api;

public class Profile 
{
    private int _next_level_xp;
    private int _xp; 
    private int _level;
    private int _skill_points_available;
    private int _coins;
    private int _gems;
    public Dictionary<BonusType, Bonuses> bonuses;
    public Dictionary<CharacterType, Character> characters;
    private bool _is_admin;
    private int _bonus_tutorials_completed;
    private int _onboarding_tutorials_completed;
    private int _referral_tokens_available;
    private string _referrer;
    private string _facebook_id;

    public int NextLevelXp { get { return _next_level_xp; } }
    public int Xp { get { return _xp; } }
    public int Level { get { return _level; } }
    
    public int SkillPointsAvailable
    { 
        get { return _skill_points_available; } 
        set { _skill_points_available = value; }
    }
    
    public int Coins 
    { 
        get { return _coins; } 
    }
    
    public int Gems 
    { 
        get { return _gems; } 
    }

    public bool IsAdmin 
    { 
        get { return _is_admin; } 
    }

    public int BonusTutorialsCompleted 
    { 
        get { return _bonus_tutorials_completed; } 
    }

    public int OnboardingTutorialsCompleted 
    { 
        get { return _onboarding_tutorials_completed; } 
    }

    public int ReferralTokensAvailable 
    { 
        get { return _referral_tokens_available; } 
        set { _referral_tokens_available = value; } 
    }

    public string Referrer 
    { 
        get { return _referrer; } 
        set { _referrer = value; } 
    }

    public string FacebookId 
    { 
        get { return _facebook_id; } 
        set { _facebook_id = value; } 
    }

    public Profile() 
    {
        // A new profile starts at level 1, with one entry for each listed bonus type and for four
        // characters, so lookups by those keys find an entry.
        _level = 1;
        bonuses = new Dictionary<BonusType, Bonuses>() {
            { BonusType.BONUS_CAPE, new Bonuses(BonusType.BONUS_CAPE) },
            { BonusType.BONUS_CHILI, new Bonuses(BonusType.BONUS_CHILI) },
            { BonusType.BONUS_INVINCIBLE, new Bonuses(BonusType.BONUS_INVINCIBLE) },
            { BonusType.BONUS_MAGNET, new Bonuses(BonusType.BONUS_MAGNET) },
            { BonusType.BONUS_NONE, new Bonuses(BonusType.BONUS_NONE) }
        };

        characters = new Dictionary<CharacterType, Character>() {
            { CharacterType.CHARACTER_DODO, new Character(CharacterType.CHARACTER_DODO) },
            { CharacterType.CHARACTER_DUNDY, new Character(CharacterType.CHARACTER_DUNDY) },
            { CharacterType.CHARACTER_JUSTIN, new Character(CharacterType.CHARACTER_JUSTIN) },
            { CharacterType.CHARACTER_MARVIN, new Character(CharacterType.CHARACTER_MARVIN) },
        };

        _referrer = string.Empty;
    }

    public void SetValue(string key, int value) 
    {
        // The key "Next_Level_XP" resolves to _next_level_xp; an int sent for a field of another
        // type makes FieldInfo.SetValue throw an ArgumentException.
        FieldInfo fi = GetType().GetField("_" + key.ToLower(), BindingFlags.NonPublic | BindingFlags.Instance);
        if (fi != null) 
        {
            fi.SetValue(this, value);
        } 
        else 
        {
            Debug.LogError("Property [" + key + "] not supported in profile");
        }
    }

    public void SetValue(string key, bool value)
    {
        // Same lookup as the int overload; only bool fields such as _is_admin accept these values.
        FieldInfo fi = GetType().GetField("_" + key.ToLower(), BindingFlags.NonPublic | BindingFlags.Instance);
        if (fi != null) 
        {
            fi.SetValue(this, value);
        } 
        else 
        {
            Debug.LogError("Property [" + key + "] not supported in profile");
        }
    }

    public void IncrementOnboardingTutorialsCompleted()
    {
        _onboarding_tutorials_completed += 1;
    }
    
    public void IncrementCoins(int number) 
    {
        _coins += number;
        Globals.earnedCoins += number;
    }

    public void IncrementXP(int number) 
    {
        _xp += number;
        // The comparison is strictly greater, so reaching exactly the threshold does not flag a
        // level-up.
        if (_xp > _next_level_xp) 
        {
            Globals.levelUp = true; 
        }

        Globals.earnedXp += number;
    }

    public void IncrementStamina(int number, CharacterType character)
    {
        // The result is clamped to 0..max and only the applied change is recorded: with max 10 and
        // stamina 8, adding 10 stores 10 and adds 2 to earnedStamina. It reads and writes the
        // character in Globals.profile, not in this instance.
        int newStamina = Mathf.Clamp(Globals.profile.characters[character].stamina + number, 0, GameParameters.stamina_max_stock);
        int realEarnedAmount = newStamina - Globals.profile.characters[character].stamina;
        Globals.earnedStamina += realEarnedAmount;
        Globals.profile.characters[character].stamina = newStamina;
    }

    public void GiftReceived(string bonus_name, int coins) 
    {
        _coins += coins;
        // "none" adds coins only; other names are lowercased and must map through BonusesTypes, as
        // a missing key throws KeyNotFoundException.
        if (bonus_name != "none") 
        {
            bonuses[Bonuses.BonusesTypes[bonus_name.ToLower()]].stock += 1;
        }
    }

    public void BuyBonus(BonusType bonus) 
    {
        bonuses[bonus].stock += 1;
        // Coins are deducted locally and in the currency widget immediately, before the server
        // coroutine runs.
        _coins -= GameParameters.bonus_cost;
        Singleton<CurrenciesManager>.Instance.IncrementCurrency(CurrencyType.COIN, -GameParameters.bonus_cost);
        Singleton<ApiCaller>.Instance.StartCoroutine(Api.BuyBonus(bonus));
    }

    public void UseBonus(BonusType bonus) 
    {
        bonuses[bonus].stock -= 1;
        Singleton<ApiCaller>.Instance.StartCoroutine(Api.UseBonus(bonus, Globals.loadLevel));
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Game:UseBonus:" + Bonuses.BonusesNames[bonus] + ":" + Globals.loadLevel);
    }

    public int BonusStock(string bonus_name) 
    {
        // An unknown name throws KeyNotFoundException from the dictionary lookup.
        return bonuses[Bonuses.BonusesTypes[bonus_name.ToLower()]].stock;
    }

    public bool CharacterUnlocked(string character_name) 
    {
        return characters[Character.CharactersTypes[character_name.ToLower()]].isUnlocked;
    }
}
