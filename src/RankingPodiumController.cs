/*
 * Keeps the podium spot objects and switches the whole podium off when the active scene is named
 * editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RankingPodiumController : MonoBehaviour {
    public GameObject[] spots;
        
    // Use this for initialization
    void Start () {
        if (SceneManager.GetActiveScene().name == "editor")
            gameObject.SetActive(false);
    }
}
