/*
 * An enemy bird that waits at its placed position until the runner comes within
 * ENEMY_START_DISTANCE ahead of it. It then flies left at BIRD_SPEED with its animation running.
 * In a replay it watches the ghost instead of the live runner. Each instance takes a distinct z
 * value from a shared static counter, so birds in flight sit at different depths.
 */
using UnityEngine;

public class Bird : MonoBehaviour {
    /// <summary>
    /// Each construction bumps the shared counter and keeps the new value as this bird's z: the
    /// first bird gets 1, the second 2, and so on.
    /// </summary>
    private Bird() {
        globalZIndex++;
        _localZIndex = globalZIndex;
    }

    private Transform runner;
    private Vector3 _startPosition;
    private bool _flying;
    private float _localZIndex;

    public static float globalZIndex = 0f;

    private void Start() {
        _startPosition = this.transform.position;
        this._flying = false;
        this.GetComponent<Animator>().enabled = false;
        if (Globals.gameState == GameState.IN_REPLAY) {
            this.runner = EvvoNex.Game.Game.Instance.ghost.transform;
        } else {
            this.runner = Runner.Instance.transform;
        }
    }

    private void Update() {
        if (_flying) {
            // In flight the z is forced to _localZIndex, replacing whatever z the bird was placed
            // with.
            this.transform.position = new Vector3(this.transform.position.x - Time.deltaTime*Constants.BIRD_SPEED, this.transform.position.y, _localZIndex);
        } else {
            float dX = this.transform.position.x - this.runner.position.x;
            // Only a bird still ahead of the runner (dX > 0) and closer than the start distance
            // takes off, so birds the runner has already passed stay idle.
            if (dX < Constants.ENEMY_START_DISTANCE && dX > 0f) {
                _flying = true;
                this.GetComponent<Animator>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Returns the bird to its recorded start and stops it, so it can trigger again.
    /// </summary>
    private void Reset() {
        this.transform.position = _startPosition;
        _flying = false;
        this.GetComponent<Animator>().enabled = false;
    }

    /// <summary>
    /// Leaving the screen stops the flight where the bird is, without moving it back.
    /// </summary>
    private void OnBecameInvisible() {
        _flying = false;
        this.GetComponent<Animator>().enabled = false;
    }
}
