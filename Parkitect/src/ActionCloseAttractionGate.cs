public class ActionCloseAttractionGate : ActionGeneric<AttractionGate> {
	public override void trigger() {
		if (value1 != null) {
			value1.close();
		}

		// Cleared so a reused instance holds no stale gate.
		value1 = null;
	}
}
