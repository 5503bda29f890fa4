/*
 * Runs the in-game button for the one bonus chosen before a run. SetupInGameBonusButton sets the
 * sprite and calls Reset, which gives as many charges as the profile's level for that bonus. Each
 * press starts the bonus on the Runner and uses up one charge. It then tweens the charge gauge
 * between entries of Bonuses.CHARGES_FILL_VALUES, and iTween calls UpdateGaugeFill by name on
 * every step. The game and profile record only the first press after a Reset.
 */
using System.Collections;
using EvvoNex.Game;
using UnityEngine;
using UnityEngine.UI;

public class InGameBonusButton : MonoBehaviour
{
    [HideInInspector] public Image bonusChargesJauge;
    public Image bonusSprite;
    public Sprite chiliSprite;
    public Sprite magnetSprite;
    public Sprite invincibleSprite;
    public Sprite capeSprite;
    public Button useBonusButton;

    private int _bonusCharges;
    private bool _bonusUsed;
    private BonusType _selectedBonus;

    public void UseBonusButton()
    {
        if (_bonusCharges <= 0 || _selectedBonus == BonusType.BONUS_NONE) return;
        // Test runs still start the bonus below but are never recorded on the Game or charged to
        // the profile.
        if (!_bonusUsed && Globals.gameState != GameState.IN_TEST)
        {
            Singleton<global::EvvoNex.Game.Game>.Instance.bonusUsed = _selectedBonus;
            Globals.profile.UseBonus(_selectedBonus);
            _bonusUsed = true;
        }

        Singleton<Runner>.Instance.StartBonus(_selectedBonus, null);
        _bonusCharges--;

        // Stops a gauge tween that is still running so two tweens do not write the fill at the
        // same time.
        iTween.StopByName("update_gauge_filling");
        var fillGaugeHash = new Hashtable();
        fillGaugeHash.Add("name", "update_gauge_filling");
        fillGaugeHash.Add("time", 0.25f);
        // After the decrement, _bonusCharges + 1 is the count before the press. For example, 3
        // charges become 2, and the gauge animates from entry 3 to entry 2.
        fillGaugeHash.Add("from", Bonuses.CHARGES_FILL_VALUES[_bonusCharges + 1]);
        fillGaugeHash.Add("to", Bonuses.CHARGES_FILL_VALUES[_bonusCharges]);
        // iTween calls this method by its string name on this GameObject, so renaming
        // UpdateGaugeFill stops the gauge from moving.
        fillGaugeHash.Add("onupdate", "UpdateGaugeFill");
        iTween.ValueTo(gameObject, fillGaugeHash);

        if (_bonusCharges == 0) useBonusButton.gameObject.SetActive(false);
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void SetupInGameBonusButton(BonusType bonus)
    {
        _selectedBonus = bonus;

        switch (bonus)
        {
            case BonusType.BONUS_NONE:
                useBonusButton.gameObject.SetActive(false);
                break;

            case BonusType.BONUS_INVINCIBLE:
                bonusSprite.sprite = invincibleSprite;
                useBonusButton.gameObject.SetActive(true);
                break;

            case BonusType.BONUS_MAGNET:
                bonusSprite.sprite = magnetSprite;
                useBonusButton.gameObject.SetActive(true);
                break;

            case BonusType.BONUS_CHILI:
                bonusSprite.sprite = chiliSprite;
                useBonusButton.gameObject.SetActive(true);
                break;

            case BonusType.BONUS_CAPE:
                bonusSprite.sprite = capeSprite;
                useBonusButton.gameObject.SetActive(true);
                break;
        }

        // Must run after _selectedBonus is assigned, because Reset reads it to work out the
        // charges.
        Reset();
    }

    public void Reset()
    {
        _bonusUsed = false;
        // BONUS_NONE gets zero charges without a profile lookup. Any other bonus gets its profile
        // level as charges, so CHARGES_FILL_VALUES needs an entry for each possible level.
        _bonusCharges = _selectedBonus == BonusType.BONUS_NONE ? 0 : Globals.profile.bonuses[_selectedBonus].level;
        bonusChargesJauge.fillAmount = Bonuses.CHARGES_FILL_VALUES[_bonusCharges];
    }

    public void UpdateGaugeFill(float gaugeValue)
    {
        bonusChargesJauge.fillAmount = gaugeValue;
    }
}
