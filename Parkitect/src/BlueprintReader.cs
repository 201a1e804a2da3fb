/*
 * Pulls hidden bytes out of a PNG stream lazily. The constructor opens a PngReader on the stream,
 * and readNextByte assembles one byte from every eight sample low bits, reading rows only as the
 * caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Hjg.Pngcs;
using UnityEngine;

/// <summary>
/// Reads the data BlueprintSerializer hid in a blueprint image: one bit in the lowest bit of each of the first four
/// channels of every pixel, row by row, the lowest bit of each byte first.
/// </summary>
public class BlueprintReader : IDisposable
{
    private const int bitsPerPixel = 4;

    private readonly Stream stream;
    private PngReader pngReader;

    /// <summary>
    /// A stream that isn't a readable PNG leaves pngReader null, so readNextByte then yields
    /// nothing.
    /// </summary>
    public BlueprintReader(Stream stream)
    {
        this.stream = stream;

        try
        {
            pngReader = new PngReader(stream);
            // The PngReader must leave the stream open; Dispose closes it instead.
            pngReader.ShouldCloseStream = false;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Not a blueprint image: " + e.Message);
            pngReader = null;
        }
    }

    public IEnumerable<byte> readNextByte()
    {
        if (pngReader == null)
        {
            yield break;
        }

        ImageInfo imageInfo = pngReader.ImgInfo;
        int channels = imageInfo.Channels;
        int samplesPerRow = imageInfo.Cols * channels;

        int current = 0;
        int bitShift = 0;

        for (int row = 0; row < imageInfo.Rows; row++)
        {
            int[] scanline = pngReader.ReadRowInt(row).Scanline;

            for (int col = 0; col < imageInfo.Cols; col++)
            {
                for (int i = 0; i < bitsPerPixel; i++)
                {
                    int sample = col * channels + i;
                    if (sample >= samplesPerRow)
                    {
                        break;
                    }

                    // Bit k of a byte comes from the k-th sample read. With four channels a byte
                    // spans two pixels: low bits 1,0,1,1 then 0,0,0,0 give 0b00001101 = 13.
                    current |= (scanline[sample] & 1) << bitShift;

                    bitShift++;
                    if (bitShift < 8)
                    {
                        continue;
                    }

                    yield return (byte)current;

                    // Only complete bytes are yielded; leftover bits at the end of the image are
                    // dropped.
                    current = 0;
                    bitShift = 0;
                }
            }
        }
    }

    public void Dispose()
    {
        pngReader = null;
        stream.Dispose();
    }
}
