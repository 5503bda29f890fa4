/*
 * Skill upgrade screen. SkillButton applies upgrades locally and lists them in awaitingUpgrades.
 * SendUpgradeRequests sends that list to the server and keeps the changes, while Close reverts
 * every listed upgrade before hiding. That list is the shared state that decides whether the
 * levels are kept or undone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EvvoNex.Api;

public class SkillsShop : Singleton<SkillsShop>
{
    public List<SkillButton> buttons;
    public TextMeshProUGUI skillPoints;
    public Button saveButton;
    public GameObject content;

    public List<BonusType> awaitingUpgrades = new List<BonusType>();

    public bool isActive {
        get {
            return content.active;
        }
    }

    public void Show()
    {
        Singleton<PersistentCanvas>.Instance.CloseCurrentScreen();
        Singleton<Map>.Instance.CloseLevelModal();
        content.SetActive(true);
        RefreshDisplay();
    }

    public void Close()
    {
        content.SetActive(false);
        // Each entry undoes one point, so a bonus listed twice drops two levels and gets two
        // points back.
        foreach (BonusType bonusType in awaitingUpgrades) {
            Globals.profile.bonuses[bonusType].level --;
            Globals.profile.SkillPointsAvailable ++;
        }
        Singleton<PlayerProfileDisplay>.Instance.RefreshDisplay();
        awaitingUpgrades.Clear();
    }

    public void RefreshDisplay()
    {
        if (awaitingUpgrades.Count > 0) {
            saveButton.gameObject.SetActive(true);
        } else {
            saveButton.gameObject.SetActive(false);
        }

        skillPoints.text = "Points : " + Globals.profile.SkillPointsAvailable.ToString();

        foreach (var button in buttons) {
            if (Globals.profile.bonuses[button.bonusType].isUnlocked) {
                button.GetComponent<Button>().interactable = true;
                // The gauge fills in quarters, so level 2 shows 0.5; locked bonuses are only
                // disabled and their gauge is left as it was.
                button.gauge.fillAmount = Globals.profile.bonuses[button.bonusType].level / 4f;
            } else {
                button.GetComponent<Button>().interactable = false;
            }
        }
    }

    public void SendUpgradeRequests()
    {
        Singleton<ApiCaller>.Instance.StartCoroutine(Api.SpendSkillPoints(awaitingUpgrades, () => {
            RefreshDisplay();
        }));
        RefreshDisplay();
        // The list is cleared before Close, so Close has nothing to revert and the local upgrades
        // stay applied.
        awaitingUpgrades.Clear();
        Close();
    }
}
