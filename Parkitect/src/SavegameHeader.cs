/*
 * Header stored as the first JSON line of every savegame and scenario, holding park stats,
 * settings, the scenario and a PNG screenshot. tryDeserialize opens a file or byte array in the
 * Savegame context and returns the deserializer only when its first object is a header whose
 * version is between 0 and 41. On save, serialize renders a fresh 200x200 screenshot from the main
 * camera and stores it as base64 PNG; on load, deserialize reverses this and fills in defaults,
 * and decodeScreenshotToTexture turns the bytes into a preview texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using ICSharpCode.SharpZipLib.GZip;

public class SavegameHeader : FileHeader
{
    [Serialized] public int parkDate;

    [Serialized] public float money;

    [Serialized] public int guestCount;

    [Serialized] public float parkRating;

    [Serialized]
    [DontSerializeIn(SerializationContext.Context.Scenario)]
    public float timePlayed;

    [Serialized] public bool isScenario;

    [Serialized] public ParkSettings parkSettings;

    [Serialized] public Scenario scenario;

    /// <summary>
    /// Stored in the file as base64 under "screenshot" rather than through the Serialized
    /// attribute.
    /// </summary>
    public byte[] screenshot;

    /// <exception cref="IOException"></exception>
    /// <exception cref="GZipException">On malformed compressed format.</exception>
    /// <exception cref="NotSupportedException">Unknown serialization context.</exception>
    public static SavegameDeserializer tryDeserialize(string filePath)
    {
        SavegameDeserializer deserializer = null;

        try
        {
            deserializer = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Savegame));
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed instantiating deserializer for " + filePath + ": "+e);
            return null;
        }

        // Reading the header consumes the first line, and any failure there yields null instead of
        // a deserializer.
        if (readHeader(deserializer) == null)
        {
            return null;
        }

        return deserializer;
    }

    public static SavegameDeserializer tryDeserialize(byte[] bytes)
    {
        SavegameDeserializer deserializer = null;

        try
        {
            deserializer = new SavegameDeserializer(bytes, new SerializationContext(SerializationContext.Context.Savegame));
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed instantiating deserializer for given bytes " + e);
            return null;
        }

        if (readHeader(deserializer) == null)
        {
            return null;
        }

        return deserializer;
    }

    private static SavegameHeader readHeader(SavegameDeserializer savegameDeserializer)
    {
        // FirstOrDefault stops after the first object, so only the header line is read here.
        var loadedObject = savegameDeserializer.loadNextObject().FirstOrDefault();

        SavegameHeader header = loadedObject as SavegameHeader;

        // Anything that is not a SavegameHeader, or a version below 0 or above 41, is rejected.
        if (header == null || header.savegameVersion < 0 || header.savegameVersion > 41)
        {
            return null;
        }
        return header;
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        // With antiAliasing at 1, the render target and texture are both 200x200 pixels.
        int width = 200;
        int height = 200;
        int antiAliasing = 1;

        /* configure rendering */
        RenderTexture renderTexture = new RenderTexture(width * antiAliasing, height * antiAliasing, 24);
        Camera.main.targetTexture = renderTexture;

        Texture2D screenshot = new Texture2D(width * antiAliasing, height * antiAliasing, TextureFormat.RGB24, false);

        /* render screenshot */
        BlurOptimized blurOptimized = Camera.main.gameObject.GetComponent<BlurOptimized>();
        bool blurEnabled = false;

        // Blur is switched off only for this render and then put back in its previous state.
        if (blurOptimized != null)
        {
            blurEnabled = blurOptimized.enabled;
            blurOptimized.enabled = false;
        }
        Camera.main.Render();

        if (blurOptimized != null)
        {
            blurOptimized.enabled = blurEnabled;
        }

        // ReadPixels copies from the active render texture, so it must be set before reading.
        RenderTexture.active = renderTexture;
        screenshot.ReadPixels(new Rect(0, 0, width * antiAliasing, height * antiAliasing), 0, 0);

        /* reset camera */
        Camera.main.targetTexture = null;
        // Both are reset so the main camera draws to the screen again.
        RenderTexture.active = null;
        UnityEngine.Object.Destroy(renderTexture);

        /* save screenshot */
        this.screenshot = screenshot.EncodeToPNG();

        UnityEngine.Object.Destroy(screenshot);

        // Added before the base fields are written into the same dictionary.
        values.Add("screenshot", Convert.ToBase64String(this.screenshot));

        base.serialize(context, values);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // Base fields are read first, so savegameVersion and gameVersion are known before the
        // fallback below.
        base.deserialize(context,values);

        if (values.ContainsKey("screenshot"))
        {
            screenshot = Convert.FromBase64String((string) values["screenshot"]);
        }

        // A version of 0 or less falls back to gameVersion.
        if (savegameVersion <= 0)
        {
            savegameVersion = gameVersion;
        }

        // A header without settings gets defaults, which getDescription reads for goalsEnabled.
        if (parkSettings == null)
        {
            parkSettings = new ParkSettings();
        }
    }

    public Texture2D decodeScreenshotToTexture()
    {
        if (screenshot != null && screenshot.Length > 0)
        {
            // A 1x1 placeholder; LoadImage resizes it to the decoded image.
            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            texture.filterMode = FilterMode.Bilinear;

            bool loaded = texture.LoadImage(screenshot);

            if (!loaded)
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }
            
            // An image 8 pixels wide or less is treated as no preview at all.
            if (texture.width <= 8)
            {
                UnityEngine.Object.Destroy(texture);
                return null;
            }

            return texture;
        }
        return null;
    }
}
