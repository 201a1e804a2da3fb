/*
 * Packs a list of serialized objects into a blueprint. A header with name, versions, manufacturer
 * and summed prices comes first, then one JSON line per object. This is gzip-compressed and
 * wrapped in a small binary envelope carrying its length and an MD5 hash. save renders a preview
 * of the objects, composites it between a background and a foreground image, and hides the
 * envelope in the lowest bit of each colour and alpha channel of the resulting PNG. When Steam is
 * initialized, the file is also written to Steam remote storage, then it is registered with
 * BlueprintManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Hjg.Pngcs;
using MiniJSON;
using Steamworks;
using UnityEngine;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;

public class BlueprintSerializer {
    /// <summary>
    /// Preview image size; save requests a 512 × 512 screenshot to match.
    /// </summary>
    public const int blueprintWidth = 512;
    public const int blueprintHeight = 512;

    private List<SerializedMonoBehaviour> serializedObjects;
    private string name;

    public BlueprintSerializer(List<SerializedMonoBehaviour> serializedObjects, string name) {
        this.serializedObjects = serializedObjects;
        this.name = name;
    }

    /// <summary>
    /// The header is filled in before the object lines, so the costs it carries cover exactly the
    /// objects written below. Both loops skip objects whose canBeSerialized is false in the same
    /// way.
    /// </summary>
    public byte[] getSerialized() {
        var context = new SerializationContext(SerializationContext.Context.Blueprint);

        BlueprintHeader header = new BlueprintHeader();

        header.name = name;
        header.savegameVersion = 41;
        header.gameVersion = 75;
        header.gameVersionName = "Version 1.4";
        header.date = DateTime.Now.Ticks;
        header.manufacturerName = Settings.Instance.blueprintManufacturerName;

        foreach (SerializedMonoBehaviour serializedObject in serializedObjects) {
            if (!serializedObject.canBeSerialized())
                continue;

            // approximateCost sums every buildable object's real price, while
            // approximateCostWithoutDeco leaves out Deco instances.
            if (serializedObject is BuildableObject) {
                float price = ((BuildableObject) serializedObject).getRealPrice();

                header.approximateCost += price;

                if (!(serializedObject is Deco)) {
                    header.approximateCostWithoutDeco += price;
                }
            }

            header.addSerializedObject(serializedObject);
        }

        byte[] serializedStringBytes;

        // The gzip and writer usings close before ms.ToArray, which flushes the compressed data
        // and gzip trailer into ms; reading ms inside them could yield a truncated stream.
        using (var ms = new MemoryStream()) {
            using (Stream gos = new GZipOutputStream(ms))
            using (var sw = new StreamWriter(gos)) {
                // First line is the JSON header; each following line is one object's JSON.
                sw.WriteLine(Json.Serialize(Serializer.serialize(context, header)));

                for (int i = 0; i < serializedObjects.Count; i++) {
                    SerializedMonoBehaviour serializedObject = serializedObjects[i];

                    if (!serializedObject.canBeSerialized())
                        continue;

                    sw.WriteLine(serializedObject.getJSONString(context));
                }
            }

            serializedStringBytes = ms.ToArray();
        }

        // Length and hash both describe the compressed payload, not the JSON text.
        UInt32 length = (uint) serializedStringBytes.Length;
        byte version = 1;

        byte[] verificationHash;
        using (MD5 md5 = MD5.Create()) {
            verificationHash = md5.ComputeHash(serializedStringBytes);
        }

        // Envelope layout: two marker bytes, one version byte, a 4-byte little-endian length, the
        // 16-byte MD5, then the payload, so 23 bytes precede the data.
        byte[] complete;
        using (var ms = new MemoryStream())
        using (var bw = new BinaryWriter(ms)) {
            bw.Write((byte) 'S');
            bw.Write((byte) 'M');
            bw.Write(version);
            bw.Write(length);
            bw.Write(verificationHash);
            bw.Write(serializedStringBytes);

            complete = ms.ToArray();
        }

        return complete;
    }

    /// <summary>
    /// Steps run in a fixed order: serialize, render and write a temporary screenshot PNG, re-read
    /// it row by row with Pngcs to composite and embed bits, then upload, delete the temporary file
    /// and register.
    /// </summary>
    public BlueprintFile save(string filePath) {
        byte[] serializedBytes = this.getSerialized();
        long bytes = serializedBytes.Length * 8;

        Debug.Log("total blueprint: " + serializedBytes.Length / 1024 + " kb, " + serializedBytes.Length * 8 + " bit");

        SaveLog.Write(SaveLog.Initiator.MANUAL, SaveLog.Action.WRITE, filePath);

        BlueprintScreenshotCamera screenshotCamera =
            UnityEngine.Object.Instantiate<BlueprintScreenshotCamera>(ScriptableSingleton<AssetManager>.Instance
                .blueprintScreenshotCameraGO);

        List<GameObject> gameObjects = new List<GameObject>();
        foreach (SerializedMonoBehaviour serializedObject in serializedObjects)
            gameObjects.Add(serializedObject.gameObject);

        Texture2D screenshot = screenshotCamera.takeScreenshot(512, 512, gameObjects.ToArray());
        UnityEngine.Object.Destroy(screenshotCamera.gameObject);

        // Temporary file read back as pngSs below and deleted before returning.
        string screenshotPath = GameController.blueprintsPath + "/" + "temp.png";

        File.WriteAllBytes(screenshotPath, screenshot.EncodeToPNG());
        UnityEngine.Object.Destroy(screenshot);

        // Background and foreground rows are read at the same row indices as the screenshot, so
        // these images need at least as many rows and columns as it has.
        PngReader pngBg = FileHelper.CreatePngReader(System.IO.Path.Combine(Application.streamingAssetsPath, "designsave_bg.png"));
        PngReader pngFg = FileHelper.CreatePngReader(System.IO.Path.Combine(Application.streamingAssetsPath, "designsave_fg.png"));
        PngReader pngSs = FileHelper.CreatePngReader(screenshotPath);
        PngWriter pngResult = FileHelper.CreatePngWriter(filePath, pngSs.ImgInfo, true);

        int copyMask = Hjg.Pngcs.Chunks.ChunkCopyBehaviour.COPY_ALL_SAFE;
        pngResult.CopyChunksFirst(pngSs, copyMask);
        int channels = pngSs.ImgInfo.Channels;

        int byteIndex = 0;
        int bitShift = 0;

        for (int row = 0; row < pngSs.ImgInfo.Rows; row++) {
            var imageLineScreenshot = pngSs.ReadRowInt(row);
            var imageLineBg = pngBg.ReadRowInt(row);
            var imageLineFg = pngFg.ReadRowInt(row);

            for (int col = 0; col < pngSs.ImgInfo.Cols; col++) {
                // Alpha values are read at offset 3 of each pixel and normalized to 0–1.
                float s = imageLineScreenshot.Scanline[col * channels + 3] / 255f;
                float b = imageLineBg.Scanline[col * channels + 3] / 255f;
                // Standard "over" compositing of the screenshot onto the background. Example: s =
                // 0.5, b = 1 gives o = 1, and each colour becomes half screenshot, half
                // background.
                float o = s + b * (1 - s);

                //blend bg with ss
                for (int i = 0; i < 3; i++) {
                    imageLineScreenshot.Scanline[col * channels + i] = Mathf.RoundToInt(
                        (imageLineScreenshot.Scanline[col * channels + i] * s +
                         imageLineBg.Scanline[col * channels + i] * b * (1f - s)) / o);
                }

                // Second "over" step: the foreground goes on top of the previous result, whose
                // alpha is now s; the combined alpha is stored as the pixel's alpha.
                float f = imageLineFg.Scanline[col * channels + 3] / 255f;
                s = o;
                o = f + s * (1 - f);

                imageLineScreenshot.Scanline[col * channels + 3] = Mathf.RoundToInt(o * 255);

                //blend ss with fg
                for (int i = 0; i < 3; i++) {
                    imageLineScreenshot.Scanline[col * channels + i] = Mathf.RoundToInt(
                        (imageLineFg.Scanline[col * channels + i] * f +
                         imageLineScreenshot.Scanline[col * channels + i] * s * (1f - f)) / o);
                }

                // Once every byte is embedded, the remaining pixels are only composited.
                if (byteIndex >= serializedBytes.Length)
                    continue;

                // Each pixel carries four bits, one in the lowest bit of each of its four
                // channels, alpha included. Bits are taken from the lowest bit of each byte
                // upward.
                for (int i = 0; i < 4; i++) {
                    int pixel = imageLineScreenshot.Scanline[col * channels + i];
                    byte current = serializedBytes[byteIndex];

                    int copied = (current >> bitShift) & 1;

                    // Sets the pixel's lowest bit to copied: -1 is all ones, so a 1 bit flips a 0
                    // low bit to 1; with copied = 0 a set low bit is flipped to 0.
                    pixel ^= ((-copied) ^ pixel) & 1;
                    imageLineScreenshot.Scanline[col * channels + i] = pixel;

                    bitShift++;
                    if (bitShift < 8)
                        continue;

                    bitShift = 0;
                    byteIndex++;

                    if (byteIndex >= serializedBytes.Length)
                        break;
                }
            }

            pngResult.WriteRow(imageLineScreenshot, row);
        }

        // Bits actually embedded: whole bytes times 8 plus the bits of a partly written byte.
        Debug.Log("wrote " + (byteIndex * 8 + bitShift) + " bit");

        pngResult.CopyChunksLast(pngSs, copyMask);

        pngResult.End();
        pngSs.End();

        if (SteamManager.Initialized) {
            byte[] handle = File.ReadAllBytes(filePath);
            // The uploaded bytes are the finished PNG read back from filePath, stored under its
            // file name.
            SteamRemoteStorage.FileWriteAsync(System.IO.Path.GetFileName(filePath), handle, (uint) handle.Length);
        }

        File.Delete(screenshotPath);

        return BlueprintManager.Instance.registerFile(filePath, AbstractGameContent.ContentSource.USER_CREATED);
    }

    /// <summary>
    /// Equals 512 × 512 pixels times 4 embedded bits each, that is 1,048,576 bits.
    /// </summary>
    public static long getAvailableBitsCount() {
        return 1024 * 1024;
    }
}
