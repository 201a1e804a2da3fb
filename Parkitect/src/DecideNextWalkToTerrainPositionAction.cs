/*
 * For a person on bare terrain rather than a block, picks a random target point on the current
 * land patch or on a random suitable neighbour and writes it into the data context. A neighbour
 * qualifies when it has the same park membership, no water, no block other than a Path, and
 * matching corner heights along the shared side. A person already on a block fails the node; one
 * with no terrain underneath is killed through a main-thread action.
 */
using System;
using UnityEngine;
using BehaviourTree;

public class DecideNextWalkToTerrainPositionAction : BehaviourTree.Node
{
	/// <summary>
	/// Random X and Z offsets are drawn from 0.1 to 0.9, keeping the target 0.1 away from the patch
	/// edges.
	/// </summary>
	private const float walkingRange = 0.1f;
	
	Person person;
	private string outPosition;
	
	LandPatch[] possibleLandPatches = new LandPatch[4];
	
	public DecideNextWalkToTerrainPositionAction(string outPosition)
	{
		this.outPosition = outPosition;
	}
	
	public override void initialize(DataContext dataContext)
	{
		person = dataContext.person;
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		if (person.currentBlock != null) {
			return Node.Result.FAILED;
		}

		var currentLandPatch = dataContext.gameController.park.getTerrain(person.cachedTransform.position);

		if (currentLandPatch == null) {
			ExecuteOnMainThread.add<ActionSMBKill>().set(person);
			return Node.Result.FAILED;
		}

		int possibileLandPatchesCount = 0;
		foreach (var adjacent in currentLandPatch.getAdjacent()) {
			var adjacentLandPatch = adjacent.landPatch;
			if (currentLandPatch.BelongsToPark != adjacentLandPatch.BelongsToPark) {
				continue;
			}

			if (adjacentLandPatch.hasWater()) {
				continue;
			}

			var block = dataContext.gameController.park.blockData.getBlock(adjacentLandPatch.CenterPosition);
			if (block != null && !(block is Path)) {
				continue;
			}

			int side = adjacent.side;
			// Compares h[side] and h[side+1] with the neighbour's h[side-1] and h[side+2], all
			// modulo 4. For example, side 3 compares 3 with 2 and 0 with 1.
			int sideNext = (adjacent.side + 1) % 4;
			var sidePrevious = side - 1;
			if (sidePrevious < 0) {
				sidePrevious += 4;
			}
			var sideNextNext = (sideNext + 1) % 4;
			if (currentLandPatch.h[side] != adjacentLandPatch.h[sidePrevious] || currentLandPatch.h[sideNext] != adjacentLandPatch.h[sideNextNext]) {
				continue;
			}

			// The buffer has four slots, one for each side, which is enough for every adjacent
			// patch.
			possibleLandPatches[possibileLandPatchesCount] = adjacentLandPatch;
			possibileLandPatchesCount++;
		}

		// If no neighbour qualifies, the person picks a point on the patch they are already on.
		LandPatch newLandPatch = currentLandPatch;
		if (possibileLandPatchesCount > 0) {
			newLandPatch = possibleLandPatches[RandomGenerator.Range(0, possibileLandPatchesCount)];
		}

		Vector3 target = new Vector3(newLandPatch.x, 0, newLandPatch.z);
		target.x += RandomGenerator.Range(walkingRange, 1 - walkingRange);
		target.z += RandomGenerator.Range(walkingRange, 1 - walkingRange);
		target = newLandPatch.getPoint(target);
		
		dataContext.set(outPosition, target);
		
		return Node.Result.SUCCESS;
	}
}
