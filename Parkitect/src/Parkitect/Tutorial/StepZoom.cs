/*
 * Step that finishes after the camera zoom percentage has changed by more than 0.3 in total.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepZoom : TutorialStep
	{
		private float cameraZoomDistance;
		private float cameraZoom;
		
		public override void onStart()
		{
			base.onStart();
			
			setContinueAutomatically(false);
			
			cameraZoom = GameController.Instance.cameraController.getZoomPercentage();
		}

		public override bool isFinished()
		{
			// For values less than 180 apart, DeltaAngle gives the plain difference, so a change
			// from 0.5 to 0.7 adds 0.2.
			cameraZoomDistance += Mathf.Abs(Mathf.DeltaAngle(GameController.Instance.cameraController.getZoomPercentage(), cameraZoom));
			cameraZoom = GameController.Instance.cameraController.getZoomPercentage();
			
			return base.isFinished() && cameraZoomDistance > 0.3f;
		}
	}
}
