// Stand-in for UTJ FrameCapturer's fcAPI (namespace UTJ.FrameCapturer): the managed face of its native MP4
// encoder. The native encoder is absent here: MP4 is reported unsupported, contexts are empty and frames and
// audio samples handed to them are not encoded. The settings, the pixel-format and channel queries and the
// full-screen quad are real.
using UnityEngine;

namespace UTJ.FrameCapturer
{
    public static class fcAPI
    {
        public enum fcPixelFormat
        {
            Unknown,
            RGBu8,
            RGBAu8,
            RGBAf16,
            RGBAf32,
        }

        public struct fcMP4Config
        {
            public bool video;
            public bool audio;
            public int videoWidth;
            public int videoHeight;
            public int videoTargetFramerate;
            public int videoTargetBitrate;
            public int audioSampleRate;
            public int audioNumChannels;

            public static fcMP4Config default_value
            {
                get
                {
                    fcMP4Config config = new fcMP4Config();
                    config.video = true;
                    config.audio = true;
                    config.videoTargetFramerate = 30;
                    config.videoTargetBitrate = 1024 * 1000;
                    config.audioSampleRate = 48000;
                    config.audioNumChannels = 2;
                    return config;
                }
            }
        }

        // A recording session of the native encoder; without the encoder it is always empty.
        public struct fcMP4Context
        {
            public void Release()
            {
            }
        }

        // The pixel format of the encoder matching a texture format.
        public static fcPixelFormat fcGetPixelFormat(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.RGB24:
                    return fcPixelFormat.RGBu8;
                case TextureFormat.RGBA32:
                    return fcPixelFormat.RGBAu8;
                case TextureFormat.RGBAHalf:
                    return fcPixelFormat.RGBAf16;
                case TextureFormat.RGBAFloat:
                    return fcPixelFormat.RGBAf32;
                default:
                    return fcPixelFormat.Unknown;
            }
        }

        // Channels of the engine's audio output.
        public static int fcGetNumAudioChannels()
        {
            // Every speaker mode but mono counts as two channels here, unlike FrameCapturer, which
            // answers the mode's own count, such as 6 for 5.1.
            switch (AudioSettings.GetConfiguration().speakerMode)
            {
                case AudioSpeakerMode.Mono:
                    return 1;
                default:
                    return 2;
            }
        }

        // No native MP4 encoder here.
        public static bool fcMP4OSIsSupported()
        {
            return false;
        }

        public static fcMP4Context fcMP4OSCreateContext(ref fcMP4Config conf, string outPath)
        {
            return new fcMP4Context();
        }

        public static bool fcMP4AddVideoFramePixels(fcMP4Context ctx, byte[] pixels, fcPixelFormat format, double timestamp)
        {
            return false;
        }

        public static bool fcMP4AddAudioSamples(fcMP4Context ctx, float[] samples, int numSamples)
        {
            return false;
        }

        // A quad covering the screen in clip space (x and y from -1 to 1), with UVs from 0 to 1.
        public static Mesh CreateFullscreenQuad()
        {
            Mesh quad = new Mesh();
            quad.name = "Fullscreen Quad";
            quad.vertices = new Vector3[]
            {
                new Vector3(-1f, 1f, 0f),
                new Vector3(1f, 1f, 0f),
                new Vector3(-1f, -1f, 0f),
                new Vector3(1f, -1f, 0f),
            };
            quad.uv = new Vector2[]
            {
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                new Vector2(0f, 0f),
                new Vector2(1f, 0f),
            };
            quad.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
            return quad;
        }
    }
}
