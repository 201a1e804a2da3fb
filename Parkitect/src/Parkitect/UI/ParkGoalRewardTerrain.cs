/*
 * Text entry for a terrain reward. goToTerrain pans the camera to the terrain and shows a
 * highlight that blinks and fades out over three seconds before it is destroyed.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class ParkGoalRewardTerrain : ParkGoalRewardText
	{
		TerrainGoalReward reward;
		[SerializeField]
		TerrainCollectionVisualization visualizationGO;
		TerrainCollectionVisualization visualization;
		Coroutine coroutine;

		public override void setObject(IScenarioGoalReward listObject)
		{
			base.setObject(listObject);

			reward = listObject as TerrainGoalReward;
		}

		void OnDestroy()
		{
			if (visualization != null) Destroy(visualization.gameObject);
		}

		IEnumerator fadeVisualization()
		{
			float startA = visualization.color.a;
			Color color = visualization.color;
			float t = 0;
			while (t < 1)
			{
				// Unscaled time keeps the fade running while the game is paused, and dividing by 3
				// makes the fade take three seconds.
				t = Mathf.Clamp01(t+Time.unscaledDeltaTime/3);
				// Six sine cycles over t from 0 to 1: alpha starts at 0, first peaks at startA
				// when t = 1/12, and ends at 0 when t = 1.
				color.a = (Mathf.Sin(( t  * 2 * Mathf.PI * 6)-Mathf.PI/2)+1) / 2 * startA;
				visualization.color = color;

				yield return null;
			}
			Destroy(visualization.gameObject);
			visualization = null;
		}

		public void goToTerrain()
		{
			// A repeat click restarts the fade on the existing highlight, with alpha reset to 0.2
			// as the new startA.
			if (visualization != null)
			{
				StopCoroutine(coroutine);
				Color color = visualization.color;
				color.a = 0.2f;
				visualization.color = color;
				
			}
			else
			{
				visualization = Instantiate(visualizationGO);
				visualization.setCollection(reward.terrain, reward.color);
			}
			GameController.Instance.cameraController.panTo(reward.terrain.center, false);
				coroutine = StartCoroutine(fadeVisualization());

		}
	}
}
