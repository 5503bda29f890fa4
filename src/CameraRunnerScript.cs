/*
 * Makes the camera follow the runner horizontally at the x offset measured in Awake. Vertically it
 * trails the runner by YOffset but never drops below its starting height. Example: start y 0,
 * runner y 0.5 and YOffset 1 give Max(−0.5, 0) = 0.
 */
using UnityEngine;

public class CameraRunnerScript : MonoBehaviour {
    public Transform runner;
    public float YOffset = 1f;

    private float _XOffset;
    private float _startY;
    private new Camera camera;

    private void Awake() {
        camera = GetComponent<Camera>();
        camera.orthographicSize = 9f;
        _startY = this.transform.position.y;
        _XOffset = this.transform.position.x - this.runner.position.x;
    }

    /// <summary>
    /// Runs in LateUpdate, after the runner has moved this frame, so the camera does not lag a
    /// frame behind.
    /// </summary>
    private void LateUpdate() {
        if (Globals.cameraFollowRunner) {
            this.transform.position = new Vector3(runner.position.x + _XOffset, Mathf.Max(runner.position.y - YOffset, _startY), this.transform.position.z);
        }
    }
}
