/*
 * Asks the persistent canvas to load the home scene when Home is invoked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using GameAnalyticsSDK;

public class HomeButton : MonoBehaviour
{

  public void Home()
  {
    PersistentCanvas.Instance.LoadScene("home", 0.25f, 0.25f);
  }
}
