public class ActionEmptyTrashBin : IQueuedAction {
	public Janitor janitor;
	public TrashBin trashBin;

	public void trigger() {
		// Needs both, since the bag's transport job goes back to this janitor.
		if (trashBin != null && janitor != null) {
			trashBin.empty();

			janitor.raiseTrashBinsEmptied();

			// The bag appears at the bin's position.
			TrashBag trashBag = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrashBag>(Prefabs.TrashBag);
			trashBag.transform.position = trashBin.transform.position;

			trashBag.Initialize();
			trashBag.transportJob.assignTo(janitor);
		}

		this.janitor = null;
		this.trashBin = null;
	}

	public void set(Janitor janitor, TrashBin trashBin) {
		this.janitor = janitor;
		this.trashBin = trashBin;
	}
}
