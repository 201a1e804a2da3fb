/// <summary>
/// Called when a content provider finished storing or unsubscribing a piece of game content.
/// </summary>
public delegate void ContentProviderTransactionFinishedHandler(IContentProvider contentProvider, AbstractGameContent gameContent, bool successful, string resultMessage);
