/*
 * Step that raises two adjacent terrain patches at (61, 104) and (62, 104). onStart writes 4 into
 * the first four entries of each height array and onFinish writes 3, and each marks the patch
 * dirty afterwards. The step never continues automatically.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepRaiseTerrain : TutorialStep
	{
		public StepRaiseTerrain()
		{
			
		}

		public override void onStart()
		{
			base.onStart();

			LandPatch landPatch =  GameController.Instance.park.getTerrain(61, 104);
			float[] h = landPatch.h;
			h[0] = 4;
			h[1] = 4;
			h[2] = 4;
			h[3] = 4;
			landPatch.h = h;
			landPatch.HeightDirty = true;
			landPatch = GameController.Instance.park.getTerrain(62, 104);
			h = landPatch.h;
			h[0] = 4;
			h[1] = 4;
			h[2] = 4;
			h[3] = 4;
			landPatch.h = h;
			landPatch.HeightDirty = true;
		}

		public override void onFinish()
		{
			base.onFinish();

			LandPatch landPatch =  GameController.Instance.park.getTerrain(61, 104);
			float[] h = landPatch.h;
			h[0] = 3;
			h[1] = 3;
			h[2] = 3;
			h[3] = 3;
			landPatch.HeightDirty = true;
			landPatch = GameController.Instance.park.getTerrain(62, 104);
			h = landPatch.h;
			h[0] = 3;
			h[1] = 3;
			h[2] = 3;
			h[3] = 3;
			landPatch.HeightDirty = true;
		}

		public override bool canContinueAutomatically()
		{
			return false;
		}
	}
}
