/*
 * Step that finishes after the main camera has travelled more than 30 units in total.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepMoveCamera : TutorialStep
	{
		private float cameraMoveDistance;
		private Vector3 cameraPosition;
		
		public override void onStart()
		{
			base.onStart();
			
			setContinueAutomatically(false);
			
			cameraPosition = Camera.main.transform.position;
		}

		public override bool isFinished()
		{
			// Distance is added only when isFinished is polled, measured straight from the last
			// polled position; moves of 20 and then 15 units give 35.
			cameraMoveDistance += Vector3.Distance(Camera.main.transform.position, cameraPosition);
			cameraPosition = Camera.main.transform.position;
			
			return base.isFinished() && cameraMoveDistance > 30;
		}
	}
}
