namespace Caldavo {
	/// <summary>States an MStatefulPoolable (MInstance, MVoice) moves through between trigger and return to its pool</summary>
	public enum MPoolableState {
		NONE,
		Loading,
		Triggered,
		ToPlay,
		Playing,
		Virtualizing,
		Virtual,
		Pausing,
		Paused,
		Stopping,
		Stopped
	}
}
