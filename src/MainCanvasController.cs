/*
 * Empty singleton, looked up by ModalManager to find the canvas.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MainCanvasController : Singleton<MainCanvasController>
{
    void Start()
    {
    }

    void Update()
    {
    }
}
