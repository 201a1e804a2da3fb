/*
 * Step that spawns an indestructible colored scenic cube at a fixed spot and finishes once any
 * built object, not only a deco, sits at height 3.75 or above. onFinish destroys the cube.
 */
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepBuildRaised : TutorialStep
	{
		private bool hasBuiltDeco;
		private Deco cube;

		public StepBuildRaised()
		{
		}
		
		public override void onStart()
		{
			base.onStart();

			InternalEventManager.Instance.OnObjectBuilt += onBuildableObjectBuilt;

			cube = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Deco>(Prefabs.ScenicCube);
			cube.transform.position = new Vector3(66.5f, 3, 84.5f);
			cube.setCanBeDestroyedByPlayer(false);
			cube.GetComponent<CustomColors>().setColor(new Color(0, 0.56f, 0.78f), 0);
			cube.Initialize();
		}

		public override void onFinish()
		{
			base.onFinish();

			// The null check and reset stop a second onFinish from calling Kill again.
			if (cube != null)
			{
				cube.Kill();
				cube = null;
			}
		}

		void onBuildableObjectBuilt(BuildableObject buildableObject)
		{
			if (buildableObject.transform.position.y >= 3.75f)
			{
				hasBuiltDeco = true;
				InternalEventManager.Instance.OnObjectBuilt -= onBuildableObjectBuilt;
			}
		}

		public override bool isFinished()
		{
			return base.isFinished() && hasBuiltDeco;
		}
	}
}
