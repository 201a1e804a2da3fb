/*
 * Asset holding a colour list that can be sampled at random, via Unity's shared generator or a
 * caller-supplied one.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Mapbox/Palette")]
public class Palette : ScriptableObject
{
    public Color[] colors;

    public Color getRandomColor()
    {
        return colors[UnityEngine.Random.Range(0, colors.Length)];
    }

    public Color getRandomColor(System.Random randomGenerator)
    {
        return colors[randomGenerator.Next(0, colors.Length)];
    }
}
