public class ActionPutItemInHand : IQueuedAction {
	public Hand hand;
	public Item item;

	public void trigger() {
		// Only the hand must exist; a null item is assigned as is.
		if (hand != null) {
			hand.ItemInHand = item;
		}

		hand = null;
		item = null;
	}

	public void set(Hand hand, Item item) {
		this.hand = hand;
		this.item = item;
	}
}
