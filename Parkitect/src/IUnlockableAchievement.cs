/*
 * Serializable achievement bound to a controller, with initialize and deInitialize steps.
 */
using UnityEngine;

public interface IUnlockableAchievement : ISerialized
{
	AchievementController achievementController { get; set; }
	string name { get; }

	void initialize();
	void deInitialize();
}
