/*
 * On an iPhone X screen, repositions the editor panels at startup. The menu, items and screenshot
 * panels get x = +140, and the tool, coordinate and rotation panels get x = -140.
 */
using UnityEngine;

using EvvoNex.Utils;

public class EditoriPhoneX : MonoBehaviour
{
    public GameObject menuPanel;
    public GameObject itemsPanel;
    public GameObject toolsPanel;
    public GameObject coordPanel;
    public GameObject rotationPanel;
    public GameObject screenshotPanel;

    // Start is called before the first frame update
    void Start()
    {
        if (Utils.IsDeviceiPhoneX())
        {
            // The positions are set absolutely, replacing the panel's previous anchored position,
            // and y is forced to 0.
            iPhoneXSafeArea.UpdateAnchoredPositon(menuPanel, +140, 0f);
            iPhoneXSafeArea.UpdateAnchoredPositon(itemsPanel, +140, 0f);
            iPhoneXSafeArea.UpdateAnchoredPositon(toolsPanel, -140, 0f);
            iPhoneXSafeArea.UpdateAnchoredPositon(coordPanel, -140, 0f);
            iPhoneXSafeArea.UpdateAnchoredPositon(rotationPanel, -140, 0f);
            iPhoneXSafeArea.UpdateAnchoredPositon(screenshotPanel, +140, 0f);            
        }
    }
}
