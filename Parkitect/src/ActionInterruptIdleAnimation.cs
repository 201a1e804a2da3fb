public class ActionInterruptIdleAnimation : IQueuedAction {
	public Person person;

	public void trigger() {
		// The person may be gone by now; the reference is cleared either way.
		if (person != null) {
			person.interruptIdleAnimation();
		}

		person = null;
	}

	public void set(Person person) {
		this.person = person;
	}
}
