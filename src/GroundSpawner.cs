/*
 * Tiles copies of firstGround to the right until they cover a level's width, then moves endFlag to
 * that width.
 */
using UnityEngine;

public class GroundSpawner : MonoBehaviour
{
    public GameObject firstGround;
    public GameObject endFlag;
    private float _groundWidth;
    private int _nbGrounds = 1;

    private void Awake()
    {
        SpriteRenderer sr = this.firstGround.GetComponent<SpriteRenderer>();
        this._groundWidth = sr.sprite.bounds.size.x / this.transform.localScale.x; 
    }

    public void UpdateWidth(int level_width)
    {
        float requiredWidth = level_width * Constants.SNAP_GRID_SIZE;
        // Example: tile width 10 and required width 25 loop while 35 > 10n - 5, adding copies at n
        // = 1, 2 and 3 and stopping at 4 tiles. _nbGrounds persists, so a later smaller width adds
        // nothing and no tile is removed.
        while (requiredWidth + this._groundWidth > this._groundWidth * this._nbGrounds - this._groundWidth / 2)
        {
            Vector3 pos = this.firstGround.transform.position;
            pos.x += this._nbGrounds * this._groundWidth;
            Instantiate(this.firstGround, pos, Quaternion.identity);
            this._nbGrounds++;
        }
        this.endFlag.transform.position = new Vector3(requiredWidth, this.endFlag.transform.position.y, this.endFlag.transform.position.z);
    }
}
