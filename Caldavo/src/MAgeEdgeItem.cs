namespace Caldavo {
	/// <summary>Which end of a full mixer group gives way: the newest voice is refused or the oldest is stopped</summary>
	public enum MAgeEdgeItem {
		/// <summary>
		/// Oldest is value 0, so it is the default of an unset field.
		/// </summary>
		Oldest,
		Newest
	}
}
