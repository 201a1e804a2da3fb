// Part of the stand-in for the Unity engine (UnityEngine.Gradient, GradientColorKey, GradientAlphaKey).
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Gradient keeps its colour keys and alpha keys sorted by time and evaluates each list on its
    /// own, holding the end key's value outside the keys and blending linearly between the two keys
    /// around the time, then puts the blended alpha on the blended colour.
    /// </summary>
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // colour and alpha keys are blended separately; a new gradient is opaque white
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (colorKeys ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray();
            m_AlphaKeys = (alphaKeys ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray();
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time);
                if (i <= 0 || i >= n) c = m_ColorKeys[i <= 0 ? 0 : n - 1].color;
                else c = Color.LerpUnclamped(m_ColorKeys[i - 1].color, m_ColorKeys[i].color, Fraction(m_ColorKeys[i - 1].time, m_ColorKeys[i].time, time));
            }
            float alpha = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_AlphaKeys[k].time, time);
                if (i <= 0 || i >= n) alpha = m_AlphaKeys[i <= 0 ? 0 : n - 1].alpha;
                else alpha = Mathf.LerpUnclamped(m_AlphaKeys[i - 1].alpha, m_AlphaKeys[i].alpha, Fraction(m_AlphaKeys[i - 1].time, m_AlphaKeys[i].time, time));
            }
            c.a = alpha;
            return c;
        }

        // the first key at or after time (0: before all keys, count: after all keys)
        static int Segment(int count, Func<int, float> keyTime, float time)
        {
            int i = 0;
            while (i < count && keyTime(i) < time) i++;
            return i;
        }

        static float Fraction(float from, float to, float time) { return to > from ? (time - from) / (to - from) : 1f; }
    }
}
