/*
 * Sets up a platform's tile parts, its z rotation and, in the character game state, a trigger
 * collider, once per instance.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
	public HorizontalTile _tile;

	public bool _initDone;

	private const int _nbPartsAtSpawn = 3;

	private const float _rotationAtSpawn = 0f;

	public void DefaultInit()
	{
		Init(_nbPartsAtSpawn, _rotationAtSpawn);
	}

	public void Init(int nbParts, float rotation)
	{
		// Any call after the first is ignored, whatever parts or rotation it passes.
		if (_initDone)
		{
			return;
		}
		_tile = GetComponent<HorizontalTile>();
		_tile.Init(nbParts);
		base.transform.eulerAngles = new Vector3(0f, 0f, rotation);
		if (Globals.gameState == GameState.GS_CHARACTER)
		{
			GetComponent<BoxCollider2D>().isTrigger = true;
		}
		_initDone = true;
	}

	public int GetNbParts()
	{
		return _tile.GetNbParts();
	}
}
