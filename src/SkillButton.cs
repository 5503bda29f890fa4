/*
 * Spends one skill point on a bonus tentatively and records it in SkillsShop's pending list, so
 * the shop can save the change or roll it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillButton : MonoBehaviour
{
	public BonusType bonusType;
	public Image gauge;

	public void UpgradeBonus()
	{
		// An upgrade needs an unlocked bonus, a level below the cap of 4 and a free point; level 3
		// goes to 4, which fills the gauge to 1.
		if (Globals.profile.bonuses[bonusType].isUnlocked && 
			Globals.profile.bonuses[bonusType].level < 4 &&
			Globals.profile.SkillPointsAvailable > 0) {

			// One entry is added per point, so the same bonus can appear several times.
			Singleton<SkillsShop>.Instance.awaitingUpgrades.Add(bonusType);
			Globals.profile.bonuses[bonusType].level++;
			Globals.profile.SkillPointsAvailable--;
			Singleton<SkillsShop>.Instance.RefreshDisplay();
		} else {
			Debug.Log("level max reached or out of skill points");
		}
	}
}
