/*
 * Forwards a UI event's screen name to the persistent canvas toggle.
 */
using UnityEngine;

public class ToggleMenuScreen : MonoBehaviour
{
    public void Toggle(string screeName)
    {
        PersistentCanvas.Instance.ToggleScreen(screeName);
    }
}
