/*
 * Undo steps for fruit lines. Only items tagged "Line" are touched, and other items in the list
 * are skipped. Undoing an added fruit removes one fruit from that line, and undoing a removal adds
 * one back.
 */
using System.Collections.Generic;
using UnityEngine;

using EvvoNex.Editor;

public class UndoAddFruitLine : UndoAction
{
    public UndoAddFruitLine(List<GameObject> items) : base(items)
    {
    }

    public override void Restore(Level level)
    {
        foreach (GameObject item in _items)
        {
            if ( item.tag == "Line" )
            {
                item.GetComponent<FruitsLine>().RemoveFruit();
            }
        }
    }
}

public class UndoRemoveFruitLine : UndoAction
{
    public UndoRemoveFruitLine(List<GameObject> items) : base(items)
    {
    }

    public override void Restore(Level level)
    {
        foreach (GameObject item in _items)
        {
            if (item.tag == "Line")
            {
                item.GetComponent<FruitsLine>().AddFruit();
            }
        }
    }
}
