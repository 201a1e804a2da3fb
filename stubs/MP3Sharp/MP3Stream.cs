// Stand-in for MP3Sharp's MP3Stream: a read-only stream of the decoded audio of an MPEG audio (MP3) stream,
// 16-bit little-endian PCM samples, interleaved in the file's own channel count, at the file's own rate.
// The decoding is handed on to NuGet NLayer (MpegFile).
using System;
using System.IO;
using NLayer;

namespace MP3Sharp
{
    public class MP3Stream : Stream
    {
        private readonly Stream sourceStream;
        private readonly MpegFile mpegFile;
        private float[] samples;

        // chunkSize: how many bytes of decoded audio to fetch from the decoder at once.
        public MP3Stream(Stream sourceStream, int chunkSize)
        {
            this.sourceStream = sourceStream;
            mpegFile = new MpegFile(sourceStream);
            samples = new float[Math.Max(1, chunkSize / 2)];
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return mpegFile.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        // Decoded bytes: NLayer counts its position and length in bytes of 32-bit float samples.
        public override long Length
        {
            get { return mpegFile.Length / 2; }
        }

        public override long Position
        {
            get { return mpegFile.Position / 2; }
            set
            {
                long sample = value / 2;
                sample -= sample % mpegFile.Channels; // whole sample frames only
                mpegFile.Position = sample * 4;
                // the decoder lands on the start of a frame: decode on up to the wanted sample
                long behind = sample - mpegFile.Position / 4;
                while (behind > 0)
                {
                    int got = mpegFile.ReadSamples(samples, 0, (int)Math.Min(samples.Length, behind));
                    if (got <= 0)
                    {
                        break;
                    }
                    behind -= got;
                }
            }
        }

        // Fills buffer with up to count bytes of 16-bit samples; 0 at the end of the stream.
        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;
            while (count - bytesRead >= 2)
            {
                int wanted = Math.Min(samples.Length, (count - bytesRead) / 2);
                int got = mpegFile.ReadSamples(samples, 0, wanted);
                if (got <= 0)
                {
                    break;
                }
                for (int i = 0; i < got; i++)
                {
                    float sample = samples[i] * 32768f;
                    short value = (short)(sample >= 32767f ? 32767 : (sample <= -32768f ? -32768 : (int)Math.Round(sample)));
                    buffer[offset + bytesRead] = (byte)value;
                    buffer[offset + bytesRead + 1] = (byte)(value >> 8);
                    bytesRead += 2;
                }
            }
            return bytesRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long target = offset;
            if (origin == SeekOrigin.Current)
            {
                target += Position;
            }
            else if (origin == SeekOrigin.End)
            {
                target += Length;
            }
            Position = target;
            return Position;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("MP3Stream is read-only");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("MP3Stream is read-only");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mpegFile.Dispose();
                sourceStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
