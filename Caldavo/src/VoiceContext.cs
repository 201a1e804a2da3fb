using UnityEngine;

namespace Caldavo {
	/// <summary>Where an MVoice belongs: the child playing it, the playable it came from, its instance and position</summary>
	public class VoiceContext {
		public MChild Child;
		public MPlayable ParentObject;
		public MInstance ParentInstance;
		/// <summary>
		/// Vector3 is a struct, so this holds a copy of the position.
		/// </summary>
		public Vector3 Position;
	}
}
