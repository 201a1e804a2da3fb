public class ActionSetToSittingPosition : IQueuedAction {
	public Person person;

	public void trigger() {
		// Skipped for a missing person; the reference is cleared regardless.
		if (person != null) {
			person.setToSittingPosition();
		}

		person = null;
	}

	public void set(Person person) {
		this.person = person;
	}
}
