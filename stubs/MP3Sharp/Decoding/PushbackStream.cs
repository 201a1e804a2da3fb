// Stand-in for MP3Sharp's PushbackStream: reads a stream and can hand back (unread) up to its size in bytes,
// so that Bitstream can look ahead while searching for frame headers.
using System;
using System.IO;

namespace MP3Sharp.Decoding
{
    public class PushbackStream
    {
        private readonly Stream stream;
        private readonly byte[] pushback;
        private int pushbackCount;

        public PushbackStream(Stream stream, int size)
        {
            this.stream = stream;
            pushback = new byte[size];
        }

        // Reads up to count bytes, the unread ones first; answers how many were read (0 at the end).
        public int Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count && pushbackCount > 0)
            {
                buffer[offset + read++] = pushback[--pushbackCount];
            }
            while (read < count)
            {
                int got = stream.Read(buffer, offset + read, count - read);
                if (got <= 0)
                {
                    break;
                }
                read += got;
            }
            return read;
        }

        // Hands the given bytes back, so that the next Read answers them again in the same order.
        public void Unread(byte[] buffer, int offset, int count)
        {
            if (pushbackCount + count > pushback.Length)
            {
                throw new InvalidOperationException("PushbackStream: more bytes unread than its size");
            }
            for (int i = offset + count - 1; i >= offset; i--)
            {
                pushback[pushbackCount++] = buffer[i];
            }
        }

        // Skips count bytes; answers how many were skipped.
        public long Skip(long count)
        {
            long skipped = 0;
            byte[] scratch = new byte[4096];
            while (skipped < count)
            {
                int got = Read(scratch, 0, (int)Math.Min(scratch.Length, count - skipped));
                if (got <= 0)
                {
                    break;
                }
                skipped += got;
            }
            return skipped;
        }
    }
}
