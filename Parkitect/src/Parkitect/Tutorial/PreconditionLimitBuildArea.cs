/*
 * Precondition that restricts building to a rectangle of cells while active; remove passes the
 * same four coordinates, so the park drops exactly the rectangle that setup added.
 */
namespace Parkitect.Tutorial
{
	public class PreconditionLimitBuildArea : TutorialPrecondition
	{
		private int fromX;
		private int fromZ;
		private int toX;
		private int toZ;

		/// <summary>
		/// Single-cell form: a rectangle whose two corners are both (x, z).
		/// </summary>
		public PreconditionLimitBuildArea(int x, int z) : this(x, z, x, z)
		{

		}
		
		public PreconditionLimitBuildArea(int fromX, int fromZ, int toX, int toZ)
		{
			this.fromX = fromX;
			this.fromZ = fromZ;
			this.toX = toX;
			this.toZ = toZ;
		}
		
		public void setup()
		{
			GameController.Instance.park.addLimitedBuildArea(fromX, fromZ, toX, toZ);
		}

		public void remove()
		{
			GameController.Instance.park.removeLimitedBuildArea(fromX, fromZ, toX, toZ);
		}
	}
}
