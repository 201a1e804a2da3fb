namespace Caldavo {
	/// <summary>Music clock for arranged music: time since the system started and the beat at the current tempo</summary>
	public class MMusicSystem {
		public float Bpm = 120f;
		public double MusicTime { get; private set; }
		public int Beat { get; private set; }

		/// <summary>Advances the music clock by the audio time of this tick</summary>
		public void Update() {
			MusicTime += MTimer.DeltaTime;
			Beat = Bpm > 0f ? (int)(MusicTime * Bpm / 60d) : 0;
		}
	}
}
