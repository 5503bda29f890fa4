/*
 * Every interval seconds, spawns an unparented GameObject that copies the source sprite's
 * position, world scale and flip, so the copies stay put as the runner moves on. Each copy starts
 * at the SpriteRenderer's default alpha of 1 and loses deltaTime / lifetime each frame. With
 * lifetime 0.3, a copy is destroyed after about 0.3 s. ClearTrail destroys all copies at once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// While enabled, leaves a trail of fading copies of the runner's sprite behind it.
/// </summary>
public class GhostSprites : MonoBehaviour {
    public SpriteRenderer source;
    public float interval = 0.05f;
    public float lifetime = 0.3f;

    private List<SpriteRenderer> _trail = new List<SpriteRenderer>();
    private float _timer = 0f;

    void Update() {
        _timer += Time.deltaTime;
        if (_timer >= interval) {
            _timer = 0f;
            GameObject ghost = new GameObject("GhostSprite");
            ghost.transform.position = source.transform.position;
            ghost.transform.localScale = source.transform.lossyScale;
            SpriteRenderer sr = ghost.AddComponent<SpriteRenderer>();
            sr.sprite = source.sprite;
            sr.flipX = source.flipX;
            _trail.Add(sr);
        }
        // Walks a copy of the list because faded ghosts are removed from _trail inside the loop.
        foreach (SpriteRenderer sr in _trail.ToArray()) {
            Color color = sr.color;
            color.a -= Time.deltaTime / lifetime;
            sr.color = color;
            if (color.a <= 0f) {
                _trail.Remove(sr);
                Destroy(sr.gameObject);
            }
        }
    }

    public void ClearTrail() {
        foreach (SpriteRenderer sr in _trail) {
            Destroy(sr.gameObject);
        }
        _trail.Clear();
    }
}
