/*
 * Enables exactly one of the two assigned 2D colliders on Awake: the editor collider when the
 * global game state is IN_EDITOR, otherwise the in-game collider.
 */
using UnityEngine;

public class ActivateEditorCollider : MonoBehaviour
{
    public Collider2D inGameCollider;
    public Collider2D inEditorCollider;

    private void Awake()
    {
        if (Globals.gameState == GameState.IN_EDITOR)
        {
            inGameCollider.enabled = false;
            inEditorCollider.enabled = true;
        }
        else
        {
            inGameCollider.enabled = true;
            inEditorCollider.enabled = false;
        }
    }
}
