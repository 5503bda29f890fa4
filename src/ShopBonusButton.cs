/*
 * One bonus entry in the shop. Buy forwards to BonusShop and then redraws the button; Refresh
 * shows the stock when the bonus is unlocked, or the level that unlocks it when it is not.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ShopBonusButton : MonoBehaviour
{
    public TextMeshProUGUI bonusStock;
	public GameObject lockImage;
	public BonusType bonusType;

    public void Buy()
    {
        Singleton<Shop>.Instance.bonusShop.BuyBonus(bonusType);
        // Refresh runs after BuyBonus, so the stock text reflects the purchase, or stays the same
        // when coins were short.
        Refresh();
    }

	public void Refresh()
	{
		var unlocked = Globals.profile.bonuses[bonusType].isUnlocked;
		GetComponent<Button>().interactable = unlocked;
		lockImage.SetActive(!unlocked);
		bonusStock.gameObject.SetActive(unlocked);

		if (unlocked) {
			// The stock shows as "X3" for three held bonuses.
			bonusStock.text = "X" + Globals.profile.bonuses[bonusType].stock;
            return;
        }

        // Tricks for checking which level number achieves the desired bonus.
        var bonusLockText = lockImage.GetComponentInChildren<TextMeshProUGUI>();

        var tutorialImage = -1;

        // Each bonus type maps to a fixed tutorial image index that LevelsManager turns into a
        // level number; any other type keeps -1 and leaves the lock text unchanged.
        switch (bonusType) {
            case BonusType.BONUS_CHILI:
                tutorialImage = 5;
                break;
            case BonusType.BONUS_MAGNET:
                tutorialImage = 6;
                break;
            case BonusType.BONUS_INVINCIBLE:
                tutorialImage = 7;
                break;
            case BonusType.BONUS_CAPE:
                tutorialImage = 8;
                break;
        }

        if (tutorialImage != -1) {
            bonusLockText.text = "Unlock\nat level " + Singleton<LevelsManager>.Instance.GetLevelNumberForTutorialImage(tutorialImage);
        }
	}
}
