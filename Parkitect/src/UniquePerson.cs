/*
 * Serializable description of one hand-defined person: names, tag, body parts, voice, colors, eye
 * and brow choices, trait values each placed after a bool flag, and special thoughts. The color,
 * eye and brow helpers take a System.Random, so the caller's generator decides every random pick.
 */
using System;
using UnityEngine;

[Serializable]
public class UniquePerson
{
	public string forename;
	public string surname;
	public string nickname;
	public bool isParkitectStaff;

	public enum Tag {
		NONE,
		GORDON
	};
	public Tag tag;

	//body parts	
	public BodyPartsContainer bodyPartsContainer;

	//voice
	public VOContainer voiceContainer;
	
	//colors
	[Serializable]
	public class SkinColor
	{
		public enum Type { RANDOM, CUSTOM, SPECIFIC };
		public Type type;
		public Color customColor;
		public int specificColorIndex;
		
		/// <summary>
		/// RANDOM draws from the skin palette with the given generator, and SPECIFIC indexes the
		/// palette, so the index must be in range. Any other type returns customColor.
		/// </summary>
		public Color getColor(System.Random randomGenerator)
		{
			if (type == Type.RANDOM)
			{
				return ScriptableSingleton<AssetManager>.Instance.skinColorPalette.getRandomColor(randomGenerator);
			}
			else if (type == Type.SPECIFIC)
			{
				return ScriptableSingleton<AssetManager>.Instance.skinColorPalette.colors[specificColorIndex];
			}
			else
			{
				return customColor;
			}
		}
	};
	
	[Serializable]
	public class PersonColor
	{
		public enum Type { RANDOM, CUSTOM };
		public Type type;
		public Color customColor;

		public Color getColor(System.Random randomGenerator)
		{
			if (type == Type.RANDOM)
			{
				// RANDOM gives a random saturated color; every other type returns customColor.
				return Utility.RandomSaturatedColor(randomGenerator);
			}
			else
			{
				return customColor;
			}
		}
	};
	
	public SkinColor skinColor;
	public PersonColor hairColor;
	public PersonColor customColorSlot2;
	public PersonColor customColorSlot3;
	
	//eyes & brows
	[Serializable]
	public class Eyes
	{
		public enum Type { RANDOM, SPECIFIC };
		public Type type;
		public int eyesIndex;

		public int getEyesIndex(System.Random randomGenerator)
		{
			if(type == Type.RANDOM)
			{
				// The upper bound is exclusive: with 4 eye offsets this returns 0 to 3.
				return randomGenerator.Next(0, ScriptableSingleton<PeopleFaceMaterialManager>.Instance.eyeUVOffsets.Length);
			}

			// A SPECIFIC index is returned without a range check.
			return eyesIndex;
		}
	};
	
	[Serializable]
	public class Brows
	{
		public enum Type { RANDOM, SPECIFIC };
		public Type type;
		public int browsIndex;

		public int getBrowsIndex(System.Random randomGenerator)
		{
			if (type == Type.RANDOM)
			{
				return randomGenerator.Next(0, ScriptableSingleton<PeopleFaceMaterialManager>.Instance.browUVOffsets.Length);
			}

			return browsIndex;
		}
	};
	
	public Eyes eyes;
	public Brows brows;

	//sex
	public bool useGender;
	public Person.Gender gender;

	//nausea tolerance
	public bool useNauseaTolerance;
	/// <summary>
	/// Range only limits the inspector slider; code can still assign values outside 0 to 1.
	/// </summary>
	[Range(0f, 1f)] public float nauseaTolerance;

	//money
	public bool useMoney;
	public float money;

	//intensity
	public bool useIntensity;
	/// <summary>
	/// Nothing here keeps minIntensity at or below maxIntensity.
	/// </summary>
	[Range(0f,1f)] public float minIntensity;
	[Range(0f,1f)] public float maxIntensity;

	//patience
	public bool usePatience;
	[Range(0f, 1f)] public float patience;

	//grumpiness
	public bool useGrumpiness;
	[Range(0f, 1f)] public float grumpiness;

	//tidiness
	public bool useTidiness;
	[Range(0f, 1f)] public float tidiness;

	//generosity
	public bool useGenerosity;
	[Range(0f, 1f)] public float generosity;
	
	//special thoughts
	[Serializable]
	public class SpecialThoughtEntry
	{
		public Thought.Emotion emotion;
		public string text;
	}
	
	public SpecialThoughtEntry[] specialThoughts;

	public bool hasName()
	{	
		// True if any name is non-empty. Names are checked in order and the check stops at the
		// first non-empty one, so a null string that is reached throws.
		return forename.Length > 0 || surname.Length > 0 || nickname.Length > 0;
	}

	/// <summary>
	/// Hidden in the inspector but still serialized.
	/// </summary>
	[HideInInspector]
	public int id;
}
