/*
 * Step that asks for a block of type T at one cell. onStart limits building to that cell and pans
 * the camera there, isFinished checks the cell, and onFinish can lock the block before lifting the
 * limit.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepBuildBlock<T> : TutorialStep where T : Block
	{
		private int x;
		private float y;
		private int z;
		private bool indestructible;
		
		public StepBuildBlock(int x, float y, int z, bool indestructible = false)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.indestructible = indestructible;
		}
		
		public override void onStart()
		{
			base.onStart();
			
			GameController.Instance.park.addLimitedBuildArea(x, z, x, z);
			
			// Pans to the cell center; for example, x = 5 and z = 7 give (5.5, y, 7.5).
			GameController.Instance.cameraController.panTo(new Vector3(x+0.5f, y, z+0.5f), true);
		}

		public override void onFinish()
		{
			base.onFinish();
			
			if (indestructible)
			{
				T path = GameController.Instance.park.blockData.getBlock(x, y, z) as T;
				if (path != null)
				{
					path.setCanBeDestroyedByPlayer(false);
				}
			}

			// Uses the same one-cell rectangle as onStart, so the matching limit is removed.
			GameController.Instance.park.removeLimitedBuildArea(x, z, x, z);
		}

		public override bool isFinished()
		{
			return base.isFinished() && GameController.Instance.park.blockData.getBlock(x, y, z) is T;
		}
	}
}
