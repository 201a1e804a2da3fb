public class ActionOpenAttractionGate : ActionGeneric<AttractionGate> {
	public override void trigger() {
		if (value1 != null) {
			value1.open();
		}

		// Cleared so a reused instance holds no stale gate.
		value1 = null;
	}
}
