// Part of the stand-in for the Unity engine: AudioClip, sample data kept in memory (or pulled from the
// PCM callbacks of a streamed clip when read); nothing is played to a device.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        private float[] m_Data;
        private int m_Samples;
        private int m_Channels;
        private int m_Frequency;
        private bool m_Stream;
        private PCMReaderCallback m_Reader;
        private PCMSetPositionCallback m_SetPosition;

        private AudioClip()
        {
        }

        // length in seconds
        public float length
        {
            get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; }
        }

        // length in sample frames (one frame holds a sample of every channel)
        public int samples
        {
            get { return m_Samples; }
        }

        public int frequency
        {
            get { return m_Frequency; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        // a clip that is not streamed is filled from the reader at once; a streamed one asks the reader when read
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
            {
                Debug.LogError("AudioClip.Create: lengthSamples, channels and frequency must be greater than zero.");
                return null;
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.m_Stream = stream && pcmreadercallback != null;
            clip.m_Reader = pcmreadercallback;
            clip.m_SetPosition = pcmsetpositioncallback;
            clip.m_Data = new float[clip.m_Stream ? 0 : lengthSamples * channels];
            if (!clip.m_Stream && pcmreadercallback != null)
            {
                if (pcmsetpositioncallback != null)
                {
                    pcmsetpositioncallback(0);
                }
                pcmreadercallback(clip.m_Data);
            }
            return clip;
        }

        // writes samples from offsetSamples on, wrapping at the end as Unity does
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Stream)
            {
                Debug.LogError("AudioClip.SetData failed: " + (m_Stream ? "the clip is streamed." : "no data."));
                return false;
            }
            int total = m_Data.Length;
            int start = (offsetSamples * m_Channels) % total;
            for (int i = 0; i < data.Length; i++)
            {
                m_Data[(start + i) % total] = data[i];
            }
            return true;
        }

        // reads samples from offsetSamples on, wrapping at the end; a streamed clip is read through its callbacks
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null)
            {
                return false;
            }
            if (m_Stream)
            {
                Array.Clear(data, 0, data.Length);
                if (m_SetPosition != null)
                {
                    m_SetPosition(offsetSamples);
                }
                m_Reader(data);
                return true;
            }
            int total = m_Data.Length;
            int start = (offsetSamples * m_Channels) % total;
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = m_Data[(start + i) % total];
            }
            return true;
        }
    }
}
