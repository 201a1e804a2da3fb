/*
 * Precondition that rotates the camera to a fixed angle on setup and leaves it there, since remove
 * is empty.
 */
namespace Parkitect.Tutorial
{
	public class PreconditionRotateCamera : TutorialPrecondition
	{
		private float angle;
		
		public PreconditionRotateCamera(float angle)
		{
			this.angle = angle;
		}

		public void setup()
		{
			GameController.Instance.cameraController.rotateTo(angle, true);
		}

		public void remove()
		{
		}
	}
}
