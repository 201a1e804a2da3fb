/*
 * Security guard employee that counts vandals caught, pings the park's patrol-time record with its
 * position on each new block, and keeps a last-visited block table separate from other staff.
 */
using System;

public class Security : Employee
{
	/// <summary>
	/// Saved normally but left out of scenario serialization.
	/// </summary>
	[Serialized, DontSerializeIn(SerializationContext.Context.Scenario)]
	public int vandalsCaught { get; private set; }

	/// <summary>
	/// Animator state hashes are computed once for the BanVandal and LookForVandal states.
	/// </summary>
	[NonSerialized]
	public static readonly int animationBanVandal = UnityEngine.Animator.StringToHash("Base Layer.BanVandal");

	[NonSerialized]
	public static readonly int animationLookForVandal = UnityEngine.Animator.StringToHash("Base Layer.LookForVandal");


	public const float patrolTimeDuration = 165f;

	protected override void setupRequiredBehaviours()
	{
		//Nothing
	}

	protected override void onReachedNewBlock()
	{
		base.onReachedNewBlock();
		
		gameController.park.securityPatrolTimes.ping(currentPosition);
	}

	/// <summary>
	/// Each catch also raises the completed-tasks change, which getCompletedTasksString reports.
	/// </summary>
	public void raiseVandalsCaught()
	{
		vandalsCaught++;
		raiseOnCompletedTasksStatChanged();
	}

	protected override System.Collections.Generic.Dictionary<Block, float> getLastVisitedBlockTimes()
	{
		return GameController.Instance.park.lastVisitedBlockTimesSecurity;
	}
	
	public override string getCompletedTasksString()
	{
		string completedTasks = I18N.GetString("Vandals caught: {0}", TextUtility.formatNumber(vandalsCaught));

		return completedTasks;
	}

	public override float calculateExperienceLevel()
	{
		return UnityEngine.Mathf.Pow(vandalsCaught + trainingUnitsReceived * 10f, tirednessThresholdIsTired) * 0.4f;
	}

	public override float calculateTrainingUnitsRequiredForNextLevel()
	{
		return (UnityEngine.Mathf.Pow((experienceLevel + 1) / 0.4f, 1 / 0.7f) - vandalsCaught - trainingUnitsReceived * 10f) / 10f;
	}

	public override string getJobName()
	{
		return I18N.GetString("Security");
	}
	
	/// <summary>
	/// Plays the whistle at this guard's transform.
	/// </summary>
	public void whistle()
	{
		ScriptableSingleton<SoundAssetManager>.Instance.securityWhistle.playFlat(transform, false);
	}
}
