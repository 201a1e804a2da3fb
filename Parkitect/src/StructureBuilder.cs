/*
 * Snaps structures to the midpoint of whichever of the four edges of the cursor's tile is closest,
 * and faces them with the matching entry of attachmentForwards. It shows no build indicators and
 * plays no spawn animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class StructureBuilder : Builder
{
	/// <summary>
	/// This array is index-aligned with attachmentDirections. Index 0 sits on the tile's back edge
	/// and faces forward, and index 1 sits on the right edge and faces left.
	/// </summary>
	protected static Vector3[] attachmentForwards = new Vector3[]
	{
		Vector3.forward,
		Vector3.left,
		Vector3.back,
		Vector3.right
	};

	protected static Vector3[] attachmentDirections = new Vector3[]
	{
		Vector3.back,
		Vector3.right,
		Vector3.forward,
		Vector3.left
	};

	private const float attachmentOffset = 0.5f;

	protected override void OnEnable()
	{
		base.OnEnable();
		this.onlyBuildOne = false;
		this.acceleration = 0.6f;
		this.drag = 0.2f;
	}

	private int getClosestAttachmentPointIndex(Vector3 position)
	{
		int result = 0;
		float closestDistance = float.MaxValue;
		// Ties keep the lower index, because only a strictly smaller distance replaces the current
		// best.
		for (int i = 0; i < 4; i++)
		{
			float distance = Vector3.Distance(position, this.getAttachmentPosition(position, i));
			if (distance < closestDistance)
			{
				closestDistance = distance;
				result = i;
			}
		}
		return result;
	}

	private Vector3 getTileCenterPosition(Vector3 position)
	{
		// The cast truncates the coordinate, so x = 3.7 gives a centre at 3.5.
		return new Vector3((float)((int)position.x) + 0.5f, this.getRoundedHeight(position.y), (float)((int)position.z) + 0.5f);
	}

	private Vector3 getAttachmentPosition(Vector3 position, int index)
	{
		return this.getTileCenterPosition(position) + attachmentDirections[index] * 0.5f;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		return this.getAttachmentPosition(position, this.getClosestAttachmentPointIndex(position));
	}

	protected override float getGhostOffsetY()
	{
		return 0f;
	}

	protected override void instantiateBuildIndicator()
	{

	}

	protected override void instantiateNoBuildIndicator()
	{

	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		Structure structure = GameObject.Instantiate(builtObjectGO) as Structure;
		structure.transform.position = position;
		structure.transform.forward = forward;
		structure.Initialize();

		yield return structure;
	}

	protected override Vector3 getAutoRotation()
	{
		// The rotation is derived from the ghost's current position, so it always matches the edge
		// chosen for snapping.
		return attachmentForwards[this.getClosestAttachmentPointIndex(this.ghostPos)];
	}

	protected override void startAnimateSpawn(BuildableObject builtObject)
	{ 
	}
}
