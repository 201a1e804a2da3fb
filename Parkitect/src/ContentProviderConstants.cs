/// <summary>
/// Holds the key string used to identify content provider data.
/// </summary>
public abstract class ContentProviderConstants
{
	public const string contentProviderDataFileID = "ContentProviderData_fileID";
}
