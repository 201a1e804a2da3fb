/*
 * Creates a SpawnBuilder from the assigned prefab each time the tab is enabled and destroys it on
 * disable, so one exists only while the tab is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI{
	public class SpawnBuilderTab : UIBehaviour
	{
		public SpawnBuilder spawnBuilderGO;

		private SpawnBuilder spawnBuilder;


		protected override void OnEnable(){
			base.OnEnable ();

			this.spawnBuilder = Instantiate<SpawnBuilder>(spawnBuilderGO);
		}

		protected override void OnDisable(){
			base.OnDisable ();
			if (spawnBuilder != null)
				Destroy (spawnBuilder.gameObject);
			spawnBuilder = null;
		}
	}
}
