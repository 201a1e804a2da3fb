/*
 * Sends a mechanic along the same gate and repair-box route as maintenance, but runs the repair
 * action. The tree paths to the attraction exit and opens the gate. It then walks to within 0.025
 * of the repair position, teleports onto it and faces its rotation. After repairing, it walks to
 * just past the exit and closes the gate. Initialize fills the data context from the job's chosen
 * exit and subscribes to the mechanic's repair-box grabbed animation event, which starts the box's
 * repair animation; onChangeAwayFromThisBehaviour removes that handler.
 */
using UnityEngine;
using UnityEngine.Events;

public class RepairAttractionBehaviour : ExecuteJobBehaviour
{
	/// <summary>
	/// Taken from the exit in Initialize; used by the grabbed event handler and the pan button.
	/// </summary>
	private AttractionRepairBox attractionRepairBox;

	public RepairAttractionBehaviour()
	{
	}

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
			new RepairAttractionAction("attraction"),
			new WalkToPositionAction("exitOutsidePosition", 0.025f, false),
			new CloseAttractionGateAction("exit")
		});
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		Exit attractionExitForRepair = (this.job as RepairAttractionJob).getAttractionExitForRepair();
		this.attractionRepairBox = attractionExitForRepair.attractionRepairBox;
		this.dataContext.set("exit", attractionExitForRepair);
		this.dataContext.set("exitPosition", attractionExitForRepair.centerPosition);
		// The end point lies 0.55 along the exit's path direction from its centre, which is where
		// the mechanic stands before the gate-closing step.
		this.dataContext.set("exitOutsidePosition", attractionExitForRepair.centerPosition + attractionExitForRepair.getPathDirection() * 0.55f);
		this.dataContext.set("repairPosition", this.attractionRepairBox.repairPosition.transform.position);
		this.dataContext.set("repairRotation", this.attractionRepairBox.repairPosition.transform.rotation);
		this.dataContext.set("attraction", (this.job as RepairAttractionJob).attraction);
		(this.person as Mechanic).OnAttractionRepairBoxGrabbedAnimationEvent += new Person.AnimationEventHandler(this.OnAttractionRepairBoxGrabbed);
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		(this.person as Mechanic).OnAttractionRepairBoxGrabbedAnimationEvent -= new Person.AnimationEventHandler(this.OnAttractionRepairBoxGrabbed);
	}

	private void OnAttractionRepairBoxGrabbed()
	{
		if (this.attractionRepairBox != null)
		{
			this.attractionRepairBox.animateRepair();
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
		// Unlike maintenance, the camera pans to the repair box itself rather than to the exit
		// centre.
		Vector3 position = this.attractionRepairBox.transform.position;
		this.gameController.cameraController.panTo(position, false);
	}

	public override bool canUseBakedAnimations()
	{
		return false;
	}

	public override string getDescription()
	{
		return I18N.GetString("Repairing {0}", new object[]
		{
			(this.job as RepairAttractionJob).attraction.getCustomizedColorizedName()
		});
	}
}
