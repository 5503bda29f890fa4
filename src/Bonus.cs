/*
 * A collectible bonus that plays a short fade-out when picked up. EatMe swaps in the fx sprite and
 * sets a timer to 1. Update then drains the timer at 4 per second, so the effect lasts 0.25 s, and
 * the object is deactivated when the timer reaches zero. Reset restores the sprite, scale and
 * colours that Start cached.
 */
using UnityEngine;

public class Bonus : MonoBehaviour {
    private SpriteRenderer _render;
    public Sprite fx;
    private Sprite _originalSprite;
    private Vector3 _originalScale;
    private GameObject _halo;
    private SpriteRenderer _haloRender;
    private float _fxTimer = 0f;

    private void Start() {
        _render = this.GetComponent<SpriteRenderer>();
        _originalSprite = _render.sprite;
        _originalScale = this.transform.localScale;
        // Assumes the first child is the halo sprite; a bonus with no children throws here.
        _halo = this.gameObject.transform.GetChild(0).gameObject;
        _haloRender = _halo.GetComponent<SpriteRenderer>();
    }

    private void Update() {
        if (_fxTimer > 0f) {
            // A drain of 4 per second takes the timer from 1 to 0 in a quarter of a second.
            _fxTimer -= 4f * Time.deltaTime;
            if (_fxTimer <= 0f) {
                _fxTimer = 0f;
                this.gameObject.SetActive(false);
            } else {
                // The scale grows as the timer falls: 0.8 when the timer is 1, 1.0 at 0.5, and
                // close to 1.2 just before it hides.
                float scale = 1.2f - 0.4f * _fxTimer;
                this.transform.localScale = new Vector3(scale, scale, 1);

                Color newColor = Color.red;
                newColor.a = _fxTimer;
                _render.color = newColor;

                Color newHaloColor = Color.white;
                newHaloColor.a = _fxTimer;
                _haloRender.color = newHaloColor;
            }
        }
    }

    /// <summary>
    /// Relies on Start having run, because the cached renderers and originals are only set there.
    /// </summary>
    private void Reset() {
        _render.color = Color.white;
        _render.sprite = _originalSprite;
        this.transform.localScale = _originalScale;
        _haloRender.color = Color.white;
    }

    public void EatMe () {
        _render.sprite = fx;
        _fxTimer = 1f;
    }
}
