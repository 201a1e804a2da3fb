/*
 * Precondition that sets the camera zoom percentage on setup; remove is empty, so the previous
 * zoom is not restored.
 */
namespace Parkitect.Tutorial
{
	public class PreconditionZoomCamera : TutorialPrecondition
	{
		private float zoomPercentage;
		
		public PreconditionZoomCamera(float zoomPercentage)
		{
			this.zoomPercentage = zoomPercentage;
		}

		public void setup()
		{
			GameController.Instance.cameraController.setZoomPercentage(zoomPercentage, false);
		}

		public void remove()
		{
		}
	}
}
