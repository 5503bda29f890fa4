/*
 * Plays an enemy's death effect and hides the enemy once the effect ends. KillMe stops any
 * animator, hides the sprite and starts the particle emitter. Update then watches the particle
 * count and deactivates the object after the particles have appeared and died out. Reset restores
 * the sprite, colour and scale captured in Start.
 */
using UnityEngine;

public class EnemyDeath : MonoBehaviour {
    public Sprite fx;
    public ParticleSystem enemyDestructionEmitter;

    private Sprite _originalSprite;
    private Vector3 _originalScale;
    private float _fxTimer = 0f;
    private SpriteRenderer _render;
    private Animator _animator;
    private bool particleEmitted;

    private void Start () {
        _render = GetComponent<SpriteRenderer>();
        _originalSprite = _render.sprite;
        _originalScale = transform.localScale;
    }

    /// <summary>
    /// The flag is needed because the count is zero both before the emission starts and after it
    /// ends.
    /// </summary>
    private void Update () {
        if (enemyDestructionEmitter.particleCount > 0 && !particleEmitted)
            particleEmitted = true;

        if (particleEmitted && enemyDestructionEmitter.particleCount == 0)
            gameObject.SetActive(false);
    }

    private void Reset () {
        _render.color = Color.white;
        _render.sprite = _originalSprite;
        transform.localScale = _originalScale;
        _render.enabled = true;
        particleEmitted = false;
        enemyDestructionEmitter.Stop();
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        if (_animator != null)
            _animator.enabled = true;
    }

    public void KillMe () {
        _animator = GetComponent<Animator>();
        if(_animator != null)
            _animator.enabled = false;

        _render.enabled = false;
        enemyDestructionEmitter.Play();
    }
}
