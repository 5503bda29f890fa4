using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Line of fruits laid evenly (in t) along the quadratic Bezier curve of its three handles, which
/// are children of the line, as are the fruits. Handles show only in the editor.
/// </summary>
public class FruitsLine : MonoBehaviour {
    public GameObject fruit;
    public GameObject leftHandle;
    public GameObject middleHandle;
    public GameObject rightHandle;

    [SerializeField] private int _nbFruits;
    [SerializeField] private List<GameObject> _fruits = new List<GameObject>();

    void Start() {
        bool editing = Globals.gameState == GameState.IN_EDITOR;
        leftHandle.SetActive(editing);
        middleHandle.SetActive(editing);
        rightHandle.SetActive(editing);
    }

    /// <summary>
    /// A new line in the editor: 4 grid cells wide around the spawn point, bent up, 5 fruits.
    /// </summary>
    public void DefaultInit() {
        Vector2 p = transform.position;
        Init(p + new Vector2(-1.024f, 0f), p + new Vector2(1.024f, 0f), p + new Vector2(0f, 1.024f), 5);
    }

    /// <summary>
    /// Positions are world positions; handles go to z = -1 like dragged editor handles.
    /// </summary>
    public void Init(Vector2 left, Vector2 right, Vector2 middle, int nbFruits) {
        leftHandle.transform.position = new Vector3(left.x, left.y, -1f);
        rightHandle.transform.position = new Vector3(right.x, right.y, -1f);
        middleHandle.transform.position = new Vector3(middle.x, middle.y, -1f);
        _nbFruits = nbFruits;
        LayFruits();
    }

    public List<GameObject> GetFruits() {
        return _fruits;
    }

    public int GetNbFruits() {
        return _nbFruits;
    }

    public void AddFruit() {
        _nbFruits++;
        LayFruits();
    }

    /// <summary>
    /// A line keeps at least one fruit.
    /// </summary>
    public void RemoveFruit() {
        if (_nbFruits > 1) {
            _nbFruits--;
            LayFruits();
        }
    }

    public void HandleMoved(GameObject handle) {
        LayFruits();
    }

    public void HandleReleased(GameObject handle) {
        LayFruits();
    }

    /// <summary>
    /// Adds or removes fruits to match the count, then places fruit i at t = i / (n - 1) (a
    /// single fruit at the middle). In the editor fruits are tagged Collider so a click picks the
    /// line.
    /// </summary>
    private void LayFruits() {
        while (_fruits.Count < _nbFruits) {
            GameObject f = Instantiate(fruit, transform);
            f.name = fruit.name;
            if (Globals.gameState == GameState.IN_EDITOR) {
                f.tag = "Collider";
            }
            _fruits.Add(f);
        }
        while (_fruits.Count > _nbFruits) {
            Destroy(_fruits[_fruits.Count - 1]);
            _fruits.RemoveAt(_fruits.Count - 1);
        }
        for (int i = 0; i < _fruits.Count; i++) {
            float t = _fruits.Count == 1 ? 0.5f : (float)i / (_fruits.Count - 1);
            Vector3 point = Bezier.GetPoint(leftHandle.transform.position, middleHandle.transform.position, rightHandle.transform.position, t);
            _fruits[i].transform.position = new Vector3(point.x, point.y, transform.position.z);
        }
    }
}
