/*
 * A bumper that can be aimed in the level editor. In editor mode it shows a handle, an editor
 * collider and a line from the bumper to the handle. Dragging the handle turns the bumper so its
 * local up axis points at the handle. The handle is then snapped back to a fixed distance, and the
 * angle is reported to the editor GUI. In play, Bump swaps in a triggered sprite, and Reset
 * restores the sprite that was cached in Awake.
 */
using System;
using EvvoNex.Api;
using EvvoNex.Editor;
using TMPro;
using UnityEngine;

public class Bumper : MonoBehaviour {
    public Texture2D bumper_triggered;

    private SpriteRenderer _renderer;
    private Sprite _sprite;
    public GameObject handle;
    public Collider2D editorCollider;
    public Collider2D normalCollider;

    public TextMeshPro editorRotationText;
    private LineRenderer _lineRenderer;
    
    /// <summary>
    /// Awake runs before Start, so the renderer and original sprite are already cached here.
    /// </summary>
    private void Start() {
        this._lineRenderer = GetComponent<LineRenderer>();
        if (Globals.gameState == GameState.IN_EDITOR) {
            this._lineRenderer.enabled = true;
            this.editorCollider.enabled = true;
            this.handle.SetActive(true);
            this._lineRenderer.positionCount = 2;
        } else {
            this.editorCollider.enabled = false;
            this._lineRenderer.enabled = false;
            this.handle.SetActive(false);
        }

    }

    private void Update() {
        // Runs in every game state and redraws the line each frame, so it follows the handle while
        // it is dragged.
        this._lineRenderer.SetPosition(0, transform.position);
        this._lineRenderer.SetPosition(1, handle.transform.position);
    }

    private void Awake() {
        _renderer = GetComponent<SpriteRenderer>();
        _sprite = _renderer.sprite;
    }

    public void Bump() {
        // A new Sprite is built from the texture on each call, with its pivot a quarter of the way
        // up.
        _renderer.sprite = Sprite.Create(bumper_triggered,
            new Rect(0.0f, 0.0f, bumper_triggered.width, bumper_triggered.height), new Vector2(0.5f, 0.25f));
    }

    private void Reset() {
        _renderer.sprite = _sprite;
        // Re-enables the normal collider, so the bumper can be hit again after play turns it off.
        normalCollider.enabled = true;
    }

    public void HandleMoved(GameObject handle) {
        var diff = handle.transform.position - transform.position;
        diff.Normalize();

        // Subtracting 90 turns the local up axis, not the right axis, toward the handle. A handle
        // to the right gives atan2 = 0 and rotation −90, which is shown as z = 270 and reported as
        // (270 − 359)·−1 = 89. A handle straight above reports 359.
        var rotZ = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Round(rotZ - 90.0f));
        // Snaps the handle back to 4 units up in local space, so it stays on the bumper's new
        // axis.
        handle.transform.localPosition = new Vector2(0f, 4f);
        Editor.Instance.UpdateRotationGui(Mathf.RoundToInt((transform.eulerAngles.z - 359f) * -1));
    }

    public void HandleReleased(GameObject handle) {
        Editor.Instance.ResetRotation();
    }



}
