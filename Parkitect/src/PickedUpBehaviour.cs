/*
 * Freezes a person while they are held. Initialize stops movement, clears the long-term plan,
 * resets pathfinding and other animation triggers, and plays the picked-up animation. On leaving,
 * the person crossfades to standing and sometimes says a confused line.
 */
using UnityEngine;

public class PickedUpBehaviour : PersonBehaviour
{
	/// <summary>
	/// The phrases are translated once per instance, when the behaviour object is constructed.
	/// </summary>
	private string[] randomDropPhrases = new string[]
	{
		I18N.GetString("Huh?!"),
		I18N.GetString("How did I get here...?"),
		I18N.GetString("Where am I?"),
		I18N.GetString("That was weird...")
	};

	public PickedUpBehaviour()
	{
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		this.person.velocity = Vector3.zero;
		this.person.setAnimationSpeedFromWalkingSpeed(0f);
		this.person.startLongTermPlan(null);
		this.person.animator.SetBool(Person.animationParamIsPathfindingRunning, false);
		this.person.animator.ResetTrigger(Person.animationParamTriggerStartPathfinding);
		this.person.animator.ResetTrigger(Person.animationParamTriggerIdleAnimation);
		this.person.animator.ResetTrigger(Person.animationTriggerConsumeWithHands);
		this.person.animator.ResetTrigger(Person.animationTriggerSitDown);
		this.person.animator.ResetTrigger(Person.animationTriggerStandUp);
		this.person.animator.Play(Person.animationPickedUp);
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		this.person.animator.CrossFade(Person.animationStand, 0.1f);
		// The integer Random.Range excludes its maximum, so this is a 1-in-5 chance; the phrase
		// index likewise covers all four entries.
		if (UnityEngine.Random.Range(0, 5) == 0)
		{
			this.person.think(new Thought(this.randomDropPhrases[UnityEngine.Random.Range(0, this.randomDropPhrases.Length)], Thought.Emotion.NEUTRAL, null));
		}
	}

	public override bool canUseBakedAnimations()
	{
		return false;
	}

	public override string getDescription()
	{
		return I18N.GetString("Being picked up");
	}
}
