/*
 * An employee that sweeps paths, empties trash bins and cleans shops, with a flag to switch each
 * task. It counts completed tasks for statistics and experience. It also manages a broom tool in
 * the hand named by the broom asset and removes it when it switches to a behaviour other than
 * roaming or sweeping. OnBroomDownEvent passes an animation event on to its subscribers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Janitor : Employee {

	/// <summary>
	/// The animator hashes are computed once and shared by every janitor.
	/// </summary>
	[NonSerialized]
	public static readonly int animationSweepPath = Animator.StringToHash("Base Layer.SweepPath");
	[NonSerialized]
	public static readonly int animationParamIsSweepingPath = Animator.StringToHash("IsSweepingPath");

	/// <summary>
	/// The task counters are saved with the game but left out of scenario saves.
	/// </summary>
	[Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
	public int footpathsSwept { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int toiletsScrubbed { get; private set; }

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int trashBinsEmptied { get; private set; }


	/// <summary>
	/// Task switches, each on by default.
	/// </summary>
	[Serialized]
	public bool taskSweepPaths = true;

	[Serialized]
	public bool taskCleanShops = true;

	[Serialized]
	public bool taskEmptyTrashBins = true;

	protected override void setupRequiredBehaviours() {
		getBehaviour<EmptyTrashBinBehaviour>();
		getBehaviour<SweepPathBehaviour>();
		getBehaviour<CleanShopBehaviour>();
	}

	public override void changeBehaviour(PersonBehaviour newBehaviour, bool isDeserialized=false) {

		// The check runs before the base switch, so removal of the broom is queued before the new
		// behaviour is set.
		if(rightHand.ItemInHand is ToolItem) {
			Type t = newBehaviour.GetType();
			if(!(t == typeof(RoamingBehaviour) || t == typeof(SweepPathBehaviour))) {
				disableBroom();
			}
		}

		base.changeBehaviour(newBehaviour, isDeserialized);
	}

	public void enableBroom() {
		// A broom is only spawned when that hand does not already hold a tool, so repeated calls
		// do not stack brooms.
		if(!(getHandForSide( ScriptableSingleton<AssetManager>.Instance.broomGO.handSide ).ItemInHand is ToolItem)) {
			ExecuteOnMainThread.add<ActionSpawnItemIntoHand>().set(this, ScriptableSingleton<AssetManager>.Instance.broomGO);
		}
	}

	public void disableBroom() {
		if(getHandForSide( ScriptableSingleton<AssetManager>.Instance.broomGO.handSide ).ItemInHand is ToolItem) {
			ExecuteOnMainThread.add<ActionRemoveItemFromHand>().set( getHandForSide(ScriptableSingleton<AssetManager>.Instance.broomGO.handSide) );
		}
	}
	
	public void raiseFootpathsSwept() {
		footpathsSwept++;
		raiseOnCompletedTasksStatChanged();
	}
	
	public void raiseToiletsScrubbed() {
		toiletsScrubbed++;
		raiseOnCompletedTasksStatChanged();
	}
	
	public void raiseTrashBinsEmptied() {
		trashBinsEmptied++;
		raiseOnCompletedTasksStatChanged();
	}


	public event Person.AnimationEventHandler OnBroomDownAnimationEvent;
	public void OnBroomDownEvent() {
		// The event is null when nothing is subscribed.
		if(OnBroomDownAnimationEvent != null) {
			OnBroomDownAnimationEvent();
		}
	}

	protected override Dictionary<Block, float> getLastVisitedBlockTimes() {
		return GameController.Instance.park.lastVisitedBlockTimesJanitor;
	}

	public override RectTransform getTasksUIPanel() {
        return UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.tasksJanitorPanelGO) as RectTransform;
	}

	public override string getCompletedTasksString () {
		string msg = I18N.GetString("Footpaths swept: {0}", TextUtility.formatNumber(footpathsSwept) );
		msg += '\n' + I18N.GetString("Trash bins emptied: {0}", TextUtility.formatNumber(trashBinsEmptied) );
		msg += '\n' + I18N.GetString("Toilets scrubbed: {0}", TextUtility.formatNumber(toiletsScrubbed) );
		return msg;
	}
	
	public override float calculateExperienceLevel() {
		// A swept footpath counts as one tenth of an emptied bin or a scrubbed toilet, and each
		// training unit counts as ten.
		return Mathf.Pow(footpathsSwept * 0.1f + trashBinsEmptied + toiletsScrubbed + trainingUnitsReceived * 10f, tirednessThresholdIsTired) * 0.4f;
	}
	
	public override float calculateTrainingUnitsRequiredForNextLevel() {
		// This inverts the level formula with exponent 0.7. At experienceLevel 3 the needed total
		// is (4 / 0.4)^(1/0.7) ≈ 26.8, so with only 20 bins emptied it gives (26.8 − 20) / 10 ≈
		// 0.68 training units.
		return (Mathf.Pow((experienceLevel+1) / 0.4f, 1f/0.7f) - footpathsSwept * 0.1f - trashBinsEmptied - toiletsScrubbed-trainingUnitsReceived*10f) / 10f;
	}

	public override string getJobName() {
		return I18N.GetString("Janitor");
	}
	
}
