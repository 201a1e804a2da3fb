/*
 * Walks a person to a given park exit; the plan cannot be abandoned, and failing it also reports
 * that the exit can't be reached.
 */
using UnityEngine;

public class LeaveParkPlan : GoToPlan {
	public LeaveParkPlan(Person person, Vector3 target) : base(person, target) {
	}

	protected override void onPlanFailed() {
		base.onPlanFailed();
		person.onCantReachParkExit();
	}

	public override bool canBeAbandoned() {
		return false;
	}

	public override string getDescription() {
		return I18N.GetString("Leaving the park"); //i18n
	}
}
