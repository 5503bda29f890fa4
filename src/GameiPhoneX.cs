/*
 * On an iPhone X screen, moves the top-right and versus panels to x = -100, y = -15 at startup.
 */
using UnityEngine;

using EvvoNex.Utils;

public class GameiPhoneX : MonoBehaviour
{
    public GameObject topRightPanel;
    public GameObject versusPanel;

    // Start is called before the first frame update
    void Start()
    {
        if (Utils.IsDeviceiPhoneX())
        {
            iPhoneXSafeArea.UpdateAnchoredPositon(topRightPanel, -100, -15f);
            iPhoneXSafeArea.UpdateAnchoredPositon(versusPanel, -100, -15f);
        }
    }
}
