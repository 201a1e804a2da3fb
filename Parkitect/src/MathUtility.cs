using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rounding and comparison helpers for the half-unit height grid, angles and random values.
/// </summary>
public static class MathUtility
{
    /// <summary>
    /// Height of one step of the tile grid: tiles and terrain lie at full or half unit heights.
    /// </summary>
    public const float TILE_HEIGHT_STEP = 0.5f;

    /// <summary>
    /// Equality of Vector3 by exact components, without boxing, for hash sets and dictionaries of positions.
    /// </summary>
    public class Vector3Comparer : IEqualityComparer<Vector3>
    {
        public static readonly Vector3Comparer Default = new Vector3Comparer();

        public bool Equals(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public int GetHashCode(Vector3 v)
        {
            // Multiply-then-xor with the odd prime 397 mixes the three components, so positions
            // that differ in only one axis still get different hashes.
            int hash = v.x.GetHashCode();
            hash = hash * 397 ^ v.y.GetHashCode();
            hash = hash * 397 ^ v.z.GetHashCode();
            return hash;
        }
    }

    public static float floorToNearest(float value, float step)
    {
        // The step must not be zero. Example: floorToNearest(1.3, 0.5) = Floor(2.6) * 0.5 = 1.0,
        // and floorToNearest(-0.2, 0.5) = -0.5.
        return Mathf.Floor(value / step) * step;
    }

    public static float ceilToNearest(float value, float step)
    {
        return Mathf.Ceil(value / step) * step;
    }

    public static float roundToNearest(float value, float step)
    {
        // Mathf.Round sends halves to the even integer: roundToNearest(0.25, 0.5) gives 0, but
        // roundToNearest(0.75, 0.5) gives 1.0.
        return Mathf.Round(value / step) * step;
    }

    public static float floorToTileY(float y)
    {
        return floorToNearest(y, TILE_HEIGHT_STEP);
    }

    public static float ceilToTileY(float y)
    {
        return ceilToNearest(y, TILE_HEIGHT_STEP);
    }

    public static float roundToTileY(float y)
    {
        return roundToNearest(y, TILE_HEIGHT_STEP);
    }

    /// <summary>
    /// The angle in degrees brought into the range (-180, 180].
    /// </summary>
    public static float normalizeAngle180(float angle)
    {
        // % keeps the sign of the dividend, so the angle is now in (-360, 360). Example: 540
        // becomes 180 and stays; -190 becomes 170.
        angle %= 360f;
        if (angle > 180f)
        {
            angle -= 360f;
        }
        else if (angle <= -180f)
        {
            angle += 360f;
        }
        return angle;
    }

    /// <summary>
    /// Swaps the values if needed so that min is the smaller one.
    /// </summary>
    public static void minMax(ref int min, ref int max)
    {
        if (min > max)
        {
            int temp = min;
            min = max;
            max = temp;
        }
    }

    /// <summary>
    /// Whichever of the values is farther from zero.
    /// </summary>
    public static float maxByAbs(float a, float b)
    {
        // On equal magnitudes a is returned.
        return Mathf.Abs(b) > Mathf.Abs(a) ? b : a;
    }

    /// <summary>
    /// A random number of the normal distribution with the given mean and standard deviation (Box-Muller transform).
    /// </summary>
    public static float boxMuller(float mean, float standardDeviation)
    {
        // 1 - value lies in (0, 1], so the logarithm is finite
        float u1 = 1f - RandomGenerator.Range(0f, 0.9999999f);
        float u2 = RandomGenerator.value;
        float standardNormal = Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
        return mean + standardDeviation * standardNormal;
    }
}
