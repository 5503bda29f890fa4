/*
 * Animator state hooks for showing a screenshot. Entering the state hides the parent object of the
 * screenshot camera; leaving it calls Activate(false) on the EditorScreenshotController on the
 * animator's object.
 */
using UnityEngine;

public class ScreenshotDisplayedTrigger : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<EditorScreenshotController>().screenshotCamera.transform.parent.gameObject.SetActive(false);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponent<EditorScreenshotController>().Activate(false);
    }
}
