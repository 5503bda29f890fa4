/*
 * Builds the pre-play dialog for one level and, on Play, charges stamina and hands the level to
 * the game. Init must run first: it stores the level number and uuid that Play reads later. In the
 * campaign, the stamina cost shown on the button and the cost charged depend on whether the level
 * already has stars in LevelsManager. Outside the campaign nothing is charged. Both Play and the
 * out-of-stamina path end by destroying the modal through Close.
 */
using EvvoNex.Game;
using EvvoNex.Utils;
using EvvoNex.Api;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class LevelSelectionModal : Singleton<LevelSelectionModal>
{
	public TextMeshProUGUI levelNumberText;
	public TextMeshProUGUI buttonText;
	public TextMeshProUGUI levelNameText;
	public Image levelScreenshot;
	public Leaderbord leaderboard;
	private int _levelNumber;
	private String _levelUUID;
	/// <summary>
	/// Fills the labels from the level record; if no record exists for uuid, the name label keeps
	/// whatever text it already had.
	/// </summary>
	public void Init(int levelNumber, String uuid)
	{
		_levelNumber = levelNumber;
		_levelUUID = uuid;
		levelNumberText.text = "Level " + levelNumber;
		Level level = LevelsManager.Instance.GetLevel(uuid);
		if (level != null)
		{
		    levelNameText.text = level.name;
	    }

		if(Globals.gameState == GameState.IN_CAMPAIGN)
		{
			int stars = LevelsManager.Instance.GetStarsOnLevel(uuid);
			// Shows the attempt cost for a level that already has stars, else the campaign cost,
			// e.g. stars = 2 shows stamina_attempt_cost.
			buttonText.text = string.Format("Play (<color=#FFC300>-{0}</color><size=+10><sprite name=stamina></size>)", stars > 0 ? GameParameters.stamina_attempt_cost : GameParameters.stamina_campaign_cost);
		} else {
			buttonText.text = "Play";
		}

		leaderboard.Init(uuid);
		// Hosting the coroutine on ApiCaller keeps it running after Close destroys this modal's
		// GameObject.
		ApiCaller.Instance.StartCoroutine(Utils.SetupLevelScreenshot(level, levelScreenshot));
	}

	public void Close()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// Charges stamina locally through IncrementStamina, then starts the level on the server with
	/// the same cost and character.
	/// </summary>
	public void Play()
	{
		if(Globals.gameState == GameState.IN_CAMPAIGN)
		{
			CharacterType CurrentCharacter = (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter);
            // The cheaper attempt cost applies only when the level has stars and the character can
            // afford it; otherwise the campaign cost is checked next.
            if (LevelsManager.Instance.GetStarsOnLevel(_levelUUID) > 0 && Globals.profile.characters[CurrentCharacter].stamina >= GameParameters.stamina_attempt_cost)
            {
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Home:Levels:Play");
                Globals.profile.IncrementStamina(-GameParameters.stamina_attempt_cost, (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter));
                ApiCaller.Instance.StartCoroutine(Api.StartLevel(_levelUUID, GameParameters.stamina_attempt_cost, (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter)));
            }   
            else if(Globals.profile.characters[CurrentCharacter].stamina >= GameParameters.stamina_campaign_cost){
                GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Home:Levels:Play");
                Globals.profile.IncrementStamina(-GameParameters.stamina_campaign_cost, (CharacterType)PlayerPrefs.GetInt(PrefsKey.SelectedCharacter));
                ApiCaller.Instance.StartCoroutine(Api.StartLevel(_levelUUID, GameParameters.stamina_campaign_cost, CurrentCharacter));
            }
            else if (Globals.profile.characters[CurrentCharacter].stamina < GameParameters.stamina_campaign_cost)
            {
				OutOfStamina.Instance.Show();
                Close();
                return ;
            }
		}
		else
		{
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Home:Levels:Play");
		}
		// These globals and the loadGame flag are read during RefreshDisplay to start the chosen
		// level.
		Globals.loadLevel = _levelUUID;
		Globals.LevelNumber = _levelNumber;
		PlayerProfileDisplay.Instance.loadGame = true;
		PlayerProfileDisplay.Instance.RefreshDisplay();
		Close();
	}

}
