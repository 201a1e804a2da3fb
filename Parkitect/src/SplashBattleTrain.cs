/*
 * Controls a splash battle train's cannons and keeps a cache of people near it. Cannons become
 * usable on leaving a station and unusable on entering one, and toggle on aim-toggle segments.
 * Cannon i is usable only when seat i of the first car is occupied or the train is a preview.
 * While the train is on screen, tick refreshes the nearby lists every 2 seconds for the cannons to
 * search.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplashBattleTrain : Train
{
	private SplashBattleCannon[] cannons;

	/// <summary>
	/// Restored through setCannonsUsable in Initialize after loading.
	/// </summary>
	[Serialized]
	[DontSerializeIfValue(false)]
	private bool cannonsUsable;

	private List<List<Person>> nearbyPeopleLists = new List<List<Person>>();

	private float updateNearbyPeopleTimer;

	public override void Initialize()
	{
		base.Initialize();
		setCannonsUsable(cannonsUsable);
	}

	private void setCannonsUsable(bool cannonsUsable)
	{
		if (cannons == null)
		{
			// Cannons are looked up once and cached. Cannon i pairs with seat i of car 0, so that
			// car needs at least as many seats as there are cannons.
			cannons = GetComponentsInChildren<SplashBattleCannon>();
		}
		this.cannonsUsable = cannonsUsable;
		for (int i = 0; i < cannons.Length; i++)
		{
			cannons[i].setUsable(cannonsUsable && (cars[0].seats[i].isOccupied || isPreview));
		}
	}

	protected override void onReachedNewTrackSegment(TrackSegment4 oldSegment, TrackSegment4 newSegment)
	{
		base.onReachedNewTrackSegment(oldSegment, newSegment);
		// The toggle flag is consulted only when the move neither enters nor leaves a station.
		if (newSegment is Station && !(oldSegment is Station))
		{
			setCannonsUsable(cannonsUsable: false);
		}
		else if (!(newSegment is Station) && oldSegment is Station)
		{
			setCannonsUsable(cannonsUsable: true);
		}
		else if (newSegment.isToggleAiming)
		{
			setCannonsUsable(!cannonsUsable);
		}
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		// Off screen the cache is not refreshed and the timer is held.
		if (!base.transform.position.IsSeenByCamera())
		{
			return;
		}
		updateNearbyPeopleTimer -= deltaTime;
		if (updateNearbyPeopleTimer < 0f)
		{
			// The park refills the same list object, which the cannons read through
			// getNearbyPeopleLists.
			GameController.Instance.park.getNearbyPersons(base.transform.position, 4f, nearbyPeopleLists);
			updateNearbyPeopleTimer = 2f;
		}
	}

	public List<List<Person>> getNearbyPeopleLists()
	{
		return nearbyPeopleLists;
	}
}
