/*
 * Static helpers that set a panel's anchored position or inset its left and right edges, plus a
 * persistent singleton whose Start sets IsLoaded.
 */
using UnityEngine;

public class iPhoneXSafeArea : Singleton<iPhoneXSafeArea>
{
    private static bool _isLoaded = false;
    public static bool IsLoaded {
        get { return _isLoaded; }
    }

    public static void UpdateAnchoredPositon(GameObject panel, float x, float y = 0)
    {
        RectTransform rt = panel.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
    }

    public static void UpdateHorizontalOffset(GameObject panel, float left, float right)
    {
        RectTransform rt = panel.GetComponent<RectTransform>();
        rt.offsetMin = new Vector2(left, rt.offsetMin.y);
        // offsetMax is negated so that positive values move the right edge inward; values of 110
        // and 110 shrink the panel by 110 on each side.
        rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
    }

    void Start()
    {
        _isLoaded = true;
        DontDestroyOnLoad(this);
    }
}
