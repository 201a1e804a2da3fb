public class ActionItemAnimatedKill : IQueuedAction {
	public Item item;

	public void trigger() {
		// Skipped for a missing item; the reference is still cleared.
		if (item != null) {
			item.animatedKill();
		}

		item = null;
	}

	public void set(Item item) {
		this.item = item;
	}
}
