/*
 * Holds a private tokenSent flag, with empty Start and Update callbacks.
 */
using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using GameAnalyticsSDK;
using EvvoNex;

public class PushNotifications : MonoBehaviour
{
    private bool tokenSent;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
