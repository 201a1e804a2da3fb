/// <summary>
/// Plays an entertainer's entertaining animation in place and entertains nearby guests once per
/// start. Initialize stops the entertainer, starts the animation, and queues a main-thread wait
/// that reports when the animator leaves that state. It also entertains each guest in range whose
/// last entertainment was at least 120 park time ago. tick polls the wait and switches to roaming
/// once it has a result.
/// </summary>
public class EntertainBehaviour : PersonBehaviour
{
	private const float entertainCooldown = 120f;

	private ResultActionWaitForAnimatorNotInOrTransitioningToState waitForEntertainEnd;

	public EntertainBehaviour()
	{
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		Entertainer entertainer = this.person as Entertainer;
		ExecuteOnMainThread.add<ActionAnimatorPlay>().set(this.person.animator, Entertainer.animationEntertaining);
		entertainer.velocity = UnityEngine.Vector3.zero;
		entertainer.setAnimationSpeedFromWalkingSpeed(0f);
		this.waitForEntertainEnd = ExecuteOnMainThread.add<ResultActionWaitForAnimatorNotInOrTransitioningToState>();
		this.waitForEntertainEnd.set(this.person.animator, Person.animationLayerIndexBase, Entertainer.animationEntertaining, 0.5f);
		if (this.person.isVisible)
		{
			ExecuteOnMainThread.add<ActionPlaySoundFlat>().set(ScriptableSingleton<SoundAssetManager>.Instance.entertainerWave, this.person.cachedTransform.linkedTransform, false);
		}
		// Non-guest persons in the range list are skipped.
		for (int i = 0; i < entertainer.guestsWithinEntertainRangeList.Count; i++)
		{
			Guest guest = entertainer.guestsWithinEntertainRangeList[i] as Guest;
			if (!(guest == null))
			{
				// Example: a guest last entertained at 100 is entertained again only once ParkTime
				// reaches 220.
				if (guest.lastEntertainedTime + 120f <= ParkInfo.ParkTime)
				{
					guest.entertain(entertainer);
					entertainer.raiseGuestsEntertained();
				}
			}
		}
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		if (!this.waitForEntertainEnd.hasResult)
		{
			return;
		}
		// The finished wait is handed back through returnActionInstance and the field is cleared
		// before the behaviour changes.
		ExecuteOnMainThread.returnActionInstance(this.waitForEntertainEnd);
		this.waitForEntertainEnd = null;
		this.person.instantlyChangeBehaviour<RoamingBehaviour>();
	}

	public override string getDescription()
	{
		return I18N.GetString("Entertaining");
	}
}
