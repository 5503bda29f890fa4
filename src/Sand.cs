/*
 * Sets up a sand tile once by passing a part count, three by default, to its HorizontalTile. Any
 * later Init call does nothing, and GetNbParts reads the count back from the tile.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class Sand : MonoBehaviour
{
    private const int _nbPartsAtSpawn = 3;

    public HorizontalTile _tile;

    public bool _initDone;
    
    public void DefaultInit()
    {
        Init(_nbPartsAtSpawn);
    }

    public void Init(int nbParts)
    {
        if (_initDone)
            return;

        _tile = GetComponent<HorizontalTile>();
        _tile.Init(nbParts);
        _initDone = true;
    }

    public int GetNbParts()
    {
        return _tile.GetNbParts();
    }
}
