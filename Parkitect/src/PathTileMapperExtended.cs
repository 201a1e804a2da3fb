using UnityEngine;

[CreateAssetMenu(fileName = @"NewPathTileSetExtended", menuName = @"Parkitect/ScriptableObjects/Path/PathTileMapperExtended", order = 1)]
public class PathTileMapperExtended : PathTileMapper
{
	public GameObject tileFilledGO;
	public GameObject tileFilledDoubleInnerCornerGO;
	public GameObject tileFilledEdgeGO;
	public GameObject tileFilledInnerCornerGO;
	public GameObject tileFilledOuterCornerGO;
	public GameObject tileFilledTo1WayGO;
	public GameObject tileFilledTo2WayGO;
	public GameObject tileFilledTo1WayEdgeGO;
	public GameObject tileFilledTo1WayEdgeFlippedGO;

	public override void loadMappings()
	{
		// Runs first, so the base mappings are registered before the filled-tile ones.
		base.loadMappings();

		// /**/ > filled tile
		// X > doesn't matter
		// 0 > nothing of the mentioned types is adjacent
		// A/a > nothing adjacent at all
		// B/b > other tiles adjacent at all (not self)

		/**   **/
		addTileMapping(255, tileFilledGO, Vector3.forward); //all
		/**     //**/
		addTileMapping(95, tileFilledDoubleInnerCornerGO, Vector3.forward); //down and left blocked
		addTileMapping(175, tileFilledDoubleInnerCornerGO, Vector3.right); //down and left blocked
		/** X   //**/
		addTileMapping(206, tileFilledEdgeGO, Vector3.forward); //up
		addTileMapping(103, tileFilledEdgeGO, Vector3.right); //left
		addTileMapping(59, tileFilledEdgeGO, Vector3.back); //down
		addTileMapping(157, tileFilledEdgeGO, Vector3.left); //right
		/**     //X **/
		addTileMapping(191, tileFilledInnerCornerGO, Vector3.forward); //down
		addTileMapping(223, tileFilledInnerCornerGO, Vector3.right); //left
		addTileMapping(239, tileFilledInnerCornerGO, Vector3.back); //up
		addTileMapping(127, tileFilledInnerCornerGO, Vector3.left); //right
		/** B   //aaa**/
		addTileMapping(70, tileFilledOuterCornerGO, Vector3.forward); //down
		addTileMapping(35, tileFilledOuterCornerGO, Vector3.right); //left
		addTileMapping(25, tileFilledOuterCornerGO, Vector3.back); //up
		addTileMapping(140, tileFilledOuterCornerGO, Vector3.left); //right
		/** 000 //XXX**/
		addTileMapping(63, tileFilledTo1WayGO, Vector3.forward); //down
		addTileMapping(159, tileFilledTo1WayGO, Vector3.right); //left
		addTileMapping(207, tileFilledTo1WayGO, Vector3.back); //up
		addTileMapping(111, tileFilledTo1WayGO, Vector3.left); //right
		/** 0X0 //XXX**/
		addTileMapping(47, tileFilledTo2WayGO, Vector3.forward); //down
		addTileMapping(31, tileFilledTo2WayGO, Vector3.right); //left
		addTileMapping(143, tileFilledTo2WayGO, Vector3.back); //up
		addTileMapping(79, tileFilledTo2WayGO, Vector3.left); //right
		/** 0X  //Xb0**/
		addTileMapping(142, tileFilledTo1WayEdgeGO, Vector3.forward); //up
		addTileMapping(71, tileFilledTo1WayEdgeGO, Vector3.right); //left
		addTileMapping(43, tileFilledTo1WayEdgeGO, Vector3.back); //down
		addTileMapping(29, tileFilledTo1WayEdgeGO, Vector3.left); //right
		/** X0  //0bX**/
		addTileMapping(78, tileFilledTo1WayEdgeFlippedGO, Vector3.forward); //up
		addTileMapping(39, tileFilledTo1WayEdgeFlippedGO, Vector3.right); //left
		addTileMapping(27, tileFilledTo1WayEdgeFlippedGO, Vector3.back); //down
		addTileMapping(141, tileFilledTo1WayEdgeFlippedGO, Vector3.left); //right
	}

	void addTile(bool down, bool right, bool up, bool left, bool downLeft, bool downRight, bool upLeft, bool upRight, GameObject go, Vector3 forward)
	{
		int tileIndex = getTileIndex(down, right, up, left, downLeft, downRight, upLeft, upRight);

		addTileMapping(tileIndex, go, forward);
	}

	protected override int sanitizeTileIndex(int tileIndex)
	{
		// Keeps only the low 8 bits, so indices stay in 0..255 and map onto the table. For
		// example, 351 becomes 95.
		return tileIndex & 255;
	}
}
