using UnityEngine;

/// <summary>
/// communauty Ui component
/// </summary>
public class Community : Singleton<Community>
{
	public GameObject content;

	/// <summary>
	/// Show this instance.
	/// </summary>
	public void Show()
	{
		content.SetActive (true);
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Community");
	}

	/// <summary>
	/// Hide this instance.
	/// </summary>
	public void Hide()
	{
		content.SetActive (false);
	}

	public void CreateNewLevel()
	{
		// The state and the cleared level name are set before the editor scene starts loading.
		Globals.gameState = GameState.IN_EDITOR;
		Globals.loadLevel = string.Empty;

		PersistentCanvas.Instance.LoadScene("editor", 0.25f, 0.25f);
	}
}
