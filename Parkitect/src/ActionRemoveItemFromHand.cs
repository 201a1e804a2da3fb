public class ActionRemoveItemFromHand : IQueuedAction {
	public Hand hand;

	public void trigger() {
		// set must have been called with a non-null hand before this runs.
		hand.ItemInHand = null;
		hand = null;
	}

	public void set(Hand hand) {
		this.hand = hand;
	}
}
