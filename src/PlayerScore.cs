/*
 * Fills one leaderboard row from a Score and acts on it. Play fetches the full score and starts a
 * replay, and Share sends a replay link through the native share sheet. Play shows the
 * leaderboard's loading indicator. ScoreFetched sets the replay globals before loading the game
 * scene, so that scene can read them.
 */
using UnityEngine;
using UnityEngine.UI;
using EvvoNex.Api;
using EvvoNex.Utils;
using GameAnalyticsSDK;
using TMPro;

public class PlayerScore : MonoBehaviour
{
  public Image avatarFrame;
  public Image avatarIcon;
  public TextMeshProUGUI time;

  public TextMeshProUGUI playerName;
  public GameObject bonusUsed;
  public GameObject shareButton;
  public Image bonusUsedImage;
  public Sprite chiliSprite;
  public Sprite magnetSprite;
  public Sprite invincibleSprite;
  public Sprite capeSprite;

  private Score _score;
  private Level _level;

  public void Init(Score score, Level level, bool showShare = false)
  {
    _score = score;
    _level = level;

    avatarIcon.sprite = Utils.GetCharacterHead(score.characterUsed);
    // Times are in milliseconds; 65432 becomes 65.432 seconds before formatting.
    time.text = Utils.FormatTime(score.time / 1000.0f, false);
    playerName.text = score.playerName;
    // BONUS_NONE hides the icon, and any unlisted value keeps the prefab's sprite.
    switch (score.bonusUsed)
    {
      case BonusType.BONUS_NONE:
        bonusUsed.active = false;
        break;
      case BonusType.BONUS_INVINCIBLE:
        bonusUsedImage.sprite = invincibleSprite;
        break;
      case BonusType.BONUS_MAGNET:
        bonusUsedImage.sprite = magnetSprite;
        break;
      case BonusType.BONUS_CHILI:
        bonusUsedImage.sprite = chiliSprite;
        break;
      case BonusType.BONUS_CAPE:
        bonusUsedImage.sprite = capeSprite;
        break;
    }

    // Leaderbord passes true only for the player's own rows.
    shareButton.SetActive(showShare);
  }

  private void ScoreFetched(Opponent opponent, string level_uuid)
  {
    Globals.gameState = GameState.IN_REPLAY;
    Globals.loadLevel = level_uuid;
    Globals.replayOpponent = opponent;

    PersistentCanvas.Instance.LoadScene("game", 0.25f, 0.25f);
    LevelSelectionModal.Instance.Close();
  }

  public void Play()
  {
    GameAnalytics.NewDesignEvent("Home:LeaderboardReplay");
    LevelSelectionModal.Instance.leaderboard.LoadingDundy(true);
    Singleton<ApiCaller>.Instance.StartCoroutine(
      Api.GetScore(
        _score.scoreId,
        ScoreFetched
      )
    );
  }

  public void Share()
  {
    GameAnalytics.NewDesignEvent("Home:LeaderboardShare");
    // The message carries the level name and formatted time, and the link is the API base plus
    // /r/replay/ and the score id.
    NativeShare.Share(
      $@"I ran ""{_level.name}"" in {Utils.FormatTime(_score.time / 1000.0f, false)} seconds in Dino Rush Race. Watch my replay!",
      null,
      Api.Url() + "/r/replay/" + _score.scoreId,
      string.Empty,
      "text/html",
      false,
      "Select sharing app"
    );
  }
}
