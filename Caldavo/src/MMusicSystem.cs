namespace Caldavo {
	/// <summary>Music clock for arranged music: audio time since the system started</summary>
	public class MMusicSystem {
		public double MusicTime { get; private set; }

		/// <summary>Advances the music clock by the audio time of this tick</summary>
		public void Update() {
			// Starts at 0 and advances once per MManager LateUpdate, after MTimer.Update.
			MusicTime += MTimer.DeltaTime;
		}
	}
}
