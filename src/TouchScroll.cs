/*
 * Scrolls the camera vertically while a press is held, as long as the press began off UI. Each
 * frame it moves the camera by the world-space height the pointer moved, in the opposite
 * direction, and clamps the result to minY..maxY. Releasing the press or calling Disable ends the
 * drag. Start must run before Update, since Update uses the camera that Start fetches.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// On the map's camera: dragging the screen scrolls the camera up and down the map, within its bounds.
/// </summary>
public class TouchScroll : MonoBehaviour {
    public float minY = 0f;
    public float maxY = 100f;

    private bool _enabled = true;
    private bool _dragging = false;
    private Vector3 _lastPosition;
    private Camera _camera;

    void Start() {
        _camera = GetComponent<Camera>();
    }

    public void Enable() {
        _enabled = true;
    }

    public void Disable() {
        _enabled = false;
        _dragging = false;
    }

    void Update() {
        if (!_enabled) {
            return;
        }
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject()) {
            _dragging = true;
            _lastPosition = _camera.ScreenToWorldPoint(Input.mousePosition);
        } else if (_dragging && Input.GetMouseButton(0)) {
            Vector3 position = _camera.ScreenToWorldPoint(Input.mousePosition);
            float y = Mathf.Clamp(transform.position.y + _lastPosition.y - position.y, minY, maxY);
            transform.position = new Vector3(transform.position.x, y, transform.position.z);
            // This is re-read after the move because the camera has shifted. Example: last.y 5,
            // position.y 6 moves the camera down 1, and the same screen point now maps back to 5.
            // Reusing position would count that shift again on the next frame.
            _lastPosition = _camera.ScreenToWorldPoint(Input.mousePosition);
        } else {
            _dragging = false;
        }
    }
}
