public class ActionStartHeadLook : IQueuedAction {
	public Person person;

	public void trigger() {
		// A missing person is skipped; the reference is still cleared.
		if (person != null) {
			person.startHeadLook();
		}

		person = null;
	}

	public void set(Person person) {
		this.person = person;
	}
}
