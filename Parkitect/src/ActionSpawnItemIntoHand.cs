public class ActionSpawnItemIntoHand : IQueuedAction {
	public Person person;
	public Item item;

	public void trigger() {
		if (person != null && item != null) {
			// Hands over the item's GameObject, not the Item component.
			person.PutItemInHand(item.gameObject);
		}

		person = null;
		this.item = null;
	}

	public void set(Person person, Item item) {
		this.person = person;
		this.item = item;
	}
}
