/*
 * Has empty Start and Update methods, so it adds no behavior.
 */
using UnityEngine;
using EvvoNex.Api;
public class LoadingDundy : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
	}
}
