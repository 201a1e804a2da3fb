/*
 * Debug window that shows, for each shop, either every guest's interest score or how many guests
 * rate that shop highest among all shops. In the per-guest view, a column of guest name buttons
 * lines up with the rows. Values are recomputed from the park's guest and shop lists on every
 * draw.
 */
using UnityEngine;

public class DebugShopInterests : DebugWindow
{
	private string[] debuggers = new string[2] { "Interest per guest", "Highest interest count" };

	private int selectedDebugger;

	protected override void drawUI()
	{
		GUILayout.BeginVertical();
		this.selectedDebugger = GUILayout.SelectionGrid(this.selectedDebugger, this.debuggers, this.debuggers.Length);
		GUILayout.Label(this.debuggers[this.selectedDebugger]);
		GUILayout.BeginHorizontal();
		if (this.selectedDebugger == 0)
		{
			GUILayout.BeginVertical(GUILayout.Width(40f));
			// The gap leaves room for the shop name button that heads each shop column.
			GUILayout.Space(22f);
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				if (GUILayout.Button(guest.getName()))
				{
					guest.onOpenInfoWindow();
				}
			}
			GUILayout.EndVertical();
		}
		foreach (Shop shop in this.gameController.park.getShops())
		{
			GUILayout.BeginVertical(GUILayout.Width(40f));
			if (GUILayout.Button(shop.getCustomizedName()))
			{
				shop.onOpenInfoWindow();
			}
			this.drawShopInfo(shop);
			GUILayout.EndVertical();
		}
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
	}

	private void drawShopInfo(Shop shop)
	{
		switch (this.selectedDebugger)
		{
		case 0:
		{
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				// Shows one score per guest, to two decimals, in the same order as the name
				// column.
				GUILayout.Label(TextUtility.formatNumber(shop.gaugeInterest(guest), 2));
			}
			break;
		}
		case 1:
		{
			int highestInterestCount = 0;
			foreach (Guest guest in this.gameController.park.getGuests())
			{
				Shop bestShop = shop;
				float interest = shop.gaugeInterest(guest);
				foreach (Shop otherShop in this.gameController.park.getShops())
				{
					float otherInterest = otherShop.gaugeInterest(guest);
					// A guest counts for this shop unless some shop scores strictly higher, so
					// tied shops each get the guest.
					if (otherInterest > interest)
					{
						bestShop = null;
						break;
					}
				}
				if (bestShop == shop)
				{
					highestInterestCount++;
				}
			}
			GUILayout.Label(TextUtility.formatNumber(highestInterestCount));
			break;
		}
		}
	}

	public override string getName()
	{
		return "Shop Interests";
	}

	protected override float getWidth()
	{
		// Leaves 200 pixels of the screen width free.
		return Screen.width - 200f;
	}
}
