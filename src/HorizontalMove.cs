/*
 * Records the starting y and z in Start, then each frame snaps them back so only x can change.
 */
using UnityEngine;

public class HorizontalMove : MonoBehaviour
{
  private void Start()
  {
    _starty = this.transform.position.y;
    _startz = this.transform.position.z;
  }
  private void Update()
  {
    if (transform.position.y != _starty || transform.position.z != _startz)
    {
      transform.position = new Vector3(transform.position.x, _starty, _startz);
    }
  }

  private float _starty;
  private float _startz;
}
