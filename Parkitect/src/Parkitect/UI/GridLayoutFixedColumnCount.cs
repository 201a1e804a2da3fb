/*
 * Resizes a grid layout's cells into squares whenever the rect changes size, based on a fixed
 * column count.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	public class GridLayoutFixedColumnCount : UIBehaviour
	{
		public int columnCount = 2;

		private RectTransform rectTransform;

		private GridLayoutGroupList gridLayout;

		protected override void Awake()
		{
			base.Awake();
			rectTransform = GetComponent<RectTransform>();
			gridLayout = GetComponent<GridLayoutGroupList>();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			base.OnRectTransformDimensionsChange();
			// Skips resize callbacks that arrive before Awake has cached the components.
			if (rectTransform != null)
			{
				// For example, 420 wide with spacing 10 and horizontal padding 10 gives 400, so
				// two columns of 200x200 cells.
				float width = rectTransform.rect.size.x - gridLayout.spacing.x - gridLayout.padding.horizontal;
				gridLayout.cellSize = new Vector2(width / columnCount, width / columnCount);
			}
		}
	}
}
