/*
 * Tutorial condition met when the block at a fixed cell is a Path carrying an attachment of type
 * T, or when that cell holds no Path at all.
 */
namespace Parkitect.Tutorial
{
	public class ConditionHasPathAttachment<T> : TutorialCondition where T : PathAttachment
	{
		private int x;
		private float y;
		private int z;
		
		public ConditionHasPathAttachment(int x, float y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public bool isFinished()
		{
			Path path = GameController.Instance.park.blockData.getBlock(x, y, z) as Path;
			if (path == null)
				return true;
			
			foreach (PathAttachment attachment in path.getPathAttachments())
			{
				if (attachment is T)
					return true;
			}

			return false;
		}
	}
}
