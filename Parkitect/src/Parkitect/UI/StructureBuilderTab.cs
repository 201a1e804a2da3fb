/*
 * Fills the builder tab with one item for each structure object from the asset manager.
 */
namespace Parkitect.UI
{
	public class StructureBuilderTab : BuilderTab
	{
		protected override void addItems()
		{
			foreach (var structure in ScriptableSingleton<AssetManager>.Instance.getStructureObjects())
			{
				this.addItem(structure);
			}
		}
	}

}
