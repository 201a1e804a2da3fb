// Part of the stand-in for the Unity engine (see README.md): particle systems are plain. They simulate and draw no particles; the modules hold their values and the play state follows Play/Stop.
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

        public MainModule main { get { return new MainModule(mainData); } }
        public EmissionModule emission { get { return new EmissionModule(emissionData); } }

        // Systems loop, as Unity's default does: one that plays keeps playing until stopped.
        public bool isPlaying { get { return playing; } }

        private void Awake()
        {
            // Always plays on awake, as Unity does with playOnAwake set; here it cannot be turned
            // off.
            Play(false);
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
                system.playing = true;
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

        /// <summary>
        /// stopBehavior is ignored: with no particles, IsAlive turns false at once, where Unity's
        /// StopEmitting keeps it true until the particles left have died.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.playing = false;
            }
        }

        public bool IsAlive()
        {
            foreach (ParticleSystem system in Systems(true))
            {
                if (system.playing) return true;
            }
            return false;
        }
    }
}
