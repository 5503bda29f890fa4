/*
 * Undoes a deletion by putting the items back into the level's list and reactivating them.
 */
using System.Collections.Generic;
using UnityEngine;

using EvvoNex.Editor;

public class UndoDelete : UndoAction
{
    public UndoDelete(List<GameObject> items) : base(items)
    {
    }

    public override void Restore(Level level)
    {
        foreach (GameObject item in _items)
        {
            level.items.Add(item);
            item.SetActive(true);
        }
    }
}
