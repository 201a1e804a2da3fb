namespace Caldavo {
	/// <summary>Shared start clock: when set, PlaySynced starts playables at this time (modulo their length) so they play in sync</summary>
	public static class MAudioOnStart {
		/// <summary>
		/// Null until assigned; invoking it unset throws NullReferenceException.
		/// </summary>
		public static System.Func<float> SyncronizationTime;
	}
}
