/*
 * Holds the coin, gem and star counters and sends each change to the Currency component that
 * matches the type. Setting an amount writes the label at once. Incrementing hands the animated
 * count-up to the Currency and, when sound is on, plays the coin sound. Update stops that sound
 * once a countdown of CURRENCEY_INCREMENT_TIME runs out.
 */
using UnityEngine;
using TMPro;


public enum CurrencyType
{
    COIN,
    GEM,
    STARS,
}

public class CurrenciesManager : Singleton<CurrenciesManager>
{
    #region Coins
    public Currency coins;
    public Currency gems;
    public Currency stars;
    #endregion

    #region Sounds
    private AudioSource _coinsSound;
    private bool _incrementing = false;
    /// <summary>
    /// Seconds left before the coin sound stops; each increment resets it to the full time rather
    /// than adding to it.
    /// </summary>
    private float _incrementTime = 0;
    #endregion

    public void Awake()
    {
        if(this._coinsSound == null)
        {
            this._coinsSound = GetComponent<AudioSource>();
        }
    }

    private void Update()
    {
        if (_incrementing)
        {
            this._incrementTime -= Time.deltaTime;

            if(this._incrementTime < 0)
            {
                this._incrementTime = 0;
                this._incrementing = false;
                this._coinsSound.Stop();
            }
        }
    }

    private Currency _getCurrency(CurrencyType type)
    {
        switch (type)
        {
            case CurrencyType.COIN:
                return coins;
            case CurrencyType.GEM:
                return gems;
            case CurrencyType.STARS:
                return stars;
        }

        // This is only reached for a value outside the three declared currencies; callers skip the
        // update when null comes back.
        Debug.LogWarning("Currency type [" + type.ToString() + "] not found");
        return null;
    }

    public void SetupCurrency(CurrencyType type, int amount)
    {
        Currency currency = _getCurrency(type);
        if (currency != null)
        {
            currency.SetAmount(amount);
            currency.textNumber.text = amount.ToString();
        }
    }

    public void IncrementCurrency(CurrencyType type, int increment)
    {
        Currency currency = _getCurrency(type);
        if (currency != null)
        {
            currency.Increment(increment);

            if (Globals.soundOn)
            {
                this._incrementTime = Constants.CURRENCEY_INCREMENT_TIME;
                this._incrementing = true;
                this._coinsSound.Play();
            }
        }
    }
}
