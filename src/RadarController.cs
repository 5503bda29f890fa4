using UnityEngine;

/// <summary>
/// Points one arrow at the nearest rival ahead and one at the nearest rival behind, each shown only
/// while that rival's ghost sprite is off screen.
/// </summary>
public class RadarController : MonoBehaviour {

    public GameObject negArrow;
    public GameObject posArrow;
    public SpriteRenderer negArrowHead;
    public SpriteRenderer posArrowHead;

    private void OnEnable()
    {
        negArrow.SetActive(true);
        posArrow.SetActive(true);
    }
    // Update is called once per frame
    void Update () {
        Opponent p1 = null;
        Opponent p2 = null;
        // Find nearer player from both side
        foreach (Opponent opponent in Singleton<EvvoNex.Game.Game>.Instance.gameOpponents)
        {
            // Positive means the ghost is ahead of this object; a ghost at exactly the same x
            // counts as behind.
            float xDiff = opponent.ghostPlayer.GetGhostObject().transform.position.x - transform.position.x;
            if (xDiff > 0)
            {
                // Keeps the smallest positive gap, so p1 is the closest rival ahead.
                if (p1 == null)
                    p1 = opponent;
                else
                    if (p1.ghostPlayer.GetGhostObject().transform.position.x > opponent.ghostPlayer.GetGhostObject().transform.position.x)
                        p1 = opponent;
            } else
            {
                // Keeps the largest non-positive gap, so p2 is the closest rival behind.
                if (p2 == null)
                    p2 = opponent;
                else
                    if (p2.ghostPlayer.GetGhostObject().transform.position.x < opponent.ghostPlayer.GetGhostObject().transform.position.x)
                        p2 = opponent;
            }
        }

        // Direction of arrow to opponent
        if (p1 != null && !p1.ghostPlayer.GhostSpriteRenderer.isVisible)
        {
            posArrowHead.sprite = p1.ghostPlayer.CharacterHead;
            posArrow.SetActive(true);
            Vector2 direction = p1.ghostPlayer.GetGhostObject().transform.position - posArrow.transform.position;
            // Atan2 gives the world-space angle of the offset; for example (3, 3) gives 45 degrees
            // about the z axis.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            posArrow.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
        else
            posArrow.SetActive(false);
        if (p2 != null && !p2.ghostPlayer.GhostSpriteRenderer.isVisible)
        {
            negArrowHead.sprite = p2.ghostPlayer.CharacterHead;
            negArrow.SetActive(true);
            Vector2 direction = p2.ghostPlayer.GetGhostObject().transform.position - negArrow.transform.position;
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            negArrow.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        } else
            negArrow.SetActive(false);
    }
}
