/*
 * Precondition that pans the camera to a fixed position on setup; remove does nothing, so the
 * camera stays where it was moved.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class PreconditionPanCamera : TutorialPrecondition
	{
		private Vector3 position;
		
		public PreconditionPanCamera(Vector3 position)
		{
			this.position = position;
		}

		public void setup()
		{
			GameController.Instance.cameraController.panTo(position, true);
		}

		public void remove()
		{
		}
	}
}
