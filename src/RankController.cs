/*
 * Fills one ranking row with a name, a time and a head sprite. Init has to be called after the row
 * is created. An empty gap string hides the gap label, and any other gap is shown with a leading
 * plus sign.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RankController : MonoBehaviour {
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI playerTime;
    public TextMeshProUGUI timeDiff;
    public Image characterHead;

    // Use this for initialization
    void Start ()
    {

    }

    // Update is called once per frame
    void Update ()
    {

    }

    public void Init (string name, string rankTime, string diffTime, Sprite character)
    {
        playerName.text = name;
        playerTime.text = rankTime;
        if (diffTime != string.Empty)
            timeDiff.text = "+" + diffTime;
        else
            timeDiff.gameObject.SetActive(false);
        characterHead.sprite = character;
    }
}
