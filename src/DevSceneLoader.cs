/*
 * A MonoBehaviour holding three float timers, all starting at zero.
 */
using UnityEngine;

public class DevSceneLoader : MonoBehaviour {
    private float timePressed4touch = 0f, timePressed3touch = 0f, timePressed2touch = 0f;
}
