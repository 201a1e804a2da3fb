/*
 * Sits a person on a reserved seat on a path until rested. onReachNewBlock rolls against resting
 * interest, reserves a free seat through the RestOnSeat setter and switches into this behaviour.
 * tick walks to the seat, sits down, reduces nausea and counts down a random 10 to 45 timer. A
 * resting employee annoys nearby guests, and head look starts through a coroutine once the sit
 * animation plays. Leaving stops head look, stands the person up and clears the seat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RestingBehaviour : PersonBehaviour, OnReachNewBlockListener
{
	private Seat __restOnSeat;

	private float remainingSitTimer;

	private float annoyGuestsTimer;

	private Coroutine startHeadLookCoroutine;

	public RestingBehaviour()
	{
	}

	[SerializedReference]
	private Seat RestOnSeat
	{
		get
		{
			return this.__restOnSeat;
		}
		// Assigning a non-null seat reserves it; assigning null only drops the reference.
		set
		{
			this.__restOnSeat = value;
			if (this.__restOnSeat != null)
			{
				this.__restOnSeat.reserve();
			}
		}
	}

	protected override void Initialize(bool isDeserialized)
	{
		base.Initialize(isDeserialized);
		// If the person is already seated, the seat's rotation is reapplied and the butt is placed
		// 0.04008 above the seat along its up axis.
		if (this.person.SittingOn != null)
		{
			this.person.setRotation(this.person.SittingOn.cachedTransform.rotation);
			this.person.transform.localPosition = -this.person.butt.transform.localPosition + this.person.SittingOn.transform.up * 0.04008f;
			ExecuteOnMainThread.add(new ExecuteOnMainThread.ExecuteOnMainThreadMethod(this.startHeadLook));
		}
		this.remainingSitTimer = RandomGenerator.Range(10f, 45f);
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		if (this.RestOnSeat == null || this.RestOnSeat.cachedTransform == null || this.RestOnSeat.cachedTransform.hasBeenKilled)
		{
			this.person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
		else
		{
			if (this.person.SittingOn == null)
			{
				// The walk target is 0.17 in front of the seat along its forward axis; until it is
				// reached, tick returns early.
				if (!this.person.walkedToOnCurrentBlock(this.RestOnSeat.cachedTransform.position + this.RestOnSeat.cachedTransform.forward * 0.17f))
				{
					return;
				}
				this.person.experienceLog.addExperience(new RestedExperience(this.person.cachedTransform.position));
				this.person.sitDownOn(this.RestOnSeat);
				ExecuteOnMainThread.add(new ExecuteOnMainThread.ExecuteOnMainThreadMethod(this.startHeadLook));
			}
			// The constant is -1/390, so nausea drops by 1 for every 390 units of deltaTime spent
			// here.
			this.person.Nausea += deltaTime * -0.0025641026f;
			float restingInterest = this.person.calculateRestingInterest();
			// The timer only runs down once resting interest is below 1 and tiredness is 0 or
			// less.
			if (restingInterest < 1f && this.person.Tiredness <= 0f)
			{
				this.remainingSitTimer -= deltaTime;
			}
			if (this.person is Employee)
			{
				this.annoyGuestsTimer -= deltaTime;
				if (this.annoyGuestsTimer < 0f)
				{
					this.annoyGuestsTimer = 1f;
					List<Person> personsFromBin = GameController.Instance.park.getPersonsFromBin(Mathf.FloorToInt(this.person.currentPosition.x), Mathf.FloorToInt(this.person.currentPosition.z));
					for (int i = personsFromBin.Count - 1; i >= 0; i--)
					{
						Guest guest = personsFromBin[i] as Guest;
						if (guest != null)
						{
							// Only guests in the same 1x1 floor bin and within half a terrain step
							// vertically count. Each such guest loses 10% of their immersion and
							// is then on cooldown for 300.
							if (Mathf.Abs(guest.currentPosition.y - this.person.currentPosition.y) < LandPatch.TERRAIN_STEP_HEIGHT / 2f)
							{
								if (!guest.hasCooldownOn(Person.COOLDOWN_ANNOYED_BY_RESTING_EMPLOYEE))
								{
									guest.think(new Thought(I18N.GetString("Does this park not have staff rooms for their employees?"), Thought.Emotion.SAD, this.gameController.park));
									guest.Immersion -= guest.Immersion * 0.1f;
									guest.setCooldownOn(Person.COOLDOWN_ANNOYED_BY_RESTING_EMPLOYEE, 300);
								}
							}
						}
					}
				}
			}
			// The person leaves when the timer runs out or resting interest drops to 0 or below.
			if (this.remainingSitTimer < 0f || restingInterest <= 0f)
			{
				this.person.instantlyChangeBehaviour<RoamingBehaviour>();
			}
		}
	}

	private void startHeadLook()
	{
		if (this.startHeadLookCoroutine == null && this.person != null)
		{
			this.startHeadLookCoroutine = this.person.StartCoroutine(this.startHeadLookWhenSitting());
		}
	}

	private void stopHeadLook()
	{
		if (this.person != null)
		{
			if (this.startHeadLookCoroutine != null)
			{
				this.person.StopCoroutine(this.startHeadLookCoroutine);
				this.startHeadLookCoroutine = null;
			}
			this.person.stopHeadLook();
		}
	}

	private IEnumerator startHeadLookWhenSitting()
	{
		// A sitting type below 2 skips head look; otherwise the coroutine polls once a second
		// until base layer 0 is in the sit state.
		if (this.person.animator.GetFloat(Person.animationParamSittingType) < 2f)
		{
			yield break;
		}
		while (this.person.animator.GetCurrentAnimatorStateInfo(0).nameHash != Person.animationSit)
		{
			yield return new WaitForSeconds(1f);
		}
		this.person.startHeadLook();
		yield break;
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		base.onChangeAwayFromThisBehaviour();
		ExecuteOnMainThread.add(new ExecuteOnMainThread.ExecuteOnMainThreadMethod(this.stopHeadLook));
		this.person.standUp();
		this.RestOnSeat = null;
	}

	public void onReachNewBlock(Person person)
	{
		if (person.currentBlock is Path)
		{
			Path path = (Path)person.currentBlock;
			if (!path.canRestOn())
			{
				return;
			}
			// Example: a resting interest of 0.3 leads to resting on about 30% of arrivals at a
			// restable path with a free seat.
			if (RandomGenerator.value < person.calculateRestingInterest())
			{
				Seat freeSeat = path.getFreeSeat();
				if (freeSeat == null)
				{
					return;
				}
				this.RestOnSeat = freeSeat;
				person.instantlyChangeBehaviour<RestingBehaviour>();
			}
		}
	}

	public override bool canBeInterrupted()
	{
		return this.isIdleBehaviour();
	}

	public override bool isIdleBehaviour()
	{
		// Tiredness below 1/3 makes resting count as idle and, through canBeInterrupted,
		// interruptible.
		return this.person.Tiredness < 0.33333334f;
	}

	public override string getDescription()
	{
		return I18N.GetString("Taking a rest");
	}
}
