/*
 * Wraps one savegame or scenario file as browsable game content. The name, preview and description
 * all come from its SavegameHeader, and the type is SCENARIO exactly when that header's isScenario
 * is set. The preview texture is decoded lazily and kept until unloadPreviewImage, and delete
 * removes the file from the matching SavegameManager cache before the base delete.
 */
using System;
using System.Text;
using Steamworks;
using UnityEngine;

[Serializable]
public class SavegameFile : AbstractGameContent
{
    public SavegameHeader savegameHeader;

    /// <summary>
    /// Cached decoded preview, excluded from serialization.
    /// </summary>
    [NonSerialized] private Texture2D texture;

    public enum SavegameType
    {
        SAVEGAME,
        SCENARIO
    }

    public override void onShare(IContentProvider contentProvider, ulong id)
    {
    }

    public override ulong getId(IContentProvider contentProvider)
    {
        if (contentProvider is SteamWorkshopContentProvider)
        {
            // The Workshop id is stored under this key in the provider data for the Steam Workshop
            // provider.
            return (ulong) getContentProviderData(contentProvider).get<PublishedFileId_t>("SteamWorkshopContentProvider_publishedFileID");
        }
        return 0;
    }

    public override bool hasId(IContentProvider contentProvider)
    {
        if (contentProvider is SteamWorkshopContentProvider)
        {
            // An id of 0 means the file has not been published.
            return (getId(contentProvider) != 0);
        }
        return false;
    }

    public override Texture2D getPreviewImage()
    {
        // Decoded only once; a failed decode stays null and is retried on the next call.
        if (texture == null && savegameHeader != null)
        {
            texture = savegameHeader.decodeScreenshotToTexture();
        }
        return texture;
    }

    public override String getName()
    {
        return savegameHeader.name;
    }

    public SavegameType type
    {
        get { return savegameHeader.isScenario ? SavegameType.SCENARIO : SavegameType.SAVEGAME; }
    }

    public void unloadPreviewImage()
    {
        if (texture == null)
        {
            return;
        }

        // Destroys the texture explicitly so it does not stay in memory until another decode
        // replaces it.
        UnityEngine.Object.Destroy(texture);
        texture = null;
    }

    public override String getDescription()
    {
        if (type == SavegameType.SCENARIO && savegameHeader.scenario != null)
        {
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(savegameHeader.scenario.description))
            {
                sb.AppendLine(I18N.GetString(savegameHeader.scenario.description));
            }

            // Goals are listed only when they are enabled and at least one exists, with a blank
            // line after any description.
            if (savegameHeader.parkSettings.goalsEnabled && savegameHeader.scenario.goals.getGoals().Count > 0)
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.AppendLine(I18N.GetString("Scenario:"));
                sb.AppendLine(savegameHeader.scenario.goals.getGoalDescriptions());
            }
            
            return sb.ToString();
        }
        // Savegames have no description.
        return null;
    }

    public override void delete(AbstractGameContent.OnDeleteResultHandler onDeleteResultHandler)
    {
        // The cache entry is removed first so the managers no longer list the file while it is
        // deleted.
        switch (this.type)
        {
            case SavegameType.SAVEGAME:
                SavegameManager.Savegames.unregisterFile(this.path);
                break;
            case SavegameType.SCENARIO:
                SavegameManager.Scenarios.unregisterFile(this.path);
                break;
        }

        base.delete(onDeleteResultHandler);
    }
}
