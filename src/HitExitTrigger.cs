/*
 * Clears Globals.runnerHitState whenever the animator leaves the state this behaviour is attached
 * to.
 */
using UnityEngine;

public class HitExitTrigger : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(Globals.runnerHitState)
        {
            Globals.runnerHitState = false;
        }
    }
}
