using UnityEngine;

[AddComponentMenu("Scripts/Deco/Scenery Rating Source")]
public class SceneryRatingSource : Deco
{
	/*! Scenery score issued when targeted by a scenery rating chain (-1 to 1) */
	public float score = -1;

	public override void Initialize()
	{
		base.Initialize();
		// disable mesh renderer if not in scenario editor
		if (!GameController.Instance.isInScenarioEditor)
		{
			// The marker is only visible while editing scenarios.
			this.GetComponent<MeshRenderer>().enabled = false;
		}
		// make object non destroyable
		setCanBeDestroyedByPlayer(false);
	}

	/// <summary>
	/// Neither selectable nor available, so players can never pick or place it.
	/// </summary>
	public override bool canBeSelected()
	{
		return false;
	}

	public override VisualScoreInfo getVisualScore()
	{
		return new VisualScoreInfo(score, getReferenceName(), 1000);
	}

	public override bool isAvailable()
	{
		return false;
	}
}
