// Part of the stand-in for the Unity engine (see PLAN.md): particle systems are plain. They simulate and draw no particles; the modules hold their values and the play state follows Play/Stop and the system's duration in game time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public sealed class ParticleSystem : Component
    {
        // Curves are set up in the editor; the stand-in's curves are constants, one or a range between two.
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMin = constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        // The values behind the module structs: a module is a view onto its particle system, as in Unity.
        private sealed class MainData
        {
            public float duration = 5f;
            public bool loop = true;
            public bool playOnAwake = true;
            public MinMaxCurve startDelay = new MinMaxCurve(0f);
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        }

        private sealed class EmissionData
        {
            public bool enabled = true;
        }

        public struct MainModule
        {
            private readonly MainData d;

            internal MainModule(object data)
            {
                d = (MainData)data;
            }

            public MinMaxCurve startSpeed { get { return d.startSpeed; } set { d.startSpeed = value; } }
            public MinMaxGradient startColor { get { return d.startColor; } set { d.startColor = value; } }

            public float startLifetimeMultiplier { get { return d.startLifetime.constantMax; } set { d.startLifetime = Scaled(d.startLifetime, value); } }
            public float startSpeedMultiplier { get { return d.startSpeed.constantMax; } set { d.startSpeed = Scaled(d.startSpeed, value); } }

            // Unity's multiplier on a constant curve: the constant itself; on a range: the upper end, the range scaled with it.
            private static MinMaxCurve Scaled(MinMaxCurve curve, float multiplier)
            {
                if (curve.constantMin == curve.constantMax) return new MinMaxCurve(multiplier);
                float ratio = curve.constantMax != 0f ? multiplier / curve.constantMax : 0f;
                return new MinMaxCurve(curve.constantMin * ratio, multiplier);
            }
        }

        public struct EmissionModule
        {
            private readonly EmissionData d;

            internal EmissionModule(object data)
            {
                d = (EmissionData)data;
            }

            public bool enabled { get { return d.enabled; } set { d.enabled = value; } }
        }

        private MainData mainData = new MainData();
        private EmissionData emissionData = new EmissionData();

        // The play state is runtime state: a clone starts stopped and plays on awake, as in Unity.
        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private bool paused;
        [System.NonSerialized] private float playStartTime;

        public MainModule main { get { return new MainModule(mainData); } }
        public EmissionModule emission { get { return new EmissionModule(emissionData); } }

        // A system that does not loop ends after its duration plus the lifetime of its last particles.
        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                if (mainData.loop) return true;
                float end = mainData.startDelay.constantMax + mainData.duration + mainData.startLifetime.constantMax;
                if (Time.time - playStartTime < end) return true;
                playing = false;
                return false;
            }
        }

        private void Awake()
        {
            if (mainData.playOnAwake) Play(false);
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (withChildren) return GetComponentsInChildren<ParticleSystem>();
            return new ParticleSystem[] { this };
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.paused)
                {
                    system.paused = false;
                    continue;
                }
                if (system.isPlaying) continue;
                system.playing = true;
                system.playStartTime = Time.time;
            }
        }

        public void Stop()
        {
            Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.playing = false;
                system.paused = false;
            }
        }

        public bool IsAlive()
        {
            return IsAlive(true);
        }

        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.isPlaying || system.paused) return true;
            }
            return false;
        }
    }
}
