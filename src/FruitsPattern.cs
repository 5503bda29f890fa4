using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named group of fruits placed as one item; the fruits are children at grid offsets. Only the
/// title is saved, Init rebuilds the fruits from FruitPatternsList.
/// </summary>
public class FruitsPattern : MonoBehaviour {
    public GameObject fruit;
    public string title;

    [SerializeField] private List<GameObject> _fruits = new List<GameObject>();

    public void Init(string title) {
        Vector2[] pattern;
        if (!FruitPatternsList.patterns.TryGetValue(title, out pattern)) {
            Debug.Log("Unknown fruits pattern: " + title);
        }
        Setup(title, pattern);
    }

    /// <summary>
    /// Offsets are in editor grid cells (0.512). In the editor fruits are tagged Collider so a
    /// click picks the pattern.
    /// </summary>
    public void Setup(string title, Vector2[] pattern) {
        this.title = title;
        foreach (GameObject f in _fruits) {
            Destroy(f);
        }
        _fruits.Clear();
        if (pattern == null) {
            return;
        }
        foreach (Vector2 offset in pattern) {
            GameObject f = Instantiate(fruit, transform);
            f.name = fruit.name;
            f.transform.localPosition = new Vector3(offset.x * Constants.SNAP_GRID_SIZE, offset.y * Constants.SNAP_GRID_SIZE, 0f);
            if (Globals.gameState == GameState.IN_EDITOR) {
                f.tag = "Collider";
            }
            _fruits.Add(f);
        }
    }

    public string GetTitle() {
        return title;
    }
}
