/*
 * Points two arrows at the nearest opponents that are off screen. Each frame it scans the game's
 * opponent list and, by x position, picks the closest ghost ahead of this object and the closest
 * one behind it. For each picked ghost whose sprite is not rendered by any camera, it sets that
 * arrow's head to the character's head sprite and rotates the arrow toward the ghost. An arrow is
 * hidden when its side has no opponent or when that opponent is visible.
 */
using UnityEngine;

public class RadarController : MonoBehaviour {

    public GameObject negArrow;
    public GameObject posArrow;
    public SpriteRenderer negArrowHead;
    public SpriteRenderer posArrowHead;

    private void OnEnable()
    {
        // Both arrows start on when the object is enabled; the next Update hides any arrow that
        // has no off-screen target.
        negArrow.SetActive(true);
        posArrow.SetActive(true);
    }
    // Update is called once per frame
    void Update () {
        Opponent opponentAhead = null;
        Opponent opponentBehind = null;
        // Find nearer player from both side
        foreach (Opponent opponent in Singleton<EvvoNex.Game.Game>.Instance.gameOpponents)
        {
            float xDiff = opponent.ghostPlayer.GetGhostObject().transform.position.x - transform.position.x;
            // A ghost at exactly the same x as the radar counts as behind, so it can drive the
            // negative arrow.
            if (xDiff > 0)
            {
                // Keeps the smallest positive gap, so opponentAhead is the closest rival ahead.
                if (opponentAhead == null)
                    opponentAhead = opponent;
                else
                    if (opponentAhead.ghostPlayer.GetGhostObject().transform.position.x > opponent.ghostPlayer.GetGhostObject().transform.position.x)
                        opponentAhead = opponent;
            } else
            {
                // Keeps the largest non-positive gap, so opponentBehind is the closest rival behind.
                if (opponentBehind == null)
                    opponentBehind = opponent;
                else
                    if (opponentBehind.ghostPlayer.GetGhostObject().transform.position.x < opponent.ghostPlayer.GetGhostObject().transform.position.x)
                        opponentBehind = opponent;
            }
        }

        // Direction of arrow to opponent
        if (opponentAhead != null && !opponentAhead.ghostPlayer.GhostSpriteRenderer.isVisible)
        {
            posArrowHead.sprite = opponentAhead.ghostPlayer.CharacterHead;
            posArrow.SetActive(true);
            Vector2 direction = opponentAhead.ghostPlayer.GetGhostObject().transform.position - posArrow.transform.position;
            // Atan2 gives the angle from the +x axis in radians; for example, a direction of (0,
            // 1) gives 90 degrees, which turns the arrow about z to point straight up.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            posArrow.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
        else
            posArrow.SetActive(false);
        if (opponentBehind != null && !opponentBehind.ghostPlayer.GhostSpriteRenderer.isVisible)
        {
            negArrowHead.sprite = opponentBehind.ghostPlayer.CharacterHead;
            negArrow.SetActive(true);
            Vector2 direction = opponentBehind.ghostPlayer.GetGhostObject().transform.position - negArrow.transform.position;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            negArrow.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        } else
            negArrow.SetActive(false);
    }
}
