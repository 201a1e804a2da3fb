/*
 * Switches particle effects when the train's velocity crosses 0.05: drop particles while stopped
 * and splash particles while moving, changing only on a transition.
 */
using UnityEngine;

public class BoatTransportCar : Car {
	public ParticleSystem dropParticles;
	public ParticleSystem splashParticles;

	private bool stopped = true;

	private void Update() {
		bool stopped = train.velocity < 0.05f;
		if(stopped != this.stopped) {
			this.stopped = stopped;

			if(stopped == true) {
				dropParticles.Play();
				splashParticles.Stop();
			} else {
				dropParticles.Stop();
				splashParticles.Play();
			}
		}
	}
}
