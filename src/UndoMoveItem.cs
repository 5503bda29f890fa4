/*
 * Records each item's position when the step is created and puts the items back in the same order
 * on Restore.
 */
using System.Collections.Generic;
using UnityEngine;

using EvvoNex.Editor;

public class UndoMoveItem : UndoAction
{
    private List<Vector2> positions;

    public UndoMoveItem(List<GameObject> items) : base(items)
    {
        List<Vector2> positions = new List<Vector2>();
        foreach (GameObject item in items)
        {
            positions.Add(item.transform.position);
        }
        this.positions = positions;
    }

    public override void Restore(Level level)
    {
        int counter = 0;
        foreach (GameObject item in _items)
        {
            Vector2 position = this.positions[counter];
            item.transform.position = position;
            counter++;

            if(item.tag == "End")
            {
                // Moving the End marker also resets the level length in grid cells: at x = 12 with
                // a grid size of 0.5, the length becomes 24.
                level.length = (int) System.Math.Round(item.transform.position.x / Constants.SNAP_GRID_SIZE, 0);
            }
        }
    }
}
