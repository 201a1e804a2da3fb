// Part of the stand-in for the Unity engine (see PLAN.md): profiler, analytics, asset bundles, the network (offline), video and timeline players are plain; players keep their time in game time and show nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Nothing is ever bundled: no bundle loads.
    public sealed class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            return null;
        }

        public Object LoadAsset(string name)
        {
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    // The stand-in player has no network: every request ends at once as an offline one does in Unity.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public WWW(string url)
        {
            this.url = url;
        }

        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get { return "Cannot resolve destination host"; } }
        public string text { get { return string.Empty; } }
        public byte[] bytes { get { return new byte[0]; } }
        public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }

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

        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2
    }

    // Sends nothing: analytics are disabled in the stand-in player.
    public static class Analytics
    {
        public static bool enabled { get { return false; } }

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return AnalyticsResult.AnalyticsDisabled;
        }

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
        public double length;
        public double frameRate = 30;
    }

    // Decodes nothing: a prepared clip shows a blank texture of the clip's size; the playing time follows game time.
    public sealed class VideoPlayer : Behaviour
    {
        [NonSerialized] private bool playing;
        [NonSerialized] private float startTime;
        [NonSerialized] private double pausedTime;

        public VideoClip clip;
        public bool playOnAwake = true;
        public bool isLooping;
        public float playbackSpeed = 1f;
        public RenderTexture targetTexture;

        [field: NonSerialized] public bool isPrepared { get; private set; }
        [field: NonSerialized] public Texture texture { get; private set; }

        public bool isPlaying
        {
            get { return playing && (isLooping || clip == null || time < clip.length); }
        }

        public double time
        {
            get
            {
                double t = playing ? pausedTime + (Time.time - startTime) * playbackSpeed : pausedTime;
                if (clip != null && clip.length > 0) t = isLooping ? t % clip.length : Math.Min(t, clip.length);
                return t;
            }
        }

        public void Prepare()
        {
            if (clip == null) return;
            texture = targetTexture != null ? (Texture)targetTexture : new RenderTexture((int)clip.width, (int)clip.height, 0);
            isPrepared = true;
        }

        public void Play()
        {
            if (clip == null) return;
            if (!isPrepared) Prepare();
            if (playing) return;
            playing = true;
            startTime = Time.time;
        }

        public void Pause()
        {
            if (!playing) return;
            pausedTime = time;
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            pausedTime = 0;
            isPrepared = false;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public virtual double duration { get { return 0; } }
    }

    // Plays nothing; the director's time runs in game time while it plays, held at the asset's end if it has a length.
    public class PlayableDirector : Behaviour
    {
        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private float startTime;
        [System.NonSerialized] private double pausedTime;

        public PlayableAsset playableAsset;
        public bool playOnAwake = true;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.Hold;

        public PlayState state { get { return playing ? PlayState.Playing : PlayState.Paused; } }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0; } }

        public double time
        {
            get
            {
                double t = playing ? pausedTime + (Time.time - startTime) : pausedTime;
                double d = duration;
                if (d > 0)
                {
                    if (extrapolationMode == DirectorWrapMode.Loop) t %= d;
                    else if (t > d) t = extrapolationMode == DirectorWrapMode.Hold ? d : 0;
                }
                return t;
            }
            set
            {
                pausedTime = value;
                startTime = Time.time;
            }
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

        public void Pause()
        {
            pausedTime = time;
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            pausedTime = 0;
        }

        public void RebuildGraph()
        {
        }

        public void Evaluate()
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
        public bool locked;
    }

    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public double fixedDuration;

        public override double duration { get { return fixedDuration; } }
        public int outputTrackCount { get { return tracks.Count; } }

        public TrackAsset GetOutputTrack(int index)
        {
            return index >= 0 && index < tracks.Count ? tracks[index] : null;
        }

        public IEnumerable<TrackAsset> GetOutputTracks()
        {
            return tracks.ToArray();
        }

        public T CreateTrack<T>(TrackAsset parent, string name) where T : TrackAsset
        {
            T track = CreateInstance<T>();
            track.name = name;
            tracks.Add(track);
            return track;
        }
    }
}

namespace UnityEngine.Recorder
{
    // Unity Recorder's description of a kind of recorder input, as the game's InputGroupFilter lists them.
    public class InputFilter
    {
        public string title;
        public Type type;

        public InputFilter(string title, Type type)
        {
            this.title = title;
            this.type = type;
        }
    }
}
