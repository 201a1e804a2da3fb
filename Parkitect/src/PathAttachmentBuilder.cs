/*
 * Places path attachments on the edges of paths. makeValidBuildPosition looks for the nearest
 * attachment point of the path block under the cursor and snaps to it within one unit, storing
 * pathAttachmentPoint, snappedToAttachmentPoint and pathBeneathMouse; canBuildAt, getAutoRotation
 * and build read that state. Holding the "BuildingChangeHeight" key turns on multiBuild. In that
 * mode the ghost becomes a container with one preview per attachment point of the path under the
 * mouse, and a build yields one attachment per point. The ghost is rebuilt whenever the mode
 * toggles, or, in multi mode, when the path under the cursor changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Parkitect.UI;

public class PathAttachmentBuilder : Builder
{
	private const float snapToDistance = 1f;
	/// <summary>
	/// The last point snapped to. It is not cleared when snapping fails, so it still holds the
	/// previous point.
	/// </summary>
	private Path.PathAttachmentPoint pathAttachmentPoint;
	private bool snappedToAttachmentPoint;
	private bool multiBuild;
	/// <summary>
	/// Set whenever the cursor is over a path block at a valid build position. It is not reset when
	/// the cursor leaves, so it keeps the last such path.
	/// </summary>
	private Path pathBeneathMouse;
	/// <summary>
	/// The path the current multi-build ghost was made for. It is compared with pathBeneathMouse to
	/// decide whether the ghost needs rebuilding.
	/// </summary>
	private Path pathBeneathMouseUsedByGhost;
	private PathAttachment pathAttachment;
	public GameObject buildIndicatorGO;

	/// <summary>
	/// Empty override: dragging places nothing extra.
	/// </summary>
	protected override void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
	{
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		onlyBuildOne = false;
		clickDragThreshold = 0f;
		acceleration = 0.6f;
		drag = 0.1f;
	}

	protected override void instantiateBuildableObjectPreview()
	{
		// Single mode, or no path found yet, uses the inherited single ghost.
		if(!multiBuild || pathBeneathMouse == null)
		{
			base.instantiateBuildableObjectPreview();
		}
		else 
		{
			this.pathBeneathMouseUsedByGhost = pathBeneathMouse;
			Vector3 position = Vector3.zero;
			// The old ghost's position is carried over so the new group appears where the previous
			// ghost was.
			if(ghost != null)
			{
				position = ghost.transform.position;
			}
			// The ghost here is a bare container with a fixed forward, because each child below is
			// oriented to its own attachment side.
			ghost = new GameObject("GhostB");
			ghost.transform.position = position;
			forward = Vector3.forward;
			ghost.transform.forward = forward;
			ghostForwardRotation = Quaternion.LookRotation(forward);
			
			foreach(Path.PathAttachmentPoint attachPoints in pathBeneathMouse.getAttachmentPoints(pathAttachment))
			{
				BuildableObject buildableObject = GameObject.Instantiate(builtObjectGO) as BuildableObject;
				buildableObject.transform.parent = ghost.transform;
				// Each child faces its side's attachment forward, multiplied by the attachment's
				// facing direction.
				buildableObject.transform.forward = pathBeneathMouse.getAttachmentForward(attachPoints.side) * pathAttachment.getFacingDirection();
				buildableObject.transform.localPosition = pathBeneathMouse.getAttachmentLocalPosition(attachPoints.side);
				// These previews use the default layer, give no refund, are not saved, and are
				// marked as previews. They are collected in actualBuiltObjects.
				buildableObject.gameObject.layer = LayerMasks.ID_DEFAULT;
				buildableObject.canBeRefunded = false;
				buildableObject.dontSerialize = true;
				buildableObject.isPreview = true;
				buildableObject.Initialize();
				actualBuiltObjects.Add(buildableObject);
			}

			ghostChanged = true;
		}
	}
	protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
	{
		base.onNewGhostInstantiated(buildableObjectInstance);
		pathAttachment = buildableObjectInstance as PathAttachment;
	}
	protected override bool canChangeHeight()
	{
		return false;
	}
	protected override bool canManuallyRotate()
	{
		return false;
	}

	protected override void Update()
	{
		// Nothing happens unless this builder is the active mouse tool.
		if (!gameController.isActiveMouseTool(this))
		{
			return;
		}

		// Pressing the key enters multi mode and releasing it leaves, and the ghost is rebuilt
		// each time so it matches the mode before base.Update runs.
		if (InputManager.getKeyDown("BuildingChangeHeight"))
		{
			multiBuild = true;
			instantiateGhost();
		}
		else if (InputManager.getKeyUp("BuildingChangeHeight"))
		{
			multiBuild = false;
			instantiateGhost();
		}

		// Draws a debug line from the snapped path's centre along its attachment forward.
		if (pathAttachmentPoint.path != null)
		{
			Debug.DrawLine(pathAttachmentPoint.path.centerPosition,
				pathAttachmentPoint.path.centerPosition + pathAttachmentPoint.path.getAttachmentForward(pathAttachmentPoint.side));
		}

		base.Update();
	}

	protected override void onGhostTargetPositionChanged()
	{
		base.onGhostTargetPositionChanged();
		// In multi mode the group ghost belongs to one specific path, so moving onto another path
		// rebuilds it.
		if (multiBuild && pathBeneathMouseUsedByGhost != pathBeneathMouse)
		{
			instantiateGhost();
		}
	}

	protected override float getShakeAmount(BuildableObject builtObjectInstance)
	{
		return 0.005f;
	}

	protected override IEnumerable<BuildableObject> build(Vector3 position)
	{
		// The position argument is not used in either branch. Each instance is only oriented and
		// handed to attachToPath.
		if(!this.multiBuild || this.pathBeneathMouse == null)
		{
			PathAttachment pathAttachmentInstance = GameObject.Instantiate(builtObjectGO) as PathAttachment;
			pathAttachmentInstance.transform.forward = this.pathAttachmentPoint.path.getAttachmentForward(this.pathAttachmentPoint.side) * pathAttachmentInstance.getFacingDirection();
			pathAttachmentInstance.attachToPath(this.pathAttachmentPoint.path);
			pathAttachmentInstance.Initialize();
			yield return pathAttachmentInstance;
		}
		else
		{
			// One attachment is yielded per attachment point of the path under the mouse.
			foreach(Path.PathAttachmentPoint attachmentPoint in this.pathBeneathMouse.getAttachmentPoints(pathAttachment))
			{
				PathAttachment pathAttachmentInstance = GameObject.Instantiate(builtObjectGO) as PathAttachment;
				pathAttachmentInstance.transform.forward = this.pathBeneathMouse.getAttachmentForward(attachmentPoint.side) * pathAttachmentInstance.getFacingDirection();
				pathAttachmentInstance.attachToPath(this.pathBeneathMouse);
				pathAttachmentInstance.Initialize();
				yield return pathAttachmentInstance;
			}
		}
	}

	protected override void instantiateBuildIndicator()
	{
		// Only PathTextSign gets a build indicator; all other attachments show none.
		if (this.builtObjectGO is PathTextSign)
		{
			this.buildIndicator = GameObject.Instantiate(this.buildIndicatorGO);
			this.buildIndicator.transform.parent = base.transform;
		}
	}

	protected override void instantiateNoBuildIndicator()
	{
	}

	protected override BuildableObject.CanBuild canBuildAt()
	{
		BuildableObject.CanBuild canBuild = base.canBuildAt();
		if (!canBuild.result)
		{
			return canBuild;
		}
		else if (!this.snappedToAttachmentPoint)
		{
			canBuild.result = false;
			canBuild.message = I18N.GetString("This has to be placed on the edge of a path.");
			return canBuild;
		}
		return canBuild;
	}

	protected override Vector3 makeValidBuildPosition(Vector3 position)
	{
		Block blockAtWorldPosition = this.gameController.park.blockData.getBlock(position);
		// 100 acts as "nothing found". If the block is not a path, or its centre is not a valid
		// build position, the value stays 100 and no snap happens.
		float max_distance = 100f;
		Path.PathAttachmentPoint pathAttachmentPointResult = new Path.PathAttachmentPoint();

		if (blockAtWorldPosition != null && blockAtWorldPosition is Path)
		{
			Path pathInBlock = (Path)blockAtWorldPosition;

			if (gameController.park.isValidBuildPosition(pathInBlock.centerPosition))
			{
				foreach (Path.PathAttachmentPoint data in pathInBlock.getAttachmentPoints(this.pathAttachment))
				{
					float distance = (position - data.path.getAttachmentWorldPosition(data.side)).magnitude;

					if (distance < max_distance)
					{
						pathAttachmentPointResult = data;
						max_distance = distance;
					}
				}
				pathBeneathMouse = pathInBlock;
			}
		}

		// The snap only happens within one unit: a point 0.4 away snaps, while one 1.2 away leaves
		// the raw position. Multi mode returns the path centre so the whole group sits on the
		// path.
		if (max_distance < 1f)
		{
			pathAttachmentPoint = pathAttachmentPointResult;
			snappedToAttachmentPoint = true;

			if (multiBuild)
			{
				return pathAttachmentPoint.path.centerPosition;
			}
			return pathAttachmentPoint.path.getAttachmentWorldPosition(pathAttachmentPoint.side);
		}

		snappedToAttachmentPoint = false;
		return position;
	}

	protected override Vector3 getAutoRotation()
	{
		if(multiBuild)
		{
			// Multi mode also forces the container ghost to a fixed forward, matching the
			// per-child orientation set when it was built.
			ghost.transform.forward = Vector3.forward;
			return Vector3.forward;
		}
		else 
		{
			if (snappedToAttachmentPoint)
			{
				return pathAttachmentPoint.path.getAttachmentForward(pathAttachmentPoint.side) * this.pathAttachment.getFacingDirection();
			}

		}
		// Zero is returned when nothing is snapped.
		return Vector3.zero;
	}
	protected override void startAnimateSpawn(BuildableObject builtObject)
	{
		base.startAnimateSpawn(builtObject);
		// The wiggle animator is added only once the object reports it has started. The delegate
		// captures builtObject.
		builtObject.OnStarted += delegate ()
		{
			builtObject.gameObject.AddComponent<ForwardWiggleAnimator>();
		};
	}
}
