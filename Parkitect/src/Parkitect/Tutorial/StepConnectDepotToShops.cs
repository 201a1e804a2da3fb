/*
 * Step that finishes when each of two cells either holds no ProductShop or holds one with a depot
 * set. A cell without a shop does not block the step, and the base check comes last.
 */
namespace Parkitect.Tutorial
{
	public class StepConnectDepotToShops : TutorialStep
	{
		private int shopAx;
		private float shopAy;
		private int shopAz;
		private int shopBx;
		private float shopBy;
		private int shopBz;

		public StepConnectDepotToShops(int shopAx, float shopAy, int shopAz, int shopBx, float shopBy, int shopBz)
		{
			this.shopAx = shopAx;
			this.shopAy = shopAy;
			this.shopAz = shopAz;
			this.shopBx = shopBx;
			this.shopBy = shopBy;
			this.shopBz = shopBz;
		}

		public override bool isFinished()
		{
			ProductShop productShop = GameController.Instance.park.blockData.getBlock(shopAx, shopAy, shopAz) as ProductShop;
			if (productShop != null)
			{
				if (productShop.depot == null)
					return false;
			}
			
			productShop = GameController.Instance.park.blockData.getBlock(shopBx, shopBy, shopBz) as ProductShop;
			if (productShop != null)
			{
				if (productShop.depot == null)
					return false;
			}

			return base.isFinished();
		}
	}
}
