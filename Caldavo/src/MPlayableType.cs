namespace Caldavo {
	/// <summary>What an MPlayableItem holds</summary>
	public enum MPlayableType {
		NONE,
		AudioClip,
		MObject
	}
}
