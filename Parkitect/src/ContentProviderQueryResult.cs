/*
 * Holds one workshop search result (file id, title, preview URL and optional key-value tags) and
 * downloads its preview image only when needed. loadPreviewImage is a coroutine that fetches the
 * URL only if no texture exists yet, then calls the callback either way. unloadPreviewImage
 * destroys the texture, so a later load fetches it again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Steamworks;
using UnityEngine;

public class ContentProviderQueryResult
{
    public PublishedFileId_t fileID;
    public string title;
    public string previewURL;
    public Texture2D previewTexture;

    /// <summary>
    /// Created on the first addKeyValueTag call. It stays null for results without tags, and
    /// getKeyValueTag treats that as "no value".
    /// </summary>
    private Dictionary<string, string> keyValueTags;

    public ContentProviderQueryResult()
    {
    }

    public void addKeyValueTag(string key, string value)
    {
        if(keyValueTags == null)
        {
            keyValueTags = new Dictionary<string, string>();
        }
        // Dictionary.Add throws on a duplicate key, so the same key can't be added twice to one
        // result.
        keyValueTags.Add(key, value);
    }

    public string getKeyValueTag(string key)
    {
        if(keyValueTags == null)
        {
            return null;
        }
        string value = null;
        // TryGetValue leaves value null when the key is absent, so a missing key returns null.
        keyValueTags.TryGetValue(key, out value);
        return value;
    }

    public IEnumerator loadPreviewImage(OnPreviewTextureLoaded onPreviewTextureLoaded)
    {
        if (previewTexture == null && !string.IsNullOrEmpty(previewURL))
        {
            WWW www = new WWW(previewURL);
            yield return www;
            previewTexture = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT1, false);
            www.LoadImageIntoTexture(previewTexture);
            www.Dispose();
            www = null;
        }
        // Runs whether or not a download happened, including when previewURL is empty. Callers are
        // always notified, but previewTexture may still be null at that point.
        onPreviewTextureLoaded(this);
    }

    public void unloadPreviewImage()
    {
        if(previewTexture != null)
        {
            UnityEngine.Object.Destroy(previewTexture);
            previewTexture = null;
        }
    }

    public delegate void OnPreviewTextureLoaded(ContentProviderQueryResult contentProviderQueryResult);
}
