/*
 * Drives the pre-run bonus picker. Each time the object is enabled, it hides the four in-game coin
 * objects and loads the saved choice from PlayerPrefs. It then styles every selector button from
 * the profile's stock and unlock state. When the player taps a button, UpdateSelectedBonus saves
 * the choice, passes it to the in-game bonus button and moves the halo onto the tapped button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BonusSelector : Singleton<BonusSelector> {
    public InGameBonusButton inGameBonusButton;
    public GameObject chiliCoin;
    public GameObject magnetCoin;
    public GameObject capeCoin;
    public GameObject invincibleCoin;
    public Transform halo;
    public List<GameObject> selectorButtons;
    public Color textColor;
    private BonusType _selectedBonus;

    private void OnEnable() {
        var firstButton = selectorButtons[0];
        var text = firstButton.GetComponentInChildren<TextMeshProUGUI>(true);
        // Rebuilds the whole selector on every enable, so changes to stock or unlocks made
        // elsewhere show up when the panel reopens.
        SetupBonusSelector();
    }

    public void SetupBonusSelector() {
        chiliCoin.SetActive(false);
        capeCoin.SetActive(false);
        magnetCoin.SetActive(false);
        invincibleCoin.SetActive(false);

        _selectedBonus = (BonusType)PlayerPrefs.GetInt(PrefsKey.SelectedBonus);
        inGameBonusButton.Show();

        SetupBonusSelectorButtons();
    }

    public void UpdateSelectedBonus(BonusSelectorButton bonusButton) {
        PlayerPrefs.SetInt(PrefsKey.SelectedBonus, (int)bonusButton.bonus);
        // Saving right away keeps the choice if the app exits before PlayerPrefs would otherwise
        // write to disk.
        PlayerPrefs.Save();

        inGameBonusButton.SetupInGameBonusButton(bonusButton.bonus);
        _selectedBonus = bonusButton.bonus;
        positionHalo(bonusButton);
    }

    private void positionHalo(BonusSelectorButton bonusButton) {
        this.halo.position = bonusButton.gameObject.transform.position;
        this.halo.gameObject.SetActive(true);
    }

    private void SetupBonusSelectorButtons() {
        var howManyCharges = 0;
        foreach (var selectorButton in selectorButtons) {
            // The colour and both overlay images are reset at the start of every pass, so a button
            // that was red or locked on an earlier pass starts clean.
            var buttonText = selectorButton.GetComponentInChildren<TextMeshProUGUI>(true);
            buttonText.color = textColor;
            selectorButton.GetComponent<BonusSelectorButton>().coinImage.SetActive(false);
            selectorButton.GetComponent<BonusSelectorButton>().lockImage.SetActive(false);

            // The button's tag is lowercased to find its type, for example "Chili" becomes "chili"
            // and maps to BONUS_CHILI; a tag that is not one of the four keys throws
            // KeyNotFoundException.
            var bonusType = Bonuses.BonusesTypes[selectorButton.tag.ToLower()];

            var stock = Globals.profile.bonuses[bonusType].stock;
            var isUnlocked = Globals.profile.bonuses[bonusType].isUnlocked;
            buttonText.text = "X"+ stock;

            if (isUnlocked) {
                if (stock > 0) {
                    // CompareTag needs an exact match with the display name, such as "Chili", so
                    // tags must keep that capitalisation.
                    if (_selectedBonus != BonusType.BONUS_NONE && selectorButton.CompareTag(Bonuses.BonusesNames[_selectedBonus])) {
                        positionHalo(selectorButton.GetComponent<BonusSelectorButton>());
                        inGameBonusButton.SetupInGameBonusButton(_selectedBonus);
                    }

                    selectorButton.GetComponent<Button>().interactable = true;
                    selectorButton.GetComponent<CanvasGroup>().alpha = 1f;
                } else {
                    buttonText.color = Color.red;
                    selectorButton.GetComponent<Button>().interactable = false;

                    selectorButton.GetComponent<BonusSelectorButton>().coinImage.SetActive(true);
                }
            } else {
                // A locked button hides its count by setting the text alpha to zero, rather than
                // by clearing the text.
                var originalColor = buttonText.color;
                originalColor.a = 0f;
                buttonText.color = originalColor;
                selectorButton.GetComponent<Button>().interactable = false;

                selectorButton.GetComponent<BonusSelectorButton>().lockImage.SetActive(true);
            }

            // In test and community play the count is shown as infinite, but whether the button
            // can be tapped still comes from the real stock.
            if (Globals.gameState == GameState.IN_TEST || Globals.gameState == GameState.IN_COMMUNITY) {
                buttonText.text = "<sprite name=infinite>";
            }

            if (stock > 0 && isUnlocked) howManyCharges += 1;
        }

        // The halo is shown only if at least one bonus is unlocked and in stock, and a bonus is
        // selected. If no button matched the selection, the halo keeps its last position.
        halo.gameObject.SetActive(howManyCharges >= 1 && _selectedBonus != BonusType.BONUS_NONE);
    }
}
