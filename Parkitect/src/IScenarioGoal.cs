/*
 * Contract for a scenario goal that can be serialized, edited and compared, reports completion and
 * progress, can be marked optional, and holds a reward list whose changes raise OnRewardsChanged.
 */
using System;
using System.Collections.Generic;

public interface IScenarioGoal : ISerialized, IEditable, IComparable
{
	string description{ get; }
	string editorName{ get; }

	bool isCompleted{ get; }
	/// <summary>
	/// canStillBeCompleted is separate from isCompleted, so an unfinished goal can be told apart
	/// from one that can no longer be met.
	/// </summary>
	bool canStillBeCompleted{ get; }

	string progressText{ get; }
	float progress{ get; }

	bool isOptional { get; set; }
	bool hasReceivedRewards { get; }

	bool showNotificationForParkGoal { get; }

	void reward();
	List<IScenarioGoalReward> rewards { get; }

	void initialize();

	void addReward( IScenarioGoalReward reward );
	void removeReward( IScenarioGoalReward reward );

	event ScenarioGoal.OnRewardsChangedHandler OnRewardsChanged;
}
