/*
 * A behaviour-tree node that has a person either ban a guest or look around for one, then waits
 * for that animation to end before acting. initialize reads the guest from the data context and
 * checks the distance. It queues the matching animation and a wait action on the main thread. run
 * polls that wait action, hands it back, and bans the guest only if the range check in initialize
 * passed.
 */
using BehaviourTree;
using UnityEngine;

public class BanVandalAction : BehaviourTree.Node {
	private string inVandal;
	private Person person;
	private Guest vandal;
	private float goalRange;
	private bool canBan;
	private bool startedAnimation;
	private int animation;
	private ResultActionWaitForAnimatorNotInOrTransitioningToState waitForAnimationEnd;

	public BanVandalAction(string inVandal, float goalRange)
	{
		this.inVandal = inVandal;
		this.goalRange = goalRange;
	}

	public override void initialize(DataContext dataContext)
	{
		base.initialize(dataContext);
		vandal = dataContext.get<Guest>(inVandal);
		person = dataContext.person;
		startedAnimation = false;
		// The range check happens once here and is not repeated in run, so a guest who walks away
		// during the animation is still banned.
		canBan = vandal != null && Vector3.Distance(vandal.currentPosition, person.currentPosition) < goalRange;
		if (canBan) {
			animation = Security.animationBanVandal;
		} else {
			animation = Security.animationLookForVandal;
		}
		ExecuteOnMainThread.add<ActionAnimatorPlay>().set(person.animator, animation);
		person.setAnimationSpeedFromWalkingSpeed(0f);

		waitForAnimationEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToState>();
		waitForAnimationEnd.set(person.animator, Person.animationLayerIndexBase, animation, 0.5f);
	}

	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		if (!waitForAnimationEnd.hasResult) {
			return Result.RUNNING;
		}
		// The wait action is handed back as soon as it has a result, and the field is cleared.
		ExecuteOnMainThread.returnActionInstance(waitForAnimationEnd);
		waitForAnimationEnd = null;

		if (!canBan || vandal == null) {
			return Node.Result.FAILED;
		}

		vandal.setIsBanned(true, true);

		// Only Security staff raise the caught event; any other person type still bans the guest.
		var security = person as Security;
		if (security != null) {
			security.raiseVandalsCaught();
		}

		return Node.Result.SUCCESS;
	}
}
