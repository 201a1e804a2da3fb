// Stand-in for MP3Sharp's Bitstream: walks an MPEG audio stream frame by frame. readFrame finds and reads the
// next frame header (skipping an ID3v2 tag, an encoder's Xing or Info frame and anything that is no frame), CloseFrame
// skips that frame's data.
namespace MP3Sharp.Decoding
{
    public class Bitstream
    {
        private readonly PushbackStream source;
        private readonly byte[] headerBytes = new byte[4];
        private int bytesLeftInFrame;
        private bool started;

        public Bitstream(PushbackStream source)
        {
            this.source = source;
        }

        // The next frame's header, or null at the end of the stream.
        public Header readFrame()
        {
            CloseFrame();
            if (!started)
            {
                started = true;
                skipID3v2Tag();
            }
            if (source.Read(headerBytes, 0, 4) < 4)
            {
                return null;
            }
            while (true)
            {
                Header header = Header.parse(headerBytes);
                if (header != null)
                {
                    bytesLeftInFrame = header.frameLength() - 4;
                    return isInfoFrame(header) ? readFrame() : header;
                }
                // Not a header here: move on by one byte.
                headerBytes[0] = headerBytes[1];
                headerBytes[1] = headerBytes[2];
                headerBytes[2] = headerBytes[3];
                if (source.Read(headerBytes, 3, 1) < 1)
                {
                    return null;
                }
            }
        }

        // Skips the rest of the frame whose header readFrame answered last.
        public void CloseFrame()
        {
            if (bytesLeftInFrame > 0)
            {
                source.Skip(bytesLeftInFrame);
                bytesLeftInFrame = 0;
            }
        }

        // The Xing or Info frame that encoders put first holds the file's length, no audio: the decoder (NLayer) skips
        // it, so it counts no samples.
        private bool isInfoFrame(Header header)
        {
            int length = header.sideInfoLength() + 4;
            if (length == 4 || length > bytesLeftInFrame)
            {
                return false;
            }
            byte[] bytes = new byte[length];
            int read = source.Read(bytes, 0, length);
            source.Unread(bytes, 0, read);
            string tag = System.Text.Encoding.ASCII.GetString(bytes, 0, read);
            return tag.EndsWith("Xing") || tag.EndsWith("Info");
        }

        private void skipID3v2Tag()
        {
            byte[] tag = new byte[10];
            int read = source.Read(tag, 0, 10);
            if (read == 10 && tag[0] == 'I' && tag[1] == 'D' && tag[2] == '3')
            {
                int size = tag[6] << 21 | tag[7] << 14 | tag[8] << 7 | tag[9];
                if ((tag[5] & 0x10) != 0)
                {
                    size += 10; // footer
                }
                source.Skip(size);
            }
            else
            {
                source.Unread(tag, 0, read);
            }
        }
    }
}
