/*
 * Holds inspector references for a gate; it has no behaviour of its own.
 */
using UnityEngine;

public class Gate : MonoBehaviour
{
    public GameObject required_text;
    public Animator animator;
    public GameObject comingSoon;
}
