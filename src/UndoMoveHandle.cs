/*
 * Puts a handle back where it was when the undo step was created, then notifies its parents. Tile
 * handles get RestoreFromUndo, while other handles replay HandleMoved and HandleReleased as a drag
 * would.
 */
using UnityEngine;

using EvvoNex.Editor;

public class UndoMoveHandle : UndoAction
{    
    private Vector2 handlePosition;

    public UndoMoveHandle(GameObject item) : base(item)
    {
        handlePosition = item.transform.position;
    }

    public override void Restore(Level level)
    {
        GameObject item = this._items[0];
        item.transform.position = handlePosition;

        if (item.GetComponentInParent<HorizontalTile>() != null)
        {
            item.SendMessageUpwards("RestoreFromUndo", item);
        } else {
            item.SendMessageUpwards("HandleMoved", item);
            item.SendMessageUpwards("HandleReleased", item);
        }
    }
}
