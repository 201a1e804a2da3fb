using UnityEngine;

public class ActionPersonSetPosition : IQueuedAction {
	public Person person;
	public Vector3 position;

	public void trigger() {
		// Only the person reference is cleared afterwards; position stays until the next set.
		if (person != null) {
			person.setPosition(position);
		}

		person = null;
	}

	public void set(Person person, Vector3 position) {
		this.person = person;
		this.position = position;
	}
}
