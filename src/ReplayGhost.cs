/*
 * Gives a replayed ghost its name label and lets it eat the fruits and bonuses it touches. It
 * kills enemies only when the ghost player's next animation is one of three invincible states.
 * Start reads the name from Globals.replayOpponent and the ghost player from the game singleton,
 * and OnTriggerEnter2D depends on both.
 */
using UnityEngine;
using TMPro;

public class ReplayGhost : MonoBehaviour {

    // Private instances
    private GhostPlayer _ghostPlayer;
    private Animator _animator;
    private TextMeshPro _playerName;

    // Animations events from tiles
    private int _animationFlyEatHash = Animator.StringToHash("eat_invincible");
    private int _animationFlyHash = Animator.StringToHash("fly_invincible");
    private int _animationHash = Animator.StringToHash("invincible");


    // Collisions are usefull only for controling ghost state
    void Start ()
    {
        _animator = GetComponent<Animator>();
        _playerName = GetComponentInChildren<TextMeshPro>();
        _playerName.text = Globals.replayOpponent.player_name;
        _ghostPlayer = Singleton<EvvoNex.Game.Game>.Instance.ghostPlayer;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        switch (other.tag)
        {
            case "Fruit":
                other.GetComponent<Fruit>().EatMe();
                break;
            case "Cactus":
            case "Stego":
            case "Bird":
                int nextAnim = _ghostPlayer.GetNextAnim();
                // Only the three invincible hashes kill the enemy; with any other upcoming
                // animation the ghost touches the enemy and nothing happens here.
                if (nextAnim == _animationFlyHash || nextAnim == _animationHash || nextAnim == _animationFlyEatHash)
                    other.GetComponent<EnemyDeath>().KillMe();
                break;
            case "Invincible":
            case "Chili":
            case "Cape":
            case "Magnet":
                other.GetComponent<Bonus>().EatMe();
                break;
        }
    }
}
