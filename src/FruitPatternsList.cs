using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Editor = EvvoNex.Editor.Editor;

/// <summary>
/// The named fruits patterns (fruit offsets in editor grid cells of 0.512) and their editor
/// buttons.
/// </summary>
public static class FruitPatternsList {
    public static readonly Dictionary<string, Vector2[]> patterns = new Dictionary<string, Vector2[]> {
        { "Square", Cells(-1, -1, 0, -1, 1, -1, -1, 0, 0, 0, 1, 0, -1, 1, 0, 1, 1, 1) },
        { "Triangle", Cells(-2, -1, -1, -1, 0, -1, 1, -1, 2, -1, -1, 0, 0, 0, 1, 0, 0, 1) },
        { "Diamond", Cells(0, 2, -1, 1, 1, 1, -2, 0, 2, 0, -1, -1, 1, -1, 0, -2) },
        { "Arrow", Cells(-2, 0, -1, 0, 0, 0, 1, 0, 2, 0, 1, 1, 0, 2, 1, -1, 0, -2) },
    };

    /// <summary>
    /// One button per pattern in the icons panel. A click spawns the pattern when the editor
    /// auto-spawns, else selects it as the current tool.
    /// </summary>
    public static void Setup(Editor editor) {
        foreach (KeyValuePair<string, Vector2[]> pair in patterns) {
            GameObject icon = Object.Instantiate(editor.fruitsPatternIcon, editor.fruitPatternsIconsPanel.transform);
            icon.name = pair.Key;
            FruitsPatternButton button = icon.GetComponent<FruitsPatternButton>();
            button.title = pair.Key;
            button.pattern = pair.Value;
            button.image = icon.GetComponent<Image>();
            // Black is the unselected colour the editor gives pattern buttons.
            button.image.color = Color.black;
            icon.GetComponent<Button>().onClick.AddListener(() => {
                if (editor.AutoSpawnItems) {
                    editor.SpawnPattern(button);
                } else {
                    editor.SelectPatternTool(button);
                }
            });
        }
    }

    private static Vector2[] Cells(params int[] xy) {
        var cells = new Vector2[xy.Length / 2];
        for (int i = 0; i < cells.Length; i++) {
            cells[i] = new Vector2(xy[2 * i], xy[2 * i + 1]);
        }
        return cells;
    }
}
