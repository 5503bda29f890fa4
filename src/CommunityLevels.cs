/*
 * The community level browser. Each time it is enabled, it shows a loading animation and syncs
 * levels through a coroutine run on ApiCaller. The callback LoadLevelsList rebuilds one panel per
 * level from LevelsManager, adds like and dislike counts and screenshots, and re-applies the last
 * filter. SortLevelList and FilterLevelList then reorder panels and toggle which ones are visible.
 */
using System;
using System.Collections.Generic;
using EvvoNex.Api;
using EvvoNex.Utils;
using UnityEngine;
using UnityEngine.UI;
using EvvoNex.Game;

public class CommunityLevels : MonoBehaviour {
    public Transform contentPanel;
    public GameObject levelPanel;

    public Animator loadingDundy;

    void LoadLevelsList(Dictionary<string, int> likes, Dictionary<string, int> dislikes) {
        // Clears the panels from any earlier load before adding new ones.
        foreach (Transform child in contentPanel.transform) {
            Destroy(child.gameObject);
        }

        var communityLevels = LevelsManager.Instance.GetCommunityLevels();

        foreach (var level in communityLevels) {
            GameObject newLevel = Instantiate(levelPanel);
            newLevel.transform.SetParent(contentPanel, false);
            // A level with no entry in likes or dislikes keeps the panel's default counts.
            if (likes.ContainsKey(level.uuid)) {
                newLevel.GetComponent<LevelPanel>().likes = likes[level.uuid];
            }
            if (dislikes.ContainsKey(level.uuid)) {
                newLevel.GetComponent<LevelPanel>().dislikes = dislikes[level.uuid];
            }

            newLevel.GetComponent<LevelPanel>().Setup(level);
            // Screenshot loading runs on ApiCaller, so those coroutines keep running even if this
            // object is disabled.
            ApiCaller.Instance.StartCoroutine(Utils.SetupLevelScreenshot(level, newLevel.GetComponent<LevelPanel>().image));
            newLevel.name = newLevel.GetComponent<LevelPanel>().name;
        }
        FilterLevelList(currentFilter);
        loadingDundy.transform.parent.gameObject.SetActive(false);
        loadingDundy.enabled = false;
    }


    private void OnEnable() {
        loadingDundy.transform.parent.gameObject.SetActive(true);
        loadingDundy.enabled = true;
        // Running on ApiCaller means the sync and its callback can finish after this panel has
        // been disabled.
        ApiCaller.Instance.StartCoroutine(Api.SyncCommunityLevels(LoadLevelsList));
    }

    public void SortLevelList(string order) {
        var levelPanels = new List<LevelPanel>();
        foreach (Transform child in contentPanel) {
            levelPanels.Add(child.gameObject.GetComponent<LevelPanel>());
            var panel = child.gameObject.GetComponent<LevelPanel>();
            Debug.Log(panel.likes);
        }

        switch (order) {
            case "creation":
                // Both sorts put the largest first: newest creation date, or most likes. An
                // unknown order string leaves the list in its current order.
                levelPanels.Sort((x, y) => y.createdDate.CompareTo(x.createdDate));
                break;
            case "rating":
                levelPanels.Sort((x, y) => y.likes.CompareTo(x.likes));
                break;
        }

        // Detaching every panel and then re-attaching them in sorted order adds each one as the
        // last child, so the children end up in sorted order.
        foreach (var levelPanel in levelPanels) {
            levelPanel.transform.SetParent(null);
        }

        foreach (var levelPanel in levelPanels) {
            levelPanel.transform.SetParent(contentPanel);
        }
    }

    /// <summary>
    /// Static, so the chosen filter carries over to later loads and to other instances.
    /// </summary>
    private static string currentFilter = "community";
    /// <summary>
    /// Hides every panel, then shows only the matches. "my_levels" keeps panels whose creator is
    /// the current player, and "community" keeps published levels. Any other filter leaves all
    /// panels hidden.
    /// </summary>
    public void FilterLevelList(string filter) {
        currentFilter = filter;
        var levelPanels = new List<LevelPanel>();
        foreach (Transform child in contentPanel) {
            var levelPanel = child.GetComponent<LevelPanel>();
            levelPanel.gameObject.SetActive(false);
            if (filter == "my_levels" && levelPanel.CreatedById == Globals.public_id) {
                levelPanels.Add(levelPanel);
            } else if (filter == "community" && levelPanel.GetLevelState() == LevelState.PUBLISHED) {
                levelPanels.Add(levelPanel);
            }
        }

        foreach (var levelPanel in levelPanels) {
            levelPanel.gameObject.SetActive(true);
        }
    }

    public void Toggled(bool enabled, string filter) {
        
    }
}
