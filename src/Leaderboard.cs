/*
 * Fetches a level's leaderboard through the API caller singleton and fills the content object with
 * one PlayerScore row per entry. The player's own scores come first, with share buttons, followed
 * by the top list. Rows are tracked so ReloadLeaderboard can destroy them and fetch again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using EvvoNex.Api;
using EvvoNex.Utils;
using TMPro;
using GameAnalyticsSDK;

public class Score {

  public string scoreId;
  public string playerName;
  public int time;
  public BonusType bonusUsed;
  public CharacterType characterUsed;
}

public class Leaderbord : MonoBehaviour {

  public GameObject content;
  public GameObject loadingDundy;
  public GameObject worldRecords;
  public GameObject yourBest;
  public GameObject yourFriends;
  public GameObject scorePrefab;
  public GameObject fbLoginPrefab;

  private string _level_uuid;
  private Level _level;

  private List<GameObject> _scores = new List<GameObject>();

  private int AddList(List<Score> scoresList, int siblingIndex, bool showShare = false)
  {
    // Sorts the caller's list in place, largest time first. Because each row is inserted at the
    // same sibling index, earlier rows are pushed down, so rows display smallest first. Example:
    // times 30, 20, 10 end up ordered 10, 20, 30.
    scoresList.Sort((Score x, Score y) => y.time.CompareTo(x.time));
    foreach(Score score in scoresList)
    {
      GameObject playerScore = Instantiate(scorePrefab);
      playerScore
        .GetComponent<PlayerScore>()
        .Init(
          score,
          _level,
          showShare
        );
      playerScore.transform.SetParent(content.transform, false);
      playerScore.transform.SetSiblingIndex(siblingIndex);
      _scores.Add(playerScore);
    }
    return scoresList.Count;
  }

  private void LeaderboardReceived(Dictionary<string, List<Score>> leaderboard)
  {
    this.LoadingDundy(false);
    int siblingIndex = 1;

    // Add Player Scores
    int scoreCount = AddList(leaderboard["player"], siblingIndex, true);
    if (scoreCount == 0)
    {
      // Hides the personal section when the player has no score here, and shows it otherwise.
      yourBest.active = false;
    }
    else
    {
      yourBest.active = true;
    }
    // Top rows start one position past the player rows. For example, 3 player rows fill 1 to 3,
    // and the top rows start at 5.
    siblingIndex = scoreCount + 2;

    // Add Top 10 Scores
    scoreCount = AddList(leaderboard["top"], siblingIndex, false);
    siblingIndex += (scoreCount + 1);
  }

  public void Init(string level_uuid)
  {
    _level_uuid = level_uuid;
    _level = Singleton<LevelsManager>.Instance.GetLevel(level_uuid);
    Singleton<ApiCaller>.Instance.StartCoroutine(
      Api.GetLeaderboard(
        level_uuid,
        LeaderboardReceived
      )
    );
  }

  public void ReloadLeaderboard()
  {
    LoadingDundy(true);
    foreach (var score in _scores)
    {
      Destroy(score);
    }
    _scores.Clear();
    Init(_level_uuid);
  }

  public void LoadingDundy(bool load)
  {
    loadingDundy.active = load;
  }
}
