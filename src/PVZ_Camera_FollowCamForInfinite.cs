/*
 * Smoothly follows the target's vertical position after each frame's movement, leaving the
 * camera's x and z unchanged.
 */
using UnityEngine;

public class PVZ_Camera_FollowCamForInfinite : MonoBehaviour
{
	public Transform target;

	public float smoothing = 0.3f;

	private Transform thisTrans;

	private Vector2 velocity;

	private void Awake()
	{
		thisTrans = base.transform;
	}

	private void LateUpdate()
	{
		Vector3 position = thisTrans.position;
		position.y = Mathf.SmoothDamp(thisTrans.position.y, target.position.y, ref velocity.y, smoothing);
		thisTrans.position = position;
	}
}
