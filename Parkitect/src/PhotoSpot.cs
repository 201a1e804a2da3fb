/// <summary>
/// Path Attachment which can be used as a photo spot
/// </summary>
public class PhotoSpot : PathAttachment
{
	/// <summary>
	/// This tile is not vandalizable
	/// </summary>
	/// <returns></returns>
	public override bool isVandalizable()
	{
		// Always false, so a photo spot can never be vandalized.
		return false;
	}
}
