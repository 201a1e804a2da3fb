/*
 * Serializable wrapper that holds one audio clip reference.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class SoundEffectSettings
{

	public AudioClip audioClip;
}
