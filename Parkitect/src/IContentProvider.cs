using UnityEngine;

/// <summary>
/// A place game content (blueprints, parks, scenarios, mods) can be shared to and installed from, like the Steam Workshop.
/// </summary>
public interface IContentProvider
{
    /// <summary>
    /// Starts sharing the item. The returned receiver reports progress, and the handler is called
    /// when the transfer finishes.
    /// </summary>
    ContentProviderProgressReceiver store(ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler storeFinishedHandler);

    void unsubscribe(AbstractGameContent gameContent, ContentProviderTransactionFinishedHandler unsubscribeFinishedHandler);

    bool canShow(ContentProviderItem contentProviderItem);

    void showOnline(ContentProviderItem contentProviderItem);

    RectTransform getProviderSpecificInfoPanel();

    string getProviderName();

    Texture2D getProviderIcon();

    /// <summary>
    /// A fixed key to tell providers apart, unlike the shown provider name.
    /// </summary>
    string getProviderIdentifier();
}
