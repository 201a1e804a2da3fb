// Stand-in for the community script Mathfx (global class): interpolations from start to end by a
// value in [0, 1], each with its own easing curve, plus Robert Penner's back-ease-out in
// (time, begin, change, duration) form. Written from the game's calls.
using UnityEngine;

public static class Mathfx
{
    // Plain linear interpolation; value is not clamped.
    public static float Lerp(float start, float end, float value)
    {
        return (1f - value) * start + value * end;
    }

    // Smoothstep: eases in and out (3v^2 - 2v^3).
    public static float Hermite(float start, float end, float value)
    {
        value = Mathf.Clamp01(value);
        return Lerp(start, end, value * value * (3f - 2f * value));
    }

    // Eases out: a quarter sine wave.
    public static float Sinerp(float start, float end, float value)
    {
        return Lerp(start, end, sinerp(value));
    }

    public static Vector2 Sinerp(Vector2 start, Vector2 end, float value)
    {
        return Vector2.LerpUnclamped(start, end, sinerp(value));
    }

    public static Vector3 Sinerp(Vector3 start, Vector3 end, float value)
    {
        return Vector3.LerpUnclamped(start, end, sinerp(value));
    }

    // Eases in: a quarter cosine wave.
    public static float Coserp(float start, float end, float value)
    {
        value = Mathf.Clamp01(value);
        return Lerp(start, end, 1f - Mathf.Cos(value * Mathf.PI * 0.5f));
    }

    // Boing: shoots past the end and swings back and forth around it, settling at the end.
    public static float Berp(float start, float end, float value)
    {
        return start + (end - start) * berp(value);
    }

    public static Vector3 Berp(Vector3 start, Vector3 end, float value)
    {
        return start + (end - start) * berp(value);
    }

    // Quintic ease in: v^5.
    public static float QuinticIn(float start, float end, float value)
    {
        value = Mathf.Clamp01(value);
        return Lerp(start, end, value * value * value * value * value);
    }

    // Quintic ease out: 1 - (1 - v)^5.
    public static float QuinticOut(float start, float end, float value)
    {
        float rest = 1f - Mathf.Clamp01(value);
        return Lerp(start, end, 1f - rest * rest * rest * rest * rest);
    }

    // Back ease in and out: pulls back a little before start, shoots a little past end.
    public static float InOutBack(float start, float end, float value)
    {
        const float s = 1.70158f * 1.525f;
        float t = Mathf.Clamp01(value) * 2f;
        float eased;
        if (t < 1f)
        {
            eased = 0.5f * (t * t * ((s + 1f) * t - s));
        }
        else
        {
            t -= 2f;
            eased = 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
        }
        return Lerp(start, end, eased);
    }

    // Back ease out whose overshoot is given: shoots past end (further with a larger overshoot) and comes back.
    public static float Overshoot(float start, float end, float value, float overshoot)
    {
        float t = Mathf.Clamp01(value) - 1f;
        return Lerp(start, end, t * t * ((overshoot + 1f) * t + overshoot) + 1f);
    }

    // Back ease out, Penner form: t time so far, b begin value, c change, d duration.
    public static double BackEaseOut(double t, double b, double c, double d)
    {
        const double s = 1.70158;
        t = t / d - 1.0;
        return c * (t * t * ((s + 1.0) * t + s) + 1.0) + b;
    }

    private static float sinerp(float value)
    {
        return Mathf.Sin(Mathf.Clamp01(value) * Mathf.PI * 0.5f);
    }

    private static float berp(float value)
    {
        value = Mathf.Clamp01(value);
        return (Mathf.Sin(value * Mathf.PI * (0.2f + 2.5f * value * value * value)) * Mathf.Pow(1f - value, 2.2f) + value) * (1f + 1.2f * (1f - value));
    }
}
