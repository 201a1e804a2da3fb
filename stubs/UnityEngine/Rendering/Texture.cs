// Part of the stand-in for the Unity engine (see README.md): Texture2D keeps its pixels for real (PNG work by Hjg.Pngcs); render textures and sprites hold their sizes, nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        RGBAHalf = 17,
        RGBAFloat = 20
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public abstract class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;
        private int texWidth;
        private int texHeight;
        private TextureFormat texFormat;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // mipChain and linear are dropped: only the full-size level is kept, where Unity also
            // builds mipmap levels and honours the linear colour space.
            Allocate(width, height, textureFormat);
        }

        public override int width { get { return texWidth; } set { } }
        public override int height { get { return texHeight; } set { } }
        public TextureFormat format { get { return texFormat; } }

        private void Allocate(int width, int height, TextureFormat textureFormat)
        {
            texWidth = Math.Max(0, width);
            texHeight = Math.Max(0, height);
            texFormat = textureFormat;
            pixels = new Color32[texWidth * texHeight];
            // A new texture is filled with Unity's grey until pixels are set.
            Color32 fill = Fit(new Color32(205, 205, 205, 205));
            for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
        }

        // Keeps a pixel to what the format can hold.
        private Color32 Fit(Color32 c)
        {
            switch (texFormat)
            {
                case TextureFormat.RGB24:
                case TextureFormat.DXT1:
                    c.a = 255;
                    break;
                case TextureFormat.Alpha8:
                    c.r = 255; c.g = 255; c.b = 255;
                    break;
            }
            return c;
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Writes outside the texture are dropped here; Unity clamps or repeats the coordinate
            // according to wrapMode.
            if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return;
            pixels[y * texWidth + x] = Fit(color);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels32: the array holds fewer pixels than the texture");
            }
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Fit(colors[i]);
        }

        // The pixels live on the CPU side only, so there is nothing to upload.
        public void Apply()
        {
        }

        // Reads from the current render target: nothing is ever drawn, so the screen is opaque black
        // and a render texture is clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            ReadPixels(source, destX, destY, true);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            Color32 blank = RenderTexture.active != null ? new Color32(0, 0, 0, 0) : new Color32(0, 0, 0, 255);
            int w = (int)source.width;
            int h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    SetPixel(destX + i, destY + j, blank);
                }
            }
        }

        // The raw bytes in the layout of the texture's format, rows from the bottom up.
        public byte[] GetRawTextureData()
        {
            // Every format but RGB24 and Alpha8 comes out as four bytes a pixel, DXT1, RGBAHalf
            // and RGBAFloat included, and no mip levels follow. A 2x2 DXT1 texture gives 16 bytes
            // here. Unity gives those formats their compressed, half or float layout and appends
            // the mip chain.
            int channels = texFormat == TextureFormat.RGB24 ? 3 : (texFormat == TextureFormat.Alpha8 ? 1 : 4);
            byte[] data = new byte[pixels.Length * channels];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                int o = i * channels;
                switch (texFormat)
                {
                    case TextureFormat.RGB24:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b;
                        break;
                    case TextureFormat.Alpha8:
                        data[o] = c.a;
                        break;
                    case TextureFormat.ARGB32:
                        data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b;
                        break;
                    default:
                        data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a;
                        break;
                }
            }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = texFormat != TextureFormat.RGB24 && texFormat != TextureFormat.DXT1;
            int channels = alpha ? 4 : 3;
            using (MemoryStream stream = new MemoryStream())
            {
                ImageInfo info = new ImageInfo(texWidth, texHeight, 8, alpha);
                PngWriter writer = new PngWriter(stream, info);
                writer.ShouldCloseStream = false;
                int[] row = new int[texWidth * channels];
                for (int r = 0; r < texHeight; r++)
                {
                    // PNG rows go from the top down, Unity's from the bottom up.
                    int y = texHeight - 1 - r;
                    for (int x = 0; x < texWidth; x++)
                    {
                        Color32 c = pixels[y * texWidth + x];
                        int o = x * channels;
                        row[o] = c.r;
                        row[o + 1] = c.g;
                        row[o + 2] = c.b;
                        if (alpha) row[o + 3] = c.a;
                    }
                    writer.WriteRowInt(row, r);
                }
                writer.End();
                return stream.ToArray();
            }
        }

        // Loads a PNG (the only image format this stand-in decodes): the texture takes the image's size
        // and becomes RGBA32 (RGB24 for an image without alpha), as Unity does. False when the data is no PNG.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
            {
                return false;
            }
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    PngReader reader = new PngReader(stream);
                    ImageInfo info = reader.ImgInfo;
                    reader.SetUnpackedMode(true);
                    PngChunkPLTE palette = info.Indexed ? reader.GetMetadata().GetPLTE() : null;
                    PngChunkTRNS transparency = reader.GetMetadata().GetTRNS();
                    int cols = info.Cols;
                    int rows = info.Rows;
                    Color32[] loaded = new Color32[cols * rows];
                    int shift = info.BitDepth == 16 ? 8 : 0;
                    int maxGrey = (1 << Math.Min(info.BitDepth, 8)) - 1;
                    for (int r = 0; r < rows; r++)
                    {
                        ImageLine line = reader.ReadRowInt(r);
                        int[] s = line.Scanline;
                        int y = rows - 1 - r;
                        for (int x = 0; x < cols; x++)
                        {
                            Color32 c;
                            if (info.Indexed)
                            {
                                int[] rgb = new int[3];
                                palette.GetEntryRgb(s[x], rgb);
                                byte a = 255;
                                if (transparency != null)
                                {
                                    int[] alphas = transparency.GetPalletteAlpha();
                                    if (s[x] < alphas.Length) a = (byte)alphas[s[x]];
                                }
                                c = new Color32((byte)rgb[0], (byte)rgb[1], (byte)rgb[2], a);
                            }
                            else if (info.Greyscale)
                            {
                                int g = info.Alpha ? s[x * 2] : s[x];
                                byte v = (byte)(info.BitDepth >= 8 ? g >> shift : g * 255 / maxGrey);
                                byte a = info.Alpha ? (byte)(s[x * 2 + 1] >> shift) : (byte)255;
                                c = new Color32(v, v, v, a);
                            }
                            else
                            {
                                int o = x * info.Channels;
                                byte a = info.Alpha ? (byte)(s[o + 3] >> shift) : (byte)255;
                                c = new Color32((byte)(s[o] >> shift), (byte)(s[o + 1] >> shift), (byte)(s[o + 2] >> shift), a);
                            }
                            loaded[y * cols + x] = c;
                        }
                    }
                    reader.End();
                    texWidth = cols;
                    texHeight = rows;
                    texFormat = info.Alpha || transparency != null ? TextureFormat.RGBA32 : TextureFormat.RGB24;
                    pixels = loaded;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public struct RenderBuffer
    {
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();

        public static RenderTexture active;

        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing = 1;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderBuffer colorBuffer { get { return default(RenderBuffer); } }
        public RenderBuffer depthBuffer { get { return default(RenderBuffer); } }

        // No graphics device holds the texture: there is nothing to create.
        public bool Create()
        {
            return true;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        // Hands back a released temporary texture of the same description if there is one, as Unity's pool does.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            for (int i = 0; i < temporaryPool.Count; i++)
            {
                RenderTexture pooled = temporaryPool[i];
                // readWrite takes no part in the match, and pooled textures stay until taken
                // again; Unity's pool matches on every argument and destroys textures left unused
                // for a few frames.
                if (pooled != null && pooled.width == width && pooled.height == height && pooled.depth == depthBuffer && pooled.format == format && pooled.antiAliasing == antiAliasing)
                {
                    temporaryPool.RemoveAt(i);
                    return pooled;
                }
            }
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format);
            texture.antiAliasing = antiAliasing;
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !temporaryPool.Contains(temp)) temporaryPool.Add(temp);
        }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        // At Unity's default of 100 pixels a unit.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The texture argument is not kept, while a Unity sprite holds it as its texture.
            Sprite sprite = new Sprite();
            sprite.rect = rect;
            // Unity takes the pivot as a fraction of the rect and keeps it in pixels.
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.pixelsPerUnit = 100f;
            return sprite;
        }
    }
}
