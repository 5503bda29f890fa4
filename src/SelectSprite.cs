/*
 * A component that also runs in edit mode; its OnSelected and OnDeselected hooks do nothing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SelectSprite : MonoBehaviour
{
    SpriteRenderer[] _renderers;

    void OnSelected ()
    {
    }

    void OnDeselected ()
    {
    }
}
