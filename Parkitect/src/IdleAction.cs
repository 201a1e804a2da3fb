/*
 * Stops the person and succeeds once a short standing timer has run out.
 */
using UnityEngine;
using BehaviourTree;

public class IdleAction : BehaviourTree.Node
{
	const float coolIdlingTimeNeeded = 2f;
	const float standingTimeAfterIdling = 0.2f;
	const float standingTimePrematurely = 0.33333334f;

	float standingStartTime;
	float standingTimer;
	Person person;
	
	public IdleAction()
	{ }

	public override void initialize(DataContext dataContext)
	{
		person = dataContext.person;

		// The standing start time resets only when the person was moving, so back-to-back idles
		// keep the earlier time.
		if (person.velocity != Vector3.zero) {
			standingStartTime = ParkInfo.ParkTime;
		}

		person.velocity = Vector3.zero;
		person.setAnimationSpeedFromWalkingSpeed(0);
		standingTimer = standingTimeAfterIdling;

		// A person who has been standing for more than 2 s of park time waits about 0.33 s;
		// otherwise they wait 0.2 s.
		if (ParkInfo.ParkTime - standingStartTime > coolIdlingTimeNeeded) {
			standingTimer = standingTimePrematurely;
		}
	}

	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		standingTimer -= deltaTime;
		if (standingTimer > 0) {
			return Node.Result.RUNNING;
		}

		return Node.Result.SUCCESS;
	}
}
