/*
 * Searches a zone's land patches for any block the person can reach and writes the first one found
 * into the data context. The search starts at a random patch and wraps around, checking up to 2000
 * patches per run and returning RUNNING between runs. Once every patch has been tried, the person
 * voices a can't-reach thought and the node fails.
 */
using System;
using System.Collections.Generic;
using BehaviourTree;
using UnityEngine;

public class FindReachableBlockInZoneAction : BehaviourTree.Node
{
	Person person;
	private string inZone;
	private string outBlock;

	private Zone targetZone;
	private List<LandPatch> landPatches;
	private int landPatchOffset;
	private int landPatchPosition;

	public FindReachableBlockInZoneAction(string inZone, string outBlock)
	{
		this.inZone = inZone;
		this.outBlock = outBlock;
	}
	
	public override void initialize(DataContext dataContext)
	{
		base.initialize(dataContext);
		person = dataContext.person;
		targetZone = dataContext.get<Zone>(inZone);
		landPatches = targetZone.getLandPatches();

		landPatchPosition = -1;
		// With 10 patches and an offset of 7, the visiting order is 7, 8, 9, 0, ... 6.
		landPatchOffset = RandomGenerator.Range(0, landPatches.Count);
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		// The limit counts patches visited per run; each patch may hold several blocks.
		const int maxBlocksCheckedPerTick = 2000;
		for (int i = 0; i < maxBlocksCheckedPerTick; i++) {
			landPatchPosition++;
			// This check comes before the modulo. A zone with no patches therefore fails on the
			// first step instead of dividing by zero.
			if (landPatchPosition >= landPatches.Count) {
				person.think(new Thought(GlobalStrings.getCantReachString(targetZone.Name), Thought.Emotion.NEUTRAL, GameController.Instance.park));
				return Node.Result.FAILED;
			}
			int landPatchIndex = (landPatchOffset + landPatchPosition) % landPatches.Count;
			var currentLandPatch = landPatches[landPatchIndex];
			var blocks = GameController.Instance.park.blockRegistry.getObjects(currentLandPatch.x, currentLandPatch.z);
			foreach (Block block in blocks)
			{
				if (ConnectivityMapper.Instance.canReach(person, person.cachedTransform.position, block.centerPosition)) {
					dataContext.set(outBlock, block);
					return Node.Result.SUCCESS;
				}
			}
		}

		return Node.Result.RUNNING;
	}
}
