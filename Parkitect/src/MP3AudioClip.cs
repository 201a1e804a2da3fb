/*
 * Plays an MP3 file as a streamed Unity AudioClip. load scans the file on a worker task, counting
 * samples and recording channel count and frequency from the decoded frame headers, then rewinds
 * to look for an ID3 title, which replaces the default name taken from the file name. createClip
 * then decodes the file on demand, turning 16-bit PCM into floats as Unity requests samples.
 * Passing existing MP3AudioClipData to the constructor skips the scan, so the name then stays the
 * file name.
 */
using System;
using System.IO;

using UnityEngine;
using MP3Sharp;
using MP3Sharp.Decoding;

using System.Threading.Tasks;
using System.Linq;

public class MP3AudioClip {
    public MP3AudioClip(string path, MP3AudioClipData data=null) {
        this.path = path;
        this.data = data;
        this.name = System.IO.Path.GetFileNameWithoutExtension(path);
    }

    public string path {
        get;
    }

    public string name {
        get;
        private set;
    }

    public MP3AudioClipData data {
        get;
        private set;
    }

    public AudioClip createClip() {
        // Without a completed scan there is no length or format to give AudioClip.Create, so this
        // logs an error and returns null.
        if(this.data == null || this.data.fileSize == 0L || this.data.lengthSamples == 0) {
            Debug.LogError("Getting clip before calling countSamples!");
            return null;
        }

        Stream stream = File.OpenRead(path);
        MP3Stream mp3Stream = new MP3Stream(stream, 4096);
        
        byte[] buffer = new byte[8192];
        int bufferPosition = 0;
        // A value of -1 means nothing has been read yet, 0 means end of stream, and any other
        // value is the byte count of the last read.
        int bufferLength = -1;

        return AudioClip.Create(name, data.lengthSamples, data.channelCount, data.frequency, true,
            delegate(float[] samples) {
                for(int i=0; i<samples.Length; i++) {
                    // The buffer is refilled when fewer than two bytes remain for a 16-bit sample:
                    // after 8192 bytes are read, position 8190 still yields a sample and position
                    // 8192 triggers a read. At end of stream the loop stops and the rest of
                    // samples is left as it is.
                    if(bufferLength-2 < bufferPosition) {
                        if(bufferLength == 0) break; // EOF
                        bufferLength = mp3Stream.Read(buffer,0,buffer.Length);
                        bufferPosition = 0;
                        if(bufferLength == 0) break; //EOF
                    }

                    // The 16-bit sample is read in the machine's byte order and divided by 32768
                    // to give a float from -1 up to just under 1.
                    samples[i] = BitConverter.ToInt16(buffer,bufferPosition) / 32768.0f;
                    bufferPosition += 2;
                }
            },
            delegate(int position) {
                // Only a seek back to the start is handled, rewinding the decoder and forcing a
                // refill; other positions are ignored.
                if(position == 0) {
                    mp3Stream.Seek(0L, SeekOrigin.Begin);
                    bufferLength = -1;
                }
            }
        );
    }

    public async Task load() {
        if(this.data == null) {
            // The scan runs on the thread pool, and the returned task completes once data has been
            // filled.
            await Task.Run(new Action(countSamples));
        }
    }

    static bool isTagged(byte[] buffer, int offset, string tag) {
        for(int i=0; i<tag.Length; i++) {
            if(buffer[offset+i] != tag[i]) return false;
        }
        return true;
    }
    static string readString(byte[] data, int length) {
        string result;

        // The first byte is the ID3 text-encoding marker and is skipped: 0 is decoded as
        // ISO-8859-1, 1 as little-endian UTF-16, 2 as big-endian UTF-16 and 3 as UTF-8.
        int encoding = data[0];
        switch(encoding) {
            case 0:
                result = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(data, 1, length-1);
                break;
            case 1:
                result = System.Text.Encoding.Unicode.GetString(data, 1, length-1);
                break;
            case 2:
                result = System.Text.Encoding.BigEndianUnicode.GetString(data, 1, length-1);
                break;
            case 3:
                result = System.Text.Encoding.UTF8.GetString(data, 1, length-1);
                break;
            default:
                // I'm going to guess people are using ISO-8859-1 improperly.
                int nullBytes = data.Take(length).TakeWhile(n => n < 32).Count();
                result = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(data, nullBytes, length-nullBytes);
                break;
        }

        return result.TrimEnd('\0');
    }

