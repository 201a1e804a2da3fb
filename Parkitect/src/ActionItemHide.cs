public class ActionItemHide : IQueuedAction {
	public Item item;
	public bool immediately;

	public void trigger() {
		if (item != null) {
			item.hide(immediately);
		}

		item = null;
	}

	/// <summary>
	/// immediately is not cleared after trigger; the next set call overwrites it.
	/// </summary>
	public void set(Item item, bool immediately = false) {
		this.item = item;
		this.immediately = immediately;
	}
}
