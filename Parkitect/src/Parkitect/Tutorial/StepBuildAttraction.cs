/*
 * Step that finishes once an attraction of type T is added near height y; the matching attraction
 * is made indestructible and the handler detaches.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepBuildAttraction<T> : TutorialStep where T : Attraction
	{
		private bool hasBuiltAttraction;
		private float y;

		public StepBuildAttraction(float y)
		{
			this.y = y;
		}
		
		public override void onStart()
		{
			base.onStart();
			
			EventManager.Instance.OnAttractionAdded += onAttractionAdded;
		}

		void onAttractionAdded(Attraction attraction)
		{
			if (attraction is T)
			{
				// Only the upper side is bounded: with y = 3, an attraction at 3.1 passes (0.1 <
				// 0.25), one at 3.5 fails, and any lower one passes.
				if (attraction.transform.position.y - y < 0.25f)
				{
					hasBuiltAttraction = true;
					attraction.setCanBeDestroyedByPlayer(false);
					EventManager.Instance.OnAttractionAdded -= onAttractionAdded;
				}
			}
		}

		public override bool isFinished()
		{
			return base.isFinished() && hasBuiltAttraction;
		}
	}
}
