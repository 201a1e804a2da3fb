namespace Caldavo {
	/// <summary>Base of runtime value sets; IsDirty marks values changed since they were last applied</summary>
	public class MValue {
		/// <summary>
		/// Nothing here clears it, so the code that applies the values must reset it.
		/// </summary>
		public bool IsDirty { get; set; }
	}
}
