/*
 * Persists across scene loads and starts replays. LoadReplay sets the replay game state and
 * fetches the score by its public id. ScoreFetched then stores the level id and the opponent in
 * Globals and loads the game scene.
 */
using UnityEngine.SceneManagement;
using EvvoNex.Api;

public class ReplayLoader : Singleton<ReplayLoader>
{
    public string publicId;

    public bool onEditorReplay;

    private void Start()
    {
        DontDestroyOnLoad(this);
    }

    public void LoadReplay(string scorePublicId)
    {
        Globals.gameState = GameState.IN_REPLAY;
        Singleton<ApiCaller>.Instance.StartCoroutine(Api.GetScore(scorePublicId, ScoreFetched));
    }

    private void ScoreFetched(Opponent opponent, string level_uuid)
    {
        Globals.loadLevel = level_uuid;
        Globals.replayOpponent = opponent;
        SceneManager.LoadScene("game");
    }
}
