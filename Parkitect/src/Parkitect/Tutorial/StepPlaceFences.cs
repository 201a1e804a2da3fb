/*
 * Step that places two high wooden fences 2 units apart at z = 101 and never continues
 * automatically; the list keeps both instances, and nothing here removes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepPlaceFences : TutorialStep
	{
		private List<Fence> fences = new List<Fence>();

		public StepPlaceFences()
		{
			
		}
		
		public override void onStart()
		{
			base.onStart();

			Fence fence = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Fence>(Prefabs.FenceWoodHigh);
			fence.transform.position = new Vector3(63.5f, 3f, 101f);
			fence.Initialize();
			fences.Add(fence);
			
			fence = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Fence>(Prefabs.FenceWoodHigh);
			fence.transform.position = new Vector3(61.5f, 3f, 101f);
			fence.Initialize();
			fences.Add(fence);
			
		}

		public override bool canContinueAutomatically()
		{
			return false;
		}
	}
}
