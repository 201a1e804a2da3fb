/*
 * Sends a mechanic through an attraction exit to its repair box for maintenance. The tree paths to
 * the exit and opens its gate. It then walks to the repair box's repair position and teleports
 * onto it, turns to the box's rotation and runs the maintenance action. Finally it walks to a
 * point just beyond the exit and closes the gate. Initialize stores all these values in the data
 * context and subscribes to the mechanic's repair-box open and close animation events;
 * onChangeAwayFromThisBehaviour removes those handlers.
 */
using UnityEngine;
using UnityEngine.Events;

public class MaintainAttractionBehaviour : ExecuteJobBehaviour
{
	/// <summary>
	/// Taken from the exit chosen in Initialize; the animation event handlers open and close this
	/// box.
	/// </summary>
	private AttractionRepairBox attractionRepairBox;

	public MaintainAttractionBehaviour()
	{
	}

	/// <summary>
	/// The 0.025 walk tolerance brings the mechanic close, and the teleport then places them
	/// exactly on the repair position before they rotate.
	/// </summary>
	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Sequence(new BehaviourTree.Node[]
		{
			new FindBlockPathAction("exitPosition", "path", true),
			new FollowBlockPathAction("path"),
			new OpenAttractionGateAction("exit"),
			new WalkToPositionAction("repairPosition", 0.025f, false),
			new TeleportToPositionAction("repairPosition", true),
			new RotateToQuaternionAction("repairRotation"),
			new MaintainAttractionAction("attraction"),
			new WalkToPositionAction("exitOutsidePosition", 0.025f, false),
			new CloseAttractionGateAction("exit")
		});
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		Exit attractionExitForRepair = (this.job as MaintainAttractionJob).getAttractionExitForRepair();
		this.attractionRepairBox = attractionExitForRepair.attractionRepairBox;
		this.dataContext.set("exit", attractionExitForRepair);
		this.dataContext.set("exitPosition", attractionExitForRepair.centerPosition);
		// Example: an exit centred at (5,0,5) with path direction (1,0,0) gives an outside point
		// at (5.55,0,5).
		this.dataContext.set("exitOutsidePosition", attractionExitForRepair.centerPosition + attractionExitForRepair.getPathDirection() * 0.55f);
		this.dataContext.set("repairPosition", this.attractionRepairBox.repairPosition.transform.position);
		this.dataContext.set("repairRotation", this.attractionRepairBox.repairPosition.transform.rotation);
		this.dataContext.set("attraction", (this.job as MaintainAttractionJob).attraction);
		(this.person as Mechanic).OnAttractionRepairBoxOpenAnimationEvent += new Person.AnimationEventHandler(this.OnAttractionRepairBoxOpen);
		(this.person as Mechanic).OnAttractionRepairBoxCloseAnimationEvent += new Person.AnimationEventHandler(this.OnAttractionRepairBoxClose);
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		// Removes the same handlers added in Initialize, so later animation events no longer reach
		// this instance.
		base.onChangeAwayFromThisBehaviour();
		(this.person as Mechanic).OnAttractionRepairBoxOpenAnimationEvent -= new Person.AnimationEventHandler(this.OnAttractionRepairBoxOpen);
		(this.person as Mechanic).OnAttractionRepairBoxCloseAnimationEvent -= new Person.AnimationEventHandler(this.OnAttractionRepairBoxClose);
	}

	private void OnAttractionRepairBoxOpen()
	{
		// If no box is stored, the event does nothing.
		if (this.attractionRepairBox != null)
		{
			this.attractionRepairBox.open();
		}
	}

	private void OnAttractionRepairBoxClose()
	{
		if (this.attractionRepairBox != null)
		{
			this.attractionRepairBox.close();
		}
	}

	public override PersonStatus getStatus()
	{
		PersonStatus status = base.getStatus();
		status.buttons = new PersonStatusButton[]
		{
			new PersonStatusButton(ScriptableSingleton<UIAssetManager>.Instance.statusbarPanToButtonGO, new UnityAction(this.panToAttraction))
		};
		return status;
	}

	private void panToAttraction()
	{
		// The exit is fetched from the job again here, not taken from the stored box.
		Vector3 centerPosition = (this.job as MaintainAttractionJob).getAttractionExitForRepair().centerPosition;
		this.gameController.cameraController.panTo(centerPosition, false);
	}

	public override bool canUseBakedAnimations()
	{
		return false;
	}

	public override string getDescription()
	{
		return I18N.GetString("Maintaining {0}", new object[]
		{
			(this.job as MaintainAttractionJob).attraction.getCustomizedColorizedName()
		});
	}
}
