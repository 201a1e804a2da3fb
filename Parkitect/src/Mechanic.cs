/*
 * Employee that repairs and maintains rides and repairs vandalized path objects, showing a wrench
 * while working. Each behaviour change decides whether the wrench is spawned or removed, and both
 * are handed to ExecuteOnMainThread. Completed jobs are counted and feed a level formula, a
 * training-unit estimate and a stats text. Public forwarding methods raise the animation-related
 * events to their subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Mechanic : Employee {
	/// <summary>
	/// Static, and overwritten by each instance's Awake with its own animator's layer lookup.
	/// </summary>
	[NonSerialized] public static int animationLayerIndexOneOffAnimations;
	/// <summary>
	/// Hashes are computed once for the type and used for Animator parameter and state lookups.
	/// </summary>
	[NonSerialized] public static readonly int animationTriggerRepairAttraction = Animator.StringToHash("TriggerRepairAttraction");
	[NonSerialized] public static readonly int animationTriggerMaintainAttraction = Animator.StringToHash("TriggerMaintainAttraction");
	[NonSerialized] public static readonly int animationIsMaintainingAttraction = Animator.StringToHash("IsMaintainingAttraction");
	[NonSerialized] public static readonly int animationRepairingAttraction = Animator.StringToHash("One-Off Animations Layer.RepairingAttraction");
	[NonSerialized] public static readonly int animationRepairingPathAttachment = Animator.StringToHash("One-Off Animations Layer.RepairingPathAttachment");
	[NonSerialized] public static readonly int animationTagMaintainingAttraction = Animator.StringToHash("MaintainingAttraction");

	[Serialized] public bool taskRepairRides = true;
	[Serialized] public bool taskMaintainRides = true;
	[Serialized] public bool taskRepairVandalism = true;
	/// <summary>
	/// These counters are left out of scenario serialization and are only written inside this
	/// class.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int ridesRepaired {get; private set;}
	[Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int ridesMaintained {get; private set;}
	[Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public int pathAttachmentsRepaired {get; private set;}

	public event AnimationEventHandler OnAttractionRepairBoxGrabbedAnimationEvent;
	public event AnimationEventHandler OnAttractionRepairBoxCloseAnimationEvent;
	public event AnimationEventHandler OnAttractionRepairBoxOpenAnimationEvent;
	public event AnimationEventHandler OnFixAnimationEvent;

	protected override void Awake() {
		base.Awake();

		animationLayerIndexOneOffAnimations = animator.GetLayerIndex("One-Off Animations Layer");
	}

	public override void Initialize() {
		base.Initialize();
		enableWrench();
	}

	public void OnAttractionRepairBoxGrabbed() {
		// The null check avoids invoking an event that nobody subscribed to.
		if (OnAttractionRepairBoxGrabbedAnimationEvent != null)
			OnAttractionRepairBoxGrabbedAnimationEvent();
	}

	public void OnAttractionRepairBoxClose() {
		if (OnAttractionRepairBoxCloseAnimationEvent != null)
			OnAttractionRepairBoxCloseAnimationEvent();
	}

	public void OnAttractionRepairBoxOpen() {
		if (OnAttractionRepairBoxOpenAnimationEvent != null)
			OnAttractionRepairBoxOpenAnimationEvent();
	}

	public void OnFixEvent() {
		if (OnFixAnimationEvent != null)
			OnFixAnimationEvent();
	}

	protected override void setupRequiredBehaviours() {
		// Called only for its effect; the returned behaviour is not kept.
		getBehaviour<RepairVandalizedPathAttachmentBehaviour>();
	}

	public override void changeBehaviour(PersonBehaviour newBehaviour, bool isDeserialized = false) {
		Type newBehaviourType = newBehaviour.GetType();
		// Types are matched exactly, so subclasses of these behaviours fall through to the else
		// branch. Roaming leaves the wrench as it is, so a mechanic roaming between jobs keeps it;
		// any other behaviour removes it.
		if (newBehaviourType == typeof(RepairAttractionBehaviour)
				|| newBehaviourType == typeof(MaintainAttractionBehaviour)
				|| newBehaviourType == typeof(RepairVandalizedPathAttachmentBehaviour)) {
			enableWrench();
		} else if (newBehaviourType != typeof(RoamingBehaviour)) {
			disableWrench();
		}
		base.changeBehaviour(newBehaviour, isDeserialized);
	}

	public void enableWrench() {
		// Any ToolItem already in the wrench's hand counts as holding it.
		if (!(getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide).ItemInHand is ToolItem)) {
			ExecuteOnMainThread.add<ActionSpawnItemIntoHand>().set(this, ScriptableSingleton<AssetManager>.Instance.wrenchGO);
		}
	}

	public void disableWrench() {
		if (getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide).ItemInHand is ToolItem) {
			ExecuteOnMainThread.add<ActionRemoveItemFromHand>().set(getHandForSide(ScriptableSingleton<AssetManager>.Instance.wrenchGO.handSide));
		}
	}

	public void raiseRidesMaintained() {
		ridesMaintained++;
		// Each counter increase notifies listeners of the completed-task stats.
		raiseOnCompletedTasksStatChanged();
	}

	public void raiseRidesRepaired() {
		ridesRepaired++;
		raiseOnCompletedTasksStatChanged();
	}

	public void raisePathAttachmentsRepaired() {
		pathAttachmentsRepaired++;
		raiseOnCompletedTasksStatChanged();
	}

	protected override Dictionary<Block, float> getLastVisitedBlockTimes() {
		// One dictionary on the park, shared by all mechanics rather than held per instance.
		return GameController.Instance.park.lastVisitedBlockTimesMechanic;
	}

	public override RectTransform getTasksUIPanel() {
		// Creates a new panel on every call; the caller owns the instance.
		return UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.tasksMechanicPanelGO);
	}

	public override string getCompletedTasksString() {
		string statsString = I18N.GetString("Rides repaired: {0}", TextUtility.formatNumber(ridesRepaired)); //i18n
		statsString += '\n'+I18N.GetString("Rides maintained: {0}", TextUtility.formatNumber(ridesMaintained)); //i18n
		statsString += '\n'+I18N.GetString("Vandalized objects repaired: {0}", TextUtility.formatNumber(pathAttachmentsRepaired)); //i18n
		return statsString;
	}

	public override float calculateExperienceLevel() {
		// Weights are repair 1.5, maintenance 1, path object 0.1 and training unit 15. Two
		// repairs, three maintenances and ten path objects with no training sum to 7, which is
		// raised to tirednessThresholdIsTired and scaled by 0.2.
		return Mathf.Pow(ridesRepaired * 1.5f + ridesMaintained + pathAttachmentsRepaired * 0.1f + trainingUnitsReceived * 15f,
				tirednessThresholdIsTired) * 0.2f;
	}

	public override float calculateTrainingUnitsRequiredForNextLevel() {
		// At experienceLevel 1, (2/0.2)^1.4285715 is about 26.8. Minus the weighted sum 7 that
		// leaves 19.8, and at 15 per training unit it needs about 1.32 units.
		return (Mathf.Pow((experienceLevel+1) / 0.2f, 1.4285715f) - ridesRepaired * 1.5f - ridesMaintained
				- pathAttachmentsRepaired * 0.1f - trainingUnitsReceived * 15f) / 15f;
	}

	public override string getJobName() {
		return I18N.GetString("Mechanic"); //i18n
	}
}
