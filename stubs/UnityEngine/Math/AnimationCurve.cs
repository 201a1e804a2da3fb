// Part of the stand-in for the Unity engine (UnityEngine.AnimationCurve, Keyframe): Hermite curves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keyframes hold a time, a value and two tangents; AnimationCurve keeps them sorted by time,
    /// AddKey inserts one with both tangents set from its neighbours' slopes, and Evaluate finds
    /// the two keys around a time and blends them with a cubic Hermite spline whose tangents are
    /// scaled by the time between those keys.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        float m_Time;
        float m_Value;
        float m_InTangent;
        float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        /// <summary>
        /// time and value can only be read here, whereas Unity's Keyframe lets both be set.
        /// </summary>
        public float time { get { return m_Time; } }
        public float value { get { return m_Value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        // kept sorted by time
        List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_Curve.ToArray(); }
            // OrderBy is a stable sort
            set { m_Curve = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); }
        }

        public int length { get { return m_Curve.Count; } }

        // a key with smooth tangents worked out from its neighbours: the index of the new key, or -1 if a key already stands at that time
        public int AddKey(float time, float value)
        {
            int index = 0;
            while (index < m_Curve.Count && m_Curve[index].time < time) index++;
            if (index < m_Curve.Count && m_Curve[index].time == time) return -1;
            m_Curve.Insert(index, new Keyframe(time, value));
            SmoothTangents(index);
            return index;
        }

        // both tangents of the key set to the mean of the slopes towards its neighbours
        void SmoothTangents(int index)
        {
            int count = m_Curve.Count;
            if (count < 2) return;
            Keyframe key = m_Curve[index];
            float slope;
            if (index == 0) slope = Slope(key, m_Curve[1]);
            else if (index == count - 1) slope = Slope(m_Curve[index - 1], key);
            else slope = 0.5f * (Slope(m_Curve[index - 1], key) + Slope(key, m_Curve[index + 1]));
            key.inTangent = slope;
            key.outTangent = slope;
            m_Curve[index] = key;
        }

        static float Slope(Keyframe a, Keyframe b)
        {
            float dx = b.time - a.time;
            return Math.Abs(dx) > 1E-09f ? (b.value - a.value) / dx : 0f;
        }

        public float Evaluate(float time)
        {
            int count = m_Curve.Count;
            if (count == 0) return 0f;
            if (count == 1) return m_Curve[0].value;
            // outside the keys the end key's value holds
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            if (time >= m_Curve[count - 1].time) return m_Curve[count - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            return Hermite(m_Curve[i - 1], m_Curve[i], time);
        }

        static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            // an infinite tangent makes a step
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (t3 - t2) * m1 + (-2f * t3 + 3f * t2) * k1.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }
}
