/*
 * Step that finishes when every cell in one or more rectangles, each at its own height, holds a
 * block of type T. Rectangles come from the chainable addArea. onStart limits building to them and
 * onFinish removes those limits, so areas must be added before the step starts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.Tutorial
{
	public class StepBuildBlockArea<T> : TutorialStep where T : Block
	{
		struct BlockArea
		{
			public int fromX;
			public int toX;
			public int fromZ;
			public int toZ;
			public float y;
		}
		
		private List<BlockArea> areas = new List<BlockArea>();
		
		public override void onStart()
		{
			base.onStart();

			foreach (BlockArea area in areas)
			{
				GameController.Instance.park.addLimitedBuildArea(area.fromX, area.fromZ, area.toX, area.toZ);
				
			}
		}
		
		public override void onFinish()
		{
			base.onFinish();
			foreach (BlockArea area in areas)
			{
				GameController.Instance.park.removeLimitedBuildArea(area.fromX, area.fromZ, area.toX, area.toZ);
			}
		}

		/// <summary>
		/// The first cell without a T returns false at once; with no areas only the base check
		/// decides. A 2 by 3 area means six block lookups.
		/// </summary>
		public override bool isFinished()
		{
			foreach (BlockArea area in areas)
			{
				for (int x = area.fromX; x <= area.toX; x++)
				{
					for (int z = area.fromZ; z <= area.toZ; z++)
					{
						if (!(GameController.Instance.park.blockData.getBlock(x, area.y, z) is T))
						{
							return false;
						}
					}
				}
			}

			return base.isFinished();
		}

		public StepBuildBlockArea<T> addArea(int fromX, int fromZ, int toX, int toZ, float y)
		{
			// Each coordinate pair goes through minMax before it is stored, and isFinished walks
			// each axis from the from value to the to value inclusive.
			MathUtility.minMax(ref fromX, ref toX);
			MathUtility.minMax(ref fromZ, ref toZ);
			
			BlockArea area = new BlockArea();
			area.fromX = fromX;
			area.fromZ = fromZ;
			area.toX = toX;
			area.toZ = toZ;
			area.y = y;
			areas.Add(area);
			
			return this;
		}
	}
}
