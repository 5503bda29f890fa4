/*
 * Undoes an addition by taking the items out of the level's list and deactivating them, rather
 * than destroying the objects.
 */
using System.Collections.Generic;
using UnityEngine;

using EvvoNex.Editor;

public class UndoAdd : UndoAction
{
    public UndoAdd(List<GameObject> items) : base(items)
    {
    }

    public UndoAdd(GameObject item) : base(item)
    {
    }

    public override void Restore(Level level)
    {
        foreach(GameObject item in _items)
        {
            level.items.Remove(item);
            item.SetActive(false);
        }
    }
}
