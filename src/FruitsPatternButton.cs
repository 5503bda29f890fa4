using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Editor button for one named fruits pattern; filled in by FruitPatternsList.Setup.
/// </summary>
public class FruitsPatternButton : MonoBehaviour {
    public string title;
    public Vector2[] pattern;
    public Image image;
}
