public class ActionPersonDie : IQueuedAction {
	public Person person;
	public DeathReason reason;
	public bool silent;

	public void trigger() {
		if (person != null) {
			person.die(reason, silent);
		}

		person = null;
	}

	/// <summary>
	/// silent defaults to false and is passed straight to die.
	/// </summary>
	public void set(Person person, DeathReason reason, bool silent = false) {
		this.person = person;
		this.reason = reason;
		this.silent = silent;
	}
}
