/*
 * Drives a water coaster car's splash particles and sound. Awake turns the emitters off and
 * records each system's full lifetime multiplier and start-speed range. While the train is in
 * water and the car is visible, reposition turns splashing on above 1.1 times the ride's target
 * velocity and scales those recorded values by speed. A large splash sound plays each time
 * splashing starts.
 */
using UnityEngine;

public class WaterCoasterCar : Car
{
	public CaldavoEvent splashLargeSound;

	public ParticleSystem[] splashParticles;

	private ParticleSystemDefault[] particleSystemDefaults;

	/// <summary>
	/// Starts true so the disable call in Awake really turns the emitters off, because
	/// setSplashParticlesEnabled acts only on a change.
	/// </summary>
	private bool splashing = true;

	/// <summary>
	/// Full-intensity values per particle system; reposition scales them by an intensity of at most
	/// 1.
	/// </summary>
	private struct ParticleSystemDefault
	{
		public float maxStartLifetimeMultiplier;

		public float maxStartSpeedMin;

		public float maxStartSpeedMax;
	}

	protected override void Awake()
	{
		base.Awake();
		setSplashParticlesEnabled(enabled: false);
		particleSystemDefaults = new ParticleSystemDefault[splashParticles.Length];
		for (int i = 0; i < splashParticles.Length; i++)
		{
			particleSystemDefaults[i].maxStartLifetimeMultiplier = splashParticles[i].main.startLifetimeMultiplier;
			particleSystemDefaults[i].maxStartSpeedMin = splashParticles[i].main.startSpeed.constantMin;
			particleSystemDefaults[i].maxStartSpeedMax = splashParticles[i].main.startSpeed.constantMax;
		}
	}

	public override void reposition(float deltaTime, float position, int lane, Car previousCar)
	{
		base.reposition(deltaTime, position, lane, previousCar);
		WaterCoasterTrain waterCoasterTrain = train as WaterCoasterTrain;
		// Outside water, off screen or on a train of another type, the emitters stay off.
		if (waterCoasterTrain == null || !waterCoasterTrain.isInWater || !meshRenderer.isVisible)
		{
			setSplashParticlesEnabled(enabled: false);
			return;
		}
		float targetVelocity = track.TrackedRide.targetVelocity;
		float speed = Mathf.Abs(train.velocity);
		bool wasSplashing = splashing;
		// With targetVelocity 4, speed must exceed 4.4 to splash.
		setSplashParticlesEnabled(speed > targetVelocity * 1.1f);
		if (splashing)
		{
			// Intensity reaches 1 at six times target velocity. With targetVelocity 4 and speed
			// 12, 12/24 = 0.5 gives half lifetime and half start speed.
			float splashIntensity = Mathf.Min(1f, speed / (targetVelocity * 6f));
			for (int i = 0; i < splashParticles.Length; i++)
			{
				// MainModule is a struct view onto the system, so setting it through the copy
				// changes the particle system.
				ParticleSystem.MainModule main = splashParticles[i].main;
				main.startLifetimeMultiplier = splashIntensity * particleSystemDefaults[i].maxStartLifetimeMultiplier;
				ParticleSystem.MinMaxCurve startSpeed = main.startSpeed;
				startSpeed.constantMin = splashIntensity * particleSystemDefaults[i].maxStartSpeedMin;
				startSpeed.constantMax = splashIntensity * particleSystemDefaults[i].maxStartSpeedMax;
				main.startSpeed = startSpeed;
			}
			// The sound plays only on the transition into splashing, not every frame.
			if (!wasSplashing)
			{
				splashLargeSound.playFlat(base.transform);
			}
		}
	}

	private void setSplashParticlesEnabled(bool enabled = true)
	{
		// Emitters change only on a real state change; with no particle array the flag stays as it
		// is.
		if (splashing != enabled && splashParticles != null)
		{
			splashing = enabled;
			ParticleSystem[] particleSystems = splashParticles;
			foreach (ParticleSystem splashParticle in particleSystems)
			{
				// Like MainModule, the EmissionModule copy writes through to its particle system.
				ParticleSystem.EmissionModule emission = splashParticle.emission;
				emission.enabled = enabled;
			}
		}
	}
}
