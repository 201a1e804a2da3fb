/*
 * Wraps a blueprint file as shareable game content: the header supplies its name and the asset
 * types it holds, which are looked up as prefabs to build the description and the category tags,
 * and the file's own bytes are decoded as its preview image. The texture is loaded on first
 * request and cached until unloadPreviewImage or a failed decode discards it. Deleting unregisters
 * the file from BlueprintManager before the base deletion runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Steamworks;
using UnityEngine;

/// <summary>
/// A blueprint file on disk, as BlueprintManager knows it: its path, its header and its preview image
/// (the blueprint image itself).
/// </summary>
[Serializable]
public class BlueprintFile : AbstractGameContent
{
    public BlueprintHeader blueprintHeader;

    /// <summary>
    /// Excluded from serialization, so getPreviewImage rebuilds it from disk when needed.
    /// </summary>
    [NonSerialized] private Texture2D texture;

    public override void onShare(IContentProvider contentProvider, ulong id)
    {
    }

    public override ulong getId(IContentProvider contentProvider)
    {
        if (contentProvider is SteamWorkshopContentProvider)
        {
            // Only the Steam Workshop provider yields a published file id; any other provider
            // gives 0, which hasId reads as having no id.
            return (ulong) getContentProviderData(contentProvider).get<PublishedFileId_t>(SteamWorkshopContentProvider.contentProviderDataPublishedFileID);
        }
        return 0;
    }

    public override bool hasId(IContentProvider contentProvider)
    {
        if (contentProvider is SteamWorkshopContentProvider)
        {
            return getId(contentProvider) != 0;
        }
        return false;
    }

    public override Texture2D getPreviewImage()
    {
        if (texture == null && path != null && File.Exists(path))
        {
            // LoadImage resizes the texture to the decoded image, so the 2x2 size only matters
            // until then.
            texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            texture.filterMode = FilterMode.Bilinear;

            // A file that does not decode leaves texture null, so every later call reads and
            // decodes the file again.
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                UnityEngine.Object.Destroy(texture);
                texture = null;
            }
        }
        return texture;
    }

    public void unloadPreviewImage()
    {
        if (texture == null)
        {
            return;
        }

        UnityEngine.Object.Destroy(texture);
        texture = null;
    }

    public override string getName()
    {
        return blueprintHeader.name;
    }

    /// <summary>
    /// Lists the rides the blueprint holds, or null if it holds none.
    /// </summary>
    public override string getDescription()
    {
        StringBuilder sb = new StringBuilder();

        foreach (string type in blueprintHeader.getAllTypes())
        {
            Attraction attraction = ScriptableSingleton<AssetManager>.Instance.getPrefab(type) as Attraction;
            if (attraction != null)
            {
                sb.AppendLine(attraction.getName());
            }
        }

        // An empty builder means no type resolved to an Attraction; the trailing newline from
        // AppendLine is trimmed below.
        if (sb.Length == 0)
        {
            return null;
        }

        return I18N.GetString("Contains:") + "\n" + sb.ToString().TrimEnd();
    }

    /// <summary>
    /// The builder categories the blueprint is listed under: those of the rides it holds, else those of its other objects.
    /// </summary>
    public IEnumerable<string> categoryTags
    {
        get
        {
            List<string> rideTags = new List<string>();
            List<string> otherTags = new List<string>();

            foreach (string type in blueprintHeader.getAllTypes())
            {
                BuildableObject prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab(type) as BuildableObject;
                if (prefab == null)
                {
                    continue;
                }

                // Tags are split by rides versus other objects and kept once each; for example two
                // coasters and a bench yield only the coaster tag.
                List<string> tags = prefab is Attraction ? rideTags : otherTags;
                string tag = prefab.getCategoryTag();
                if (!tags.Contains(tag))
                {
                    tags.Add(tag);
                }
            }

            return rideTags.Count > 0 ? rideTags : otherTags;
        }
    }

    public override void delete(OnDeleteResultHandler onDeleteResultHandler)
    {
        BlueprintManager.Instance.unregisterFile(this);

        base.delete(onDeleteResultHandler);
    }
}
