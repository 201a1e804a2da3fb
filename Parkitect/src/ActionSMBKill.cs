public class ActionSMBKill : IQueuedAction {
	public SerializedMonoBehaviour smb;

	public void trigger() {
		// Cleared after the call, so a second trigger without set does nothing.
		if (smb != null) {
			smb.Kill();
		}

		smb = null;
	}

	public void set(SerializedMonoBehaviour smb) {
		this.smb = smb;
	}
}
