/*
 * A component exposing one prefab reference, ExtraBonus, that is assigned on the object.
 */
using UnityEngine;


public class UIPrefabs : MonoBehaviour
{
    public GameObject ExtraBonus;
}
