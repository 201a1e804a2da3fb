namespace Caldavo {
	/// <summary>How an MPlayable picks its items: one at random (weighted), one after another (SONG), or all at once (Blending)</summary>
	public enum MPlayMode {
		/// <summary>
		/// Weighted pick that skips items among the last DontRepeatLast played.
		/// </summary>
		Random,
		/// <summary>
		/// Plays items in list order and wraps to the first after the last.
		/// </summary>
		SONG,
		Blending
	}
}