    void readName(Stream stream) {
        long position = stream.Position;
        
        // A nonzero start position is restored at END; -1 marks a stream that was already at the
        // start and needs no restore.
        if(position != 0) {
            stream.Position = 0;
        }
        else {
            position = -1;
        }

        byte[] header = new byte[256]; // Not long enough for extended headers.
        stream.Read(header,0,10);
        if(!isTagged(header, 0, "ID3")) goto END;
        byte majorVersion = header[3];
        byte flags = header[5];

        switch(majorVersion) {
            case 2: {
                // The tag size is a syncsafe integer with seven bits per byte: bytes 00 00 02 01
                // give 2<<7 | 1 = 257.
                int bytesToRead = header[6]<<21 | header[7]<<14 | header[8]<<7 | header[9];

                // Check for flags, which are currently unsupported.
                bool unsynchronisation = (flags & 0x80) != 0;
                bool extendedHeader = (flags & 0x40) != 0;
                if(unsynchronisation || extendedHeader) goto END;
                
                // Version 2.2 frames have a 6-byte header made of a 3-byte id and a 3-byte
                // big-endian size.
                while(bytesToRead > 6) {
                    stream.Read(header,0,6);
                    if(header[0] == 0) break; // Padding
                    int frameSize = header[3]<<16 | header[4]<<8 | header[5];

                    if(isTagged(header,0,"TT2")) { // Title tag
                        // Increase the size of the buffer if it's not big enough.
                        if(header.Length < frameSize) {
                            header = new byte[frameSize];
                        }
                        stream.Read(header,0,frameSize);
                        string result = readString(header, frameSize);
                        if(!string.IsNullOrWhiteSpace(result)) {
                            name = result;
                        }
                        // Scanning stops at the first title frame even when its text is blank.
                        break;
                    }
                    else {
                        stream.Seek(frameSize,SeekOrigin.Current);
                        bytesToRead -= (frameSize + 6);
                    }
                };

                break;
            }
            case 3:
            case 4: {
                int bytesToRead = header[6]<<21 | header[7]<<14 | header[8]<<7 | header[9];

                // Check for flags, which are currently mostly unsupported.
                bool unsynchronisation = (flags & 0x80) != 0;
                bool extendedHeader = (flags & 0x40) != 0;
                if(unsynchronisation) goto END;
                // The extended header's size comes from its first four bytes; that many bytes are
                // then skipped and taken off the remaining tag size.
                if(extendedHeader) { // Skip the extended header.
                    stream.Read(header, 0, 4);
                    int extendedHeaderSize = header[0]<<21 | header[1]<<14 | header[2]<<7 | header[3];
                    bytesToRead -= extendedHeaderSize;
                    stream.Seek(extendedHeaderSize,SeekOrigin.Current);
                }

                while(bytesToRead > 10) {
                    stream.Read(header,0,10);
                    if(header[0] == 0) break; // Padding
                    // Versions 3 and 4 use 10-byte frame headers, and the size here is built from
                    // seven bits of each of bytes 4 to 7.
                    int frameSize = header[4]<<21 | header[5]<<14 | header[6]<<7 | header[7];

                    if(isTagged(header,0,"TIT2")) { // Title tag
                        // Increase the size of the buffer if it's not big enough.
                        if(header.Length < frameSize) {
                            header = new byte[frameSize];
                        }
                        stream.Read(header,0,frameSize);
                        string result = readString(header,frameSize);
                        if(!string.IsNullOrWhiteSpace(result)) {
                            name = result;
                        }
                        break;
                    }
                    else {
                        stream.Seek(frameSize,SeekOrigin.Current);
                        bytesToRead -= (frameSize+10);
                    }
                }

                break;
            }
        }

        END:
        if(position != -1) {
            stream.Position = position;
        }
    }

    bool readFrame(Bitstream bitStream, ref int length) {
        global::MP3Sharp.Decoding.Header header = bitStream.readFrame();
        if(header == null) return false;

        // Each decoded frame adds header.frame_count() to the running length; channel count and
        // frequency are overwritten for every frame, so the last frame's values remain.
        length += header.frame_count();
        this.data.channelCount = header.mode()==global::MP3Sharp.Decoding.Header.SINGLE_CHANNEL ? 1 : 2;
        this.data.frequency = header.frequency();

        bitStream.CloseFrame();

        return true;
    }

    void countSamples() {
        using(Stream stream = File.OpenRead(path)) {
            this.data = new MP3AudioClipData{fileSize=stream.Length};

            Bitstream bitStream = new Bitstream(new PushbackStream(stream, 4096));
            int length = 0;
            while(readFrame(bitStream, ref length)) {
                // Do nothing.
            }
            this.data.lengthSamples = length;

            // The frame scan has advanced the stream, so it is rewound before the tag is read from
            // the start.
            stream.Position = 0L;
            this.readName(stream);
        }
    }
}
