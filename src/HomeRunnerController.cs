/*
 * Each frame turns the object toward the camera's y and z, at its own x.
 */
using UnityEngine;

public class HomeRunnerController : MonoBehaviour
{
  public Camera mainCamera;

  void Update()
  {
    this.transform.LookAt(new Vector3(this.transform.position.x, mainCamera.transform.position.y, mainCamera.transform.position.z));
  }
}
