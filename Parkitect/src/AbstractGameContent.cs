/*
 * Base for shareable game content that tracks where an item came from, its file metadata and the
 * content providers it is linked to. Each provider gets its own ContentProviderData, created on
 * first request. Deletion depends on the source: external content is unsubscribed from every
 * linked provider, user-created content is removed from disk, and built-in or unspecified content
 * is refused, with outcomes reported through the handler passed to delete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using JetBrains.Annotations;
using Steamworks;
using UnityEngine;

public abstract class AbstractGameContent
{
    public enum ContentSource
    {
        BUILT_IN,
        USER_CREATED,
        EXTERNAL,
        UNSPECIFIED
    }

    public delegate void OnDeleteResultHandler(bool successful, string resultMessage);

    protected List<IContentProvider> contentProviders = new List<IContentProvider>();
    /// <summary>
    /// Filled lazily per provider by getContentProviderData; removeContentProvider does not remove
    /// the provider's entry from this map.
    /// </summary>
    private readonly Dictionary<IContentProvider, ContentProviderData> contentProviderDataAssoc = new Dictionary<IContentProvider, ContentProviderData>();

    [CanBeNull] public string path;

    public long diskSize;

    public DateTime writeTime;

    public bool isValidFile;

    public ContentSource contentSource = ContentSource.EXTERNAL;

    public void addContentProvider(IContentProvider contentProvider)
    {
        // Adding the same provider twice does nothing, so the list holds each provider once.
        if (!contentProviders.Contains(contentProvider)) contentProviders.Add(contentProvider);
    }

    public void removeContentProvider(IContentProvider contentProvider)
    {
        contentProviders.Remove(contentProvider);
    }

    public ReadOnlyCollection<IContentProvider> getContentProviders()
    {
        return contentProviders.AsReadOnly();
    }

    public ContentProviderData getContentProviderData(IContentProvider contentProvider)
    {
        if (!contentProviderDataAssoc.ContainsKey(contentProvider)) contentProviderDataAssoc.Add(contentProvider, new ContentProviderData());
        return contentProviderDataAssoc[contentProvider];
    }

    public abstract void onShare(IContentProvider contentProvider, ulong id);

    public abstract ulong getId(IContentProvider contentProvider);

    public abstract bool hasId(IContentProvider contentProvider);

    public abstract Texture2D getPreviewImage();

    public abstract string getName();

    public abstract string getDescription();

    public virtual bool canBeDeleted()
    {
        // Only BUILT_IN is blocked here; delete refuses UNSPECIFIED separately.
        return contentSource != ContentSource.BUILT_IN;
    }

    public virtual void delete(OnDeleteResultHandler onDeleteResultHandler)
    {
        if (!canBeDeleted())
        {
            onDeleteResultHandler(false, I18N.GetString("This can't be deleted."));
            return;
        }

        if (contentSource == ContentSource.EXTERNAL)
        {
            // The handler runs once per provider callback, so it may fire several times, or not at
            // all when no provider is linked.
            foreach (IContentProvider cp in contentProviders)
            {
                cp.unsubscribe(this, delegate(IContentProvider unsubscribedContentProvider, AbstractGameContent gameContent, bool successful, string resultMessage) { onDeleteResultHandler(successful, resultMessage); });
            }
        }
        else if (contentSource == ContentSource.USER_CREATED)
        {
            // The delete is logged before it is attempted, so a failed attempt is logged too.
            SaveLog.Write(SaveLog.Initiator.MANUAL, SaveLog.Action.DELETE, path);
            try
            {
                // A folder is removed with everything in it; a single file is also removed from
                // Steam remote storage under its bare file name when Steam is initialized.
                if (Directory.Exists(this.path))
                {
                    Directory.Delete(this.path, true);
                }
                else
                {
                    File.Delete(this.path);
                    if (SteamManager.Initialized)
                    {
                        SteamRemoteStorage.FileDelete(System.IO.Path.GetFileName(this.path));
                    }
                }
                onDeleteResultHandler(true, string.Empty);
            }
            catch (Exception e)
            {
                onDeleteResultHandler(false, I18N.GetString("Failed to delete."));
                Debug.LogError("Failed deleting game content: " + e);
            }
        }
        else onDeleteResultHandler(false, I18N.GetString("This can't be deleted."));
    }
}
