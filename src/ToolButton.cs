/*
 * On pointer down, spawns this button's tool item in the editor and selects it, but only while the
 * editor's auto-spawn is on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using EvvoNex.Editor;

public class ToolButton : MonoBehaviour, IPointerDownHandler
{
    public Editor editor;
    public GameObject tool;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (editor.AutoSpawnItems)
        {
            GameObject item = editor.SpawnItem(tool);
            editor.SelectItem(item, true);
        }
    }
}
