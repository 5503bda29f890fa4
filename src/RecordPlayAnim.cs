using UnityEngine;

// Play animation state hash in recorder to be replayed in replay mode
public class RecordPlayAnim : StateMachineBehaviour {

    /// <summary>
    /// Records the entered state hash with the game time so ghost replays can play the same
    /// animation at the same moment; replay and other states record nothing.
    /// </summary>
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        if (Globals.gameState == GameState.IN_CAMPAIGN ||
            Globals.gameState == GameState.IN_TEST ||
            Globals.gameState == GameState.IN_TUTORIAL ||
            Globals.gameState == GameState.IN_COMMUNITY)
            Globals.game.ghostRecorder.RecordAnimation(Globals.game.GetTime(), stateInfo.shortNameHash);
    }
}
