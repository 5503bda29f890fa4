/*
 * Base class for editor undo steps: each step keeps its own copy of the affected objects, and
 * Restore reverts the change on the given level.
 */
using System.Collections.Generic;
using UnityEngine;

using EvvoNex.Editor;

public abstract class UndoAction
{
    protected List<GameObject> _items;

    protected UndoAction(List<GameObject> items)
    {
        this._items = new List<GameObject>(items);
    }

    protected UndoAction(GameObject item)
    {
        this._items = new List<GameObject>();
        this._items.Add(item);
    }

    public abstract void Restore(Level level);
}
