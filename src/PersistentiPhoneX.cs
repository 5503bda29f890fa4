/*
 * On an iPhone X screen, insets the shop and community content by 110 units from both the left and
 * right edges.
 */
using UnityEngine;

using EvvoNex.Utils;

public class PersistentiPhoneX : MonoBehaviour
{
    public GameObject shopContent;
    public GameObject communityContent;

    void Start()
    {
        if (Utils.IsDeviceiPhoneX())
        {
            iPhoneXSafeArea.UpdateHorizontalOffset(shopContent, +110, +110);
            iPhoneXSafeArea.UpdateHorizontalOffset(communityContent, +110, +110);
        }
    }
}
