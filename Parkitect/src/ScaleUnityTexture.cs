/*
 * Resizes a pixel array in two separable passes: rows are filtered into a float buffer, and
 * columns of that buffer are filtered into bytes. Each pass uses precomputed contributions, which
 * give the first source index and the normalized weights for each target pixel.
 */
using System;
using UnityEngine;

/// <summary>
/// Resizing of texture pixels (rows from the bottom, as Texture2D.GetPixels32 gives them) with the Lanczos filter (a = 3),
/// first along the rows, then along the columns. When shrinking, the filter is widened by the scale so that every
/// source pixel counts.
/// </summary>
public static class ScaleUnityTexture
{
    private const int LOBES = 3;

    public static Color32[] ScaleLanczos(Color32[] pixels, int width, int newWidth, int newHeight)
    {
        // The height is derived by integer division, so pixels.Length must be a multiple of width;
        // a width of zero throws.
        int height = pixels.Length / width;

        // rows: width x height -> newWidth x height
        float[] horizontal = new float[newWidth * height * 4];
        // One contribution per target column, reused for every row.
        Contribution[] columns = getContributions(width, newWidth);
        for (int y = 0; y < height; y++)
        {
            int sourceRow = y * width;
            for (int x = 0; x < newWidth; x++)
            {
                Contribution contribution = columns[x];
                float r = 0f, g = 0f, b = 0f, a = 0f;
                for (int i = 0; i < contribution.weights.Length; i++)
                {
                    Color32 pixel = pixels[sourceRow + contribution.first + i];
                    float weight = contribution.weights[i];
                    r += pixel.r * weight;
                    g += pixel.g * weight;
                    b += pixel.b * weight;
                    a += pixel.a * weight;
                }
                // The buffer keeps four unrounded floats per pixel, so overshoot from negative
                // lobes survives until the final rounding.
                int index = (y * newWidth + x) * 4;
                horizontal[index] = r;
                horizontal[index + 1] = g;
                horizontal[index + 2] = b;
                horizontal[index + 3] = a;
            }
        }

        // columns: newWidth x height -> newWidth x newHeight
        Color32[] result = new Color32[newWidth * newHeight];
        // The second pass filters along the original height, reading the already-resized rows.
        Contribution[] rows = getContributions(height, newHeight);
        for (int y = 0; y < newHeight; y++)
        {
            Contribution contribution = rows[y];
            for (int x = 0; x < newWidth; x++)
            {
                float r = 0f, g = 0f, b = 0f, a = 0f;
                for (int i = 0; i < contribution.weights.Length; i++)
                {
                    int index = ((contribution.first + i) * newWidth + x) * 4;
                    float weight = contribution.weights[i];
                    r += horizontal[index] * weight;
                    g += horizontal[index + 1] * weight;
                    b += horizontal[index + 2] * weight;
                    a += horizontal[index + 3] * weight;
                }
                // toByte rounds and clamps each channel, since the sums can fall below 0 or rise
                // above 255.
                result[y * newWidth + x] = new Color32(toByte(r), toByte(g), toByte(b), toByte(a));
            }
        }
        return result;
    }

    // the source pixels a target pixel is made of, and their weights (adding up to 1)
    private struct Contribution
    {
        public int first;
        public float[] weights;
    }

    private static Contribution[] getContributions(int sourceSize, int targetSize)
    {
        float scale = (float)targetSize / sourceSize;
        // When shrinking 512 to 128, scale is 0.25, filterScale is 4 and support is 12 source
        // pixels on each side; when enlarging, filterScale stays 1 and support stays 3.
        float filterScale = Mathf.Max(1f, 1f / scale);
        float support = LOBES * filterScale;

        Contribution[] contributions = new Contribution[targetSize];
        for (int target = 0; target < targetSize; target++)
        {
            // the target pixel's center in source pixels
            float center = (target + 0.5f) / scale - 0.5f;
            // For target 0 at scale 0.25, center is 1.5, first is ceil(-10.5) clamped to 0, and
            // last is floor(13.5) = 13, giving 14 weights.
            int first = Math.Max(0, (int)Math.Ceiling(center - support));
            int last = Math.Min(sourceSize - 1, (int)Math.Floor(center + support));
            if (last < first)
            {
                // If clamping leaves an empty window, the nearest source pixel alone is used.
                first = last = Mathf.Clamp(Mathf.RoundToInt(center), 0, sourceSize - 1);
            }

            float[] weights = new float[last - first + 1];
            float sum = 0f;
            for (int i = first; i <= last; i++)
            {
                // Dividing by filterScale stretches the kernel so each lobe spans filterScale
                // source pixels.
                float weight = lanczos((i - center) / filterScale);
                weights[i - first] = weight;
                sum += weight;
            }
            // Normalizing keeps brightness, even at the edges where the clamped window drops part
            // of the kernel.
            if (sum != 0f)
            {
                for (int i = 0; i < weights.Length; i++)
                {
                    weights[i] /= sum;
                }
            }
            else
            {
                // If the weights cancel to zero, the source pixel nearest the center gets full
                // weight.
                weights[Mathf.Clamp(Mathf.RoundToInt(center) - first, 0, weights.Length - 1)] = 1f;
            }
            contributions[target] = new Contribution { first = first, weights = weights };
        }
        return contributions;
    }

    private static float lanczos(float x)
    {
        // This is the limit of the formula at zero, and it avoids 0/0.
        if (x == 0f)
        {
            return 1f;
        }
        if (x <= -LOBES || x >= LOBES)
        {
            return 0f;
        }
        float piX = Mathf.PI * x;
        // This is a·sin(πx)·sin(πx/a)/(πx)² with a = LOBES, which is zero at every nonzero integer
        // x.
        return LOBES * Mathf.Sin(piX) * Mathf.Sin(piX / LOBES) / (piX * piX);
    }

    private static byte toByte(float value)
    {
        return (byte)Mathf.Clamp(Mathf.RoundToInt(value), 0, 255);
    }
}
