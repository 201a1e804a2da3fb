/*
 * Step that finishes after the main camera has turned more than 90 degrees in total around the
 * vertical axis.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepRotateCamera : TutorialStep
	{
		private float cameraRotateDistance;
		private float cameraRotation;
		
		public override void onStart()
		{
			base.onStart();
			
			setContinueAutomatically(false);
			
			cameraRotation = Camera.main.transform.eulerAngles.y;
		}

		public override bool isFinished()
		{
			// DeltaAngle takes the shortest signed difference, so turning from 350 to 10 degrees
			// adds 20, not 340.
			cameraRotateDistance += Mathf.Abs(Mathf.DeltaAngle(Camera.main.transform.eulerAngles.y, cameraRotation));
			cameraRotation = Camera.main.transform.eulerAngles.y;
			
			return base.isFinished() && cameraRotateDistance > 90;
		}
	}
}
