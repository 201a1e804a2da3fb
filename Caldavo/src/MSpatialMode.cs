namespace Caldavo {
	/// <summary>Spatialization of a playable: 3D, 2D, channel based, facing the listener or flat panned</summary>
	public enum MSpatialMode {
		/// <summary>
		/// Reordering members changes the stored integers of serialized MSpatialProp fields.
		/// </summary>
		spatial,
		TWOD,
		channel,
		face,
		flat
	}
}
