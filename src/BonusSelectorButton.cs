/*
 * Inspector data for one selector button: its bonus and overlay images.
 */
using TMPro;
using UnityEngine;

public class BonusSelectorButton : MonoBehaviour {
    public BonusType bonus;
    public GameObject lockImage;
    public GameObject coinImage;
}
