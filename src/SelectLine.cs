/*
 * A component that also runs in edit mode; its OnSelected and OnDeselected hooks do nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SelectLine : MonoBehaviour
{
    LineRenderer _line;

    void OnSelected()
    {
    }

    void OnDeselected ()
    {
    }
}
