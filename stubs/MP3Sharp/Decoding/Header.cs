// Stand-in for MP3Sharp's Header: the four-byte header of one MPEG audio frame (layers I-III, MPEG 1, 2 and 2.5),
// read from its bits as the MPEG audio standard lays them out.
namespace MP3Sharp.Decoding
{
    public class Header
    {
        public const int SINGLE_CHANNEL = 3;

        private static readonly int[,,] bitrates =
        {
            { // MPEG 1: layers I, II, III, kbit/s by bitrate index
                { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
                { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
                { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            },
            { // MPEG 2 and 2.5
                { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
                { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
                { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
            },
        };

        private static readonly int[] sampleRatesMpeg1 = { 44100, 48000, 32000 };

        private readonly int versionBits; // 3 = MPEG 1, 2 = MPEG 2, 0 = MPEG 2.5
        private readonly int layer;       // 1, 2 or 3
        private readonly int bitrateIndex;
        private readonly int sampleRateIndex;
        private readonly int padding;
        private readonly int modeBits;

        private Header(int versionBits, int layer, int bitrateIndex, int sampleRateIndex, int padding, int modeBits)
        {
            this.versionBits = versionBits;
            this.layer = layer;
            this.bitrateIndex = bitrateIndex;
            this.sampleRateIndex = sampleRateIndex;
            this.padding = padding;
            this.modeBits = modeBits;
        }

        // The header in these four bytes, or null when they are no valid frame header
        // (free-format bitrate is not read).
        internal static Header parse(byte[] b)
        {
            if (b[0] != 0xFF || (b[1] & 0xE0) != 0xE0)
            {
                return null;
            }
            int versionBits = (b[1] >> 3) & 3;
            int layerBits = (b[1] >> 1) & 3;
            int bitrateIndex = (b[2] >> 4) & 15;
            int sampleRateIndex = (b[2] >> 2) & 3;
            if (versionBits == 1 || layerBits == 0 || bitrateIndex == 0 || bitrateIndex == 15 || sampleRateIndex == 3)
            {
                return null;
            }
            return new Header(versionBits, 4 - layerBits, bitrateIndex, sampleRateIndex, (b[2] >> 1) & 1, (b[3] >> 6) & 3);
        }

        // Channel mode: 0 stereo, 1 joint stereo, 2 dual channel, SINGLE_CHANNEL (3) mono.
        public int mode()
        {
            return modeBits;
        }

        // Sampling frequency in Hz.
        public int frequency()
        {
            int rate = sampleRatesMpeg1[sampleRateIndex];
            if (versionBits == 2)
            {
                return rate / 2;
            }
            if (versionBits == 0)
            {
                return rate / 4;
            }
            return rate;
        }

        // Samples per channel that this frame decodes to.
        public int frame_count()
        {
            if (layer == 1)
            {
                return 384;
            }
            if (layer == 3 && versionBits != 3)
            {
                return 576;
            }
            return 1152;
        }

        // Bytes of layer III side information after the header, where an encoder's Xing or Info tag stands; 0 for
        // the other layers.
        internal int sideInfoLength()
        {
            if (layer != 3)
            {
                return 0;
            }
            if (versionBits == 3)
            {
                return modeBits == SINGLE_CHANNEL ? 17 : 32;
            }
            return modeBits == SINGLE_CHANNEL ? 9 : 17;
        }

        // Length of the whole frame in bytes, header included.
        internal int frameLength()
        {
            int bitrate = bitrates[versionBits == 3 ? 0 : 1, layer - 1, bitrateIndex] * 1000;
            if (layer == 1)
            {
                return (12 * bitrate / frequency() + padding) * 4;
            }
            return frame_count() / 8 * bitrate / frequency() + padding;
        }
    }
}
