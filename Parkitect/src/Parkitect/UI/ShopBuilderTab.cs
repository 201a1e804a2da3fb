/*
 * Builder tab that lists only the shop objects that report themselves as available, and closes its
 * enclosing window frame after the base handling of a newly built shop.
 */
namespace Parkitect.UI
{
	public class ShopBuilderTab : BuilderTab
	{

		protected override void Awake()
		{
			base.Awake();
			this.minimizeWithActiveBuilder = true;
		}


		protected override void addItems()
		{
			foreach (var shop in ScriptableSingleton<AssetManager>.Instance.getShopObjects())
			{
				if (shop.isAvailable())
					this.addItem(shop);
			}
		}

		protected override void onBuilt(SerializedMonoBehaviour builtObjectInstance)
		{
			base.onBuilt(builtObjectInstance);
			GetComponentInParent<UIWindowFrame>().close();
		}
	}
}
