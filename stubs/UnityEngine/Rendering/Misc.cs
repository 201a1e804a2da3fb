// Part of the stand-in for the Unity engine (see README.md): profiler, analytics, asset bundles, the network (offline), video and timeline players are plain; players keep their time in game time and show nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Nothing is ever bundled: no bundle loads.
    public sealed class AssetBundle : Object
    {
    }

    // The stand-in player has no network: every request ends at once as an offline one does in Unity.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
        }

        public string error { get { return "Cannot resolve destination host"; } }
        public string text { get { return string.Empty; } }
        public byte[] bytes { get { return new byte[0]; } }

        // As in Unity, a failed download gives the small 8x8 placeholder image.
        public Texture2D texture { get { return new Texture2D(8, 8); } }

        public override bool keepWaiting { get { return false; } }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            texture.LoadImage(bytes);
        }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine.Profiling
{
    // Records nothing: there is no profiler to collect samples.
    public static class Profiler
    {
        public static bool enabled;
        public static bool enableBinaryLog;
        public static string logFile;
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        AnalyticsDisabled = 2
    }

    // Sends nothing: analytics are disabled in the stand-in player.
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.AnalyticsDisabled;
        }
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public uint width;
        public uint height;
    }

    // Decodes nothing: a prepared clip shows a blank texture of the clip's size.
    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip;

        [field: NonSerialized] public bool isPrepared { get; private set; }
        [field: NonSerialized] public Texture texture { get; private set; }

        /// <summary>
        /// Prepared at once, so isPrepared is true as soon as this returns; Unity prepares
        /// asynchronously and sets isPrepared later.
        /// </summary>
        public void Prepare()
        {
            if (clip == null) return;
            texture = new RenderTexture((int)clip.width, (int)clip.height, 0);
            isPrepared = true;
        }

        public void Play()
        {
            if (clip == null) return;
            if (!isPrepared) Prepare();
        }
    }
}

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
    }

    // Plays nothing; the director's time runs in game time from the moment it starts playing.
    public class PlayableDirector : Behaviour
    {
        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private float startTime;

        public PlayableAsset playableAsset;
        public bool playOnAwake = true;

        public double time
        {
            get { return playing ? Time.time - startTime : 0; }
        }

        private void Awake()
        {
            if (playOnAwake) Play();
        }

        public void Play()
        {
            if (playing) return;
            playing = true;
            startTime = Time.time;
        }

        public void RebuildGraph()
        {
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    public abstract class TrackAsset : PlayableAsset
    {
        public bool muted;
    }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public TrackAsset GetOutputTrack(int index)
        {
            return index >= 0 && index < tracks.Count ? tracks[index] : null;
        }
    }
}

namespace UnityEngine.Recorder
{
    // Unity Recorder's description of a kind of recorder input, as the game's InputGroupFilter lists them.
    public class InputFilter
    {
    }
}
