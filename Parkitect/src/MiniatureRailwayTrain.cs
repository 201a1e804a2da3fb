/*
 * Gives the miniature railway train a three-ring bell on station entry, and stops the lead car's
 * smoke underground and restarts it above ground. The lead car is found once when the cars are
 * created, then reused.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public class MiniatureRailwayTrain : Train
{
	private MiniatureRailwayLeadCar leadCar;

	public MiniatureRailwayTrain()
	{
	}

	protected override void instantiateCars(int trainLength)
	{
		base.instantiateCars(trainLength);
		foreach (Car c in cars)
		{
			if (c is MiniatureRailwayLeadCar)
			{
				leadCar = c as MiniatureRailwayLeadCar;
				// Only the first lead car is kept. leadCar stays null if there is none, and the
				// underground check allows for that.
				break;
			}
		}
	}

	protected override void playStationEnterSound()
	{
		StartCoroutine(ringBell());
	}

	private IEnumerator ringBell()
	{
		// Rings three times, half a second apart.
		for (int i = 0; i < 3; i++)
		{
			track.TrackedRide.stationEnterSound.playFlat(transform, false);
			yield return new WaitForSeconds(0.5f);
		}
	}

	protected override void onUndergroundChanged()
	{
		base.onUndergroundChanged();
		if (leadCar != null && leadCar.smokeParticles != null)
		{
			if (isUnderground)
			{
				leadCar.smokeParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
			else
			{
				leadCar.smokeParticles.Play(true);
			}
		}
	}
}
