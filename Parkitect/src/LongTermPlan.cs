/*
 * Base for multi-step goals that a person follows by watching their own experiences and behaviour
 * changes. Initialize runs setupPreconditions, then setupExpectedExperiences, then starts the head
 * of the queue. Each matching experience reported to onNewExperience dequeues the head and starts
 * the next. An empty queue calls onNoExpectedExperiencesLeft, and failure clears the person's plan
 * and sets them roaming.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class LongTermPlan {
	protected Person person;
	private Queue<ExpectedExperience> expectedExperiences;
	/// <summary>
	/// Set by onPlanFailed; Initialize and abandonDueToTiredness check it so that a failed plan
	/// goes no further.
	/// </summary>
	private bool failed = false;
	protected bool currentlyNotPossible = false;

	public LongTermPlan(Person person) {
		this.person = person;
	}

	public void Initialize() {
		setupPreconditions();
		if (!failed) { //we need to check every time because there might be a precondition which failed first
			expectedExperiences = setupExpectedExperiences();
		}
		if (!failed) {
			if (expectedExperiences.Count <= 0) {
				onNoExpectedExperiencesLeft();
			} else {
				takeAction();
			}
		}
	}

	protected virtual void setupPreconditions() {
	}

	protected abstract Queue<ExpectedExperience> setupExpectedExperiences();

	public virtual PersonStatus getStatus() {
		return new PersonStatus(getDescription());
	}

	public void onBehaviourChange(PersonBehaviour oldBehaviour, PersonBehaviour newBehaviour) {
		ExpectedExperience? expectedExperience = getNextExpectedExperience();
		if (expectedExperience == null) {
			return;
		}
		if (expectedExperience.Value.OnBehaviourChanged != null) {
			expectedExperience.Value.OnBehaviourChanged(oldBehaviour, newBehaviour);
		}
	}

	public void onNewExperience(Experience experience) {
		ExpectedExperience? expectedExperience = getNextExpectedExperience();
		if (expectedExperience == null) {
			return;
		}
		if (experience.isEqualTo(expectedExperience.Value.experience)) {
			advance();
		}
	}

	protected void advance() {
		// Needs a pending expectation, since Queue.Dequeue throws when the queue is empty.
		ExpectedExperience expectedExperience = expectedExperiences.Dequeue();
		if (expectedExperience.onFinishedTakeAction != null) {
			expectedExperience.onFinishedTakeAction();
		}
		takeAction();
	}

	/// <summary>
	/// Runs the start hook of the new head, or the no-expectations handler once the queue is empty.
	/// </summary>
	private void takeAction() {
		ExpectedExperience? expectedExperience = getNextExpectedExperience();
		if (expectedExperience == null) {
			onNoExpectedExperiencesLeft();
			return;
		}

		if (expectedExperience.Value.onStartedTakeAction != null) {
			expectedExperience.Value.onStartedTakeAction();
		}
	}

	protected virtual void onPlanFailed() {
		failed = true;
		// Clears the plan before forcing roaming; the subclasses here call this base first and add
		// cooldowns or thoughts after.
		person.startLongTermPlan(null);
		person.instantlyChangeBehaviour<RoamingBehaviour>();
	}

	protected virtual void onPlanFinished() {
		person.startLongTermPlan(null);
	}

	protected virtual void onNoExpectedExperiencesLeft() {
		onPlanFinished();
	}

	/// <summary>
	/// Null when setup never built a queue, for instance after a failed precondition, or when every
	/// expectation has been consumed.
	/// </summary>
	public ExpectedExperience? getNextExpectedExperience() {
		if (expectedExperiences == null || expectedExperiences.Count <= 0) {
			return null;
		}
		return expectedExperiences.Peek();
	}

	public abstract string getDescription();

	public virtual bool canBeAbandoned() {
		return true;
	}

	public void abandonDueToTiredness() {
		if (failed) {
			return;
		}
		onPlanFailed();
		person.think(new Thought(I18N.GetString("I'm too tired..."), Thought.Emotion.NEUTRAL)); //i18n
	}

	public virtual void onChangeAwayFromThisPlan() {
	}
}
