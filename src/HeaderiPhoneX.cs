using UnityEngine;

using EvvoNex.Utils;

public class HeaderiPhoneX : MonoBehaviour
{
    public GameObject headerPanel;

    // Start is called before the first frame update
    void Start()
    {
        // Applied only on an iPhone X screen.
        if (Utils.IsDeviceiPhoneX())
        {
            iPhoneXSafeArea.UpdateAnchoredPositon(headerPanel, +140, 0f);
        }
    }
}
