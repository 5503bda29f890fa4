/*
 * A patrolling enemy that stays idle until the runner, or the ghost in a replay, comes within
 * ENEMY_START_DISTANCE to its left on x. It then walks back and forth between two x bounds,
 * reversing and flipping its sprite at each bound. Init sets the bounds and starting direction,
 * and takes the next value of a shared static counter as its z. Leaving the camera view stops it
 * until the runner comes into range again.
 */
using UnityEngine;

public class Stego : MonoBehaviour
{
    public static float globalZIndex = 0f;

    private int _direction = (int) StegoDirection.LEFT;
    private int _startDirection = (int) StegoDirection.LEFT;

    private float _localZIndex;

    private float _leftX;
    private float _rightX;
    
    private bool _walking;

    private Vector3 _startPosition;
    private Transform runner;

	void Start()
    {
		_startPosition = transform.position;
        
        if (Globals.gameState == GameState.IN_REPLAY)
        {
            runner = EvvoNex.Game.Game.Instance.ghost.transform;
        }
        else
        {
            runner = Runner.Instance.transform;
        }
        _walking = false;

        GetComponent<Animator>().enabled = false;
    }

    void Update()
    {
        if (_walking)
        {
            // The double negation cancels out, so this is x + speed × dt × direction, and RIGHT
            // (1) moves toward larger x.
            float posX = transform.position.x - (Time.deltaTime * Constants.STEGO_SPEED * _direction) * -1;
            // Crossing a bound clamps x to that bound, reverses direction and reorients the
            // sprite, which gives the back-and-forth patrol.
            if (posX < _leftX)
            {
                posX = _leftX;
                _direction *= -1;
                Orientate();
            } else if (posX > _rightX)
            {
                posX = _rightX;
                _direction *= -1;
                Orientate();
            }
            transform.position = new Vector3(posX, transform.position.y, _localZIndex);
        } else {
            float diffX = transform.position.x - runner.position.x;
            // A positive diffX means the enemy is ahead of the runner on x; it wakes only while
            // that gap is below the start distance.
            if (diffX < Constants.ENEMY_START_DISTANCE && diffX > 0)
            {
                _walking = true;
                GetComponent<Animator>().enabled = true;
            }
        }
    }

    public void Init(float leftX, float rightX, int direction)
    {
        Stego.globalZIndex += 1;

        _leftX = leftX;
        _rightX = rightX;
        _startDirection = direction;
        _direction = _startDirection;
        _localZIndex = Stego.globalZIndex;
        Orientate();

        gameObject.transform.position = new Vector3( gameObject.transform.position.x, gameObject.transform.position.y, _localZIndex );
    }

    public int GetDirection()
    {
        return _direction;
    }

    public void SwapDirection()
    {
        _direction *= -1;
    }

    public void Orientate()
    {
        gameObject.GetComponent<SpriteRenderer>().flipX = _direction == (int) StegoDirection.RIGHT;
    }

    private void Reset()
    {
        transform.position = _startPosition;
        _direction = _startDirection;
        Orientate();
        _walking = false;
        GetComponent<Animator>().enabled = false;
    }

    private void OnBecameInvisible()
    {
        _walking = false;
        GetComponent<Animator>().enabled = false;
    }
}
