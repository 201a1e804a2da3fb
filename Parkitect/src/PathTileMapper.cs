/*
 * Chooses and instantiates the path tile piece for a set of neighbouring connections. Each side is
 * a bit (bottom 1, right 2, up 4, left 8, diagonals 16 to 128), getTileIndex ORs them into an
 * index, and loadMappings maps each four-bit index to a prefab and the forward direction it is
 * turned to. getTileInstance clones the prefab and sets its forward; lookups first pass the index
 * through sanitizeTileIndex, which subclasses may override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class PathTileMapper : ScriptableObject {

	public const int BOTTOM = 1;
	public const int RIGHT = 2;
	public const int UP = 4;
	public const int LEFT = 8;
	public const int BOTTOM_LEFT = 16;
    public const int BOTTOM_RIGHT = 32;
    public const int UP_RIGHT = 64;
    public const int UP_LEFT = 128;
    /// <summary>
    /// DIAGONALS is 16 + 32 + 64 + 128, the four corner bits together.
    /// </summary>
    public const int DIAGONALS = 240;

	[NonSerialized]
	private Dictionary<int, GameObject> tileMap = new Dictionary<int, GameObject>();

	[NonSerialized]
	private Dictionary<int, Vector3> forwards = new Dictionary<int, Vector3>();

	public GameObject tileCornerGO;
	public GameObject tileStraightGO;
	public GameObject tile4WayGO;
	public GameObject tile3WayGO;
	public GameObject tileEndGO;
	public GameObject tileSingleGO;

    public GameObject tileRamp;
    public GameObject tileRampHalf;
    
    public GameObject tileShopConnectorGO;

    public GameObject supportPillarGO;
    public GameObject supportPillarRampGO;

    public void OnEnable() {
        loadMappings();
    }

    public virtual void loadMappings() {
        // 15 is all four sides, a crossing; 0 is no sides, a lone tile.
        addTileMapping(15, tile4WayGO, Vector3.forward);

        addTileMapping(0, tileSingleGO, Vector3.forward);

        // 5 is bottom + up and 10 is right + left, the two straight pieces.
        addTileMapping(5, tileStraightGO, Vector3.forward);
        addTileMapping(10, tileStraightGO, Vector3.right);

        addTileMapping(8, tileEndGO, Vector3.right); //8
        addTileMapping(4, tileEndGO, Vector3.back); //4
        addTileMapping(2, tileEndGO, Vector3.left); //2
        addTileMapping(1, tileEndGO, Vector3.forward); //1

        // Three-way indices are 15 minus the one missing side, e.g. 7 = 15 - 8 lacks left.
        addTileMapping(7, tile3WayGO, Vector3.right);
        addTileMapping(11, tile3WayGO, Vector3.back);
        addTileMapping(13, tile3WayGO, Vector3.left); //13
        addTileMapping(14, tile3WayGO, Vector3.forward); //14

        // Corners join two adjacent sides, e.g. 3 = bottom + right.
        addTileMapping(12, tileCornerGO, Vector3.left); // 12
        addTileMapping(6, tileCornerGO, Vector3.forward); //6
        addTileMapping(3, tileCornerGO, Vector3.right); //3
        addTileMapping(9, tileCornerGO, Vector3.back); //9       
    }

    void addTile(bool down, bool right, bool up, bool left, GameObject go, Vector3 forward) {
        // Only the four sides contribute; the diagonal flags are passed as false.
        var index = getTileIndex(down, right, up, left, false, false, false, false);
        addTileMapping(index, go, forward);
    }

    protected void addTileMapping(int index, GameObject go, Vector3 forward) {
        // Dictionary.Add throws on an index already present, so each index is mapped once.
        tileMap.Add(index, go);
        forwards.Add(index, forward);
    }

    protected GameObject getTileInstance(int index) {
        var go = Instantiate(getTileFor(index));
        go.transform.forward = getTileForwardFor(index);
        return go;
    }
	
	public GameObject instantiateTileFor(bool down, bool right, bool up, bool left) {
        return instantiateTileFor(down, right, up, left, false, false, false, false);
	}

	public GameObject instantiateTileFor(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight) {
	    var index = getTileIndex(down, right, up, left, downLeft, downRight, upLeft, upRight);
        return instantiateTileFor(index);
	}

    public GameObject instantiateTileFor(int tileIndex) {
        return getTileInstance(tileIndex);
    }

    public GameObject getTileFor(int tileIndex) {
        tileIndex = sanitizeTileIndex(tileIndex);

        GameObject go;
        // Unmapped indices log a warning and fall back to the single tile.
        if (!tileMap.TryGetValue(tileIndex, out go)) {
            Debug.LogWarning("Tile Mapper has no tile for tile index " + tileIndex);
            go = tileSingleGO;
        }

        return go;
    }

    public virtual Vector3 getTileForwardFor(int tileIndex) {
        tileIndex = sanitizeTileIndex(tileIndex);

        // The sanitized index must be mapped; this indexer has no fallback.
        var forward = forwards[tileIndex];

        return forward;
    }

    protected virtual int sanitizeTileIndex(int tileIndex) { 
        // Keeping the low four bits drops the diagonals, e.g. 35 (bottom, right and bottom-right)
        // becomes 3, a corner.
        return tileIndex & 15;
    }

    protected int getTileIndex(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight) {
        var value = 0;

        if (down)
            value |= BOTTOM;

        if (right)
            value |= RIGHT;

        if (up)
            value |= UP;

        if (left)
            value |= LEFT;

	    if (downLeft)
	        value |= BOTTOM_LEFT;

        if (downRight)
            value |= BOTTOM_RIGHT;

        // The parameters list upLeft before upRight, but UP_LEFT is 128 and UP_RIGHT is 64.
        if (upLeft)
            value |= UP_LEFT;

        if (upRight)
            value |= UP_RIGHT;

        return value;
    }

}
