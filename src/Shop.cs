/*
 * Shop screen singleton with toggle tabs. Show opens it with the Coins tab hidden, Hide closes it
 * and clears the selected tab, and SelectTab picks a tab while skipping hidden ones.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class Shop : Singleton<Shop>
{
	public List<Toggle> tabs;
	public GameObject content;
    public BonusShop bonusShop;

    public void Show()
    {
        content.SetActive(true);

        foreach(Toggle tab in tabs) {
            if (tab.gameObject.name == "Coins") {
                tab.gameObject.SetActive(false);
            }
        }
    }

    public void Hide()
    {
        // The scene name is checked first, so BonusSelector's Instance, which would create the
        // object if it were missing, is read only in the game scene.
        if (SceneManager.GetActiveScene().name == "game" && Singleton<BonusSelector>.Instance.gameObject.active) {
			Singleton<BonusSelector>.Instance.SetupBonusSelector();
        }
		_hideTabs();
        content.SetActive(false);
    }

	public void SelectTab(int selectedTab)
	{
		_hideTabs();

		if (selectedTab < tabs.Count) {
            if (tabs[selectedTab].gameObject.activeSelf) {
                tabs[selectedTab].isOn = true;
            } else {
                // A hidden tab passes the request to the next index, and past the end it wraps to
                // 0; with three tabs and tab 1 hidden, SelectTab(1) selects tab 2. At least one
                // tab must be active for this to end.
                SelectTab(selectedTab + 1);
            }
		} else {
			SelectTab(0);
		}
	}

	private void _hideTabs() 
	{
		foreach (Toggle t in tabs) {
			t.isOn = false;
		}
	}
}
