/*
 * Shows one of several configured movies as a stationary ride. The chosen movie sets the run
 * length, sound, sign text and rating scaling, and seated guests slowly lose hunger and thirst
 * while it plays. The movie is captured in currentMovie at wake and at each start. A later
 * selection therefore changes the signs at once, but the length and ratings only from the next
 * showing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Cinema4D : FlatRide
{
	[Serializable]
	public class Movie
	{
		public string name;
		public CaldavoEvent runloopSound;
		public int duration = 60;
		/// <summary>
		/// Multipliers between 0 and 1 can only keep or lower the base ratings.
		/// </summary>
		[Range(0f, 1f)] public float excitementMultiplicator = 1f;
		[Range(0f, 1f)] public float intensityMultiplicator = 1f;
		[Range(0f, 1f)] public float nauseaMultiplicator = 1f;
	}
	
	private const float hungerReduced = 0.2f;
	private const float thirstReduced = 0.25f;
	
	public Movie[] movies;
	[Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
	private float movieDuration;
	[Serialized]
	private int selectedMovieIndex;

	private Movie currentMovie;

	private MHandle movieSound;

	protected override void Awake()
	{
		base.Awake();
		currentMovie = getCurrentMovie();
		approximateRideDuration = currentMovie.duration;
	}

	public override void eventStart()
	{
		base.eventStart();
		updateSignTexts();
	}

	public override void onStartRide()
	{
		base.onStartRide();
		movieDuration = 0f;
		currentMovie = getCurrentMovie();
		approximateRideDuration = currentMovie.duration;
		movieSound = currentMovie.runloopSound.playFlat(transform, false);
	}

	public override void tick(StationController stationController)
	{
		if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
			return;
		// A broken cinema pauses the clock as well as the hunger and thirst changes.
		if (isBroken()) return;
		movieDuration += Time.deltaTime;
		
		for (int i = 0; i < guestsOnRide.Count; i++)
		{
			Guest guest = guestsOnRide[i];
			// The loss is spread over the movie's length, so a full showing lowers hunger by 0.2
			// and thirst by 0.25 whatever the duration. For a 60 s movie, hunger falls about
			// 0.0033 per second.
			guest.Hunger -= 1f / currentMovie.duration * hungerReduced * Time.deltaTime;
			guest.Thirst -= 1f / currentMovie.duration * thirstReduced * Time.deltaTime;
		}
	}

	public Movie getCurrentMovie()
	{
		// Out-of-range indices fall back to the first movie, so movies needs at least one entry.
		// setMovie stores any index without checking it.
		if(selectedMovieIndex < 0 || selectedMovieIndex >= movies.Length )
			return movies[0];
		return movies[selectedMovieIndex];
	}

	public void setMovie(int movieIndex)
	{
		selectedMovieIndex = movieIndex;
		updateSignTexts();
	}

	public override List<RectTransform> getSettingsUIPanels()
	{
		List<RectTransform> settingsUiPanels = base.getSettingsUIPanels();
		settingsUiPanels.Add(Instantiate(ScriptableSingleton<UIAssetManager>.Instance.cinema4DSettingsPanelGO));
		return settingsUiPanels;
	}

	private void updateSignTexts()
	{
		foreach (ScrollingSignText text in GetComponentsInChildren<ScrollingSignText>())
		{
			text.setText(getCurrentMovie().name);
		}
	}

	public override bool shouldLetGuestsOut(StationController stationController)
	{
		bool shouldLetGuestsOut = movieDuration >= currentMovie.duration;

		// Stops the run-loop sound the first time the show is over. Nulling the handle keeps later
		// calls from stopping it again.
		if (shouldLetGuestsOut && movieSound != null)
		{
			movieSound.Stop(-1.0f);
			movieSound = null;
		}
		
		return shouldLetGuestsOut;
	}

	public override float getExcitementRating()
	{
		float rating = base.getExcitementRating();
		if (currentMovie != null)
		{
			rating *= currentMovie.excitementMultiplicator;
		}

		return rating;
	}

	public override float getIntensityRating()
	{
		float rating = base.getIntensityRating();
		if (currentMovie != null)
		{
			rating *= currentMovie.intensityMultiplicator;
		}

		return rating;
	}

	public override float getNauseaRating()
	{
		float rating = base.getNauseaRating();
		if (currentMovie != null)
		{
			rating *= currentMovie.nauseaMultiplicator;
		}

		return rating;
	}
}
