/*
 * Scales a bar horizontally to a 0–1 value and colours both bar and logo by thirds through the
 * green channel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerBar : MonoBehaviour
{
    public GameObject bar;
    public GameObject logo;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    public void SetValue(float value)
    {
        bar.transform.localScale = new Vector3(value, 1.0f, 1.0f);
        Color color = bar.GetComponent<Image>().color;
        // Green steps to 0, 0.5 or 1 by thirds, so 0.5 gives 0.5; values above 1 keep the previous
        // green.
        if (value <= 1.0f / 3.0f) {
            color.g = 0.0f;
        }
        else if (value <= 2.0f / 3.0f) {
            color.g = 0.5f;
        }
        else if (value <= 3.0f / 3.0f) {
            color.g = 1.0f;
        }
        bar.GetComponent<Image>().color = color;
        logo.GetComponent<Image>().color = color;
    }
}
