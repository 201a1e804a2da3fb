/*
 * Step that places two large pine trees near z = 104.5 and never continues automatically; the
 * trees stay in the list, and nothing here removes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepPlaceTrees : TutorialStep
	{
		private List<TreeEntity> trees = new List<TreeEntity>();

		public StepPlaceTrees()
		{
			
		}
		
		public override void onStart()
		{
			base.onStart();

			TreeEntity tree = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TreeEntity>(Prefabs.PinetreeLarge02v2);
			tree.transform.position = new Vector3(62.85f, 3f, 104.52f);
			tree.Initialize();
			trees.Add(tree);
			
			tree = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TreeEntity>(Prefabs.PinetreeLarge02v2);
			tree.transform.position = new Vector3(61.72f, 3f, 104.51f);
			tree.Initialize();
			trees.Add(tree);
			
		}

		public override bool canContinueAutomatically()
		{
			return false;
		}
	}
}
