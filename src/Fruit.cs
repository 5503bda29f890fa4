/*
 * Runs a collectable fruit. Start picks its sprite and records its position. EatMe starts a juice
 * burst tinted with the fruit's colour and sets the fade timer to one. Update lowers the colour
 * alpha along with that timer and deactivates the fruit when the timer reaches zero.
 */
using UnityEngine;

using Editor = EvvoNex.Editor.Editor;

[ExecuteInEditMode]
public class Fruit : MonoBehaviour {
    public Sprite[] sprites;
	public Color[] colors;
    public Sprite fx;
    public ParticleSystem fruitJuiceEmitter;

    private Vector3 _originalPosition;
    private int _index;
    private float _fxTimer = 0f;
    private SpriteRenderer _render;
    private int _fruitType = 1;

    public void SetFruitType(int fruitType) {
        _fruitType = fruitType;
    }

    public void SetPrevPosition() {
        _originalPosition = transform.position;
    }

    public void RestorePrevPosition() {
        transform.position = _originalPosition;
    }

    void Start () {
        _render = GetComponent<SpriteRenderer>();
        if (_fruitType == 1) {
            _index = UnityEngine.Random.Range(0, sprites.Length);
        } else {
            // Type 1 means a random sprite, and any other type n picks index n - 2, so type 3 uses
            // index 1. SetFruitType must therefore run before Start.
            _index = _fruitType - 2;
        }
        _originalPosition = transform.position;
        Reset();
    }

	void Update () {
        if (_fxTimer > 0) {
            // The timer runs at four times real time, so the fade from 1 to 0 lasts about 0.25
            // seconds.
            _fxTimer -= 4.0f * Time.deltaTime;
            if (_fxTimer <= 0) {
                _fxTimer = 0f;
                this.gameObject.SetActive(false);
            } else {				
				var color = colors[_index];
				color.a = _fxTimer;
                _render.color = color;
            }
        }
    }

    void Reset () {
        transform.position = _originalPosition;
        _render.sprite = sprites[_index];
        _render.color = Color.white;
        _fxTimer = 0f;
    }

    public void EatMe () {
        _fxTimer = 1f;
		var color = colors[_index];
		color.a = Constants.GHOST_ALPHA_HIGH;
		var fruitJuiceEmitterMain = fruitJuiceEmitter.main;
		fruitJuiceEmitterMain.startColor = color;
		fruitJuiceEmitter.Play();
    }
}
