/*
 * Record of one thing a person thinks: its text, a real and a displayed emotion, an optional
 * subject and the park time it was created. Its location is set afterwards.
 */
using UnityEngine;

public class Thought
{
	public enum Emotion
	{
		HAPPY, 
		SAD,
		ANGRY,
		NEUTRAL,
		SICK,
		INFO
	}

	public string text { get; private set; }
	public Emotion emotion { get; private set; }
	public Emotion visibleEmotion { get; private set; }
	public Vector3 location { get; private set; }
	public SerializedMonoBehaviour thinkingAbout { get; private set; }
	public int timeStamp { get; private set; }
	public Person person;
	private string __groupText;

	public Thought(string text, Emotion emotion, Emotion visibleEmotion, SerializedMonoBehaviour thinkingAbout = null)
	{
		this.text = text;
		this.emotion = emotion;
		this.visibleEmotion = visibleEmotion;
		this.thinkingAbout = thinkingAbout;
		this.timeStamp = ParkInfo.ParkTime;
	}

	/// <summary>
	/// Uses the same emotion for both the real and the visible one.
	/// </summary>
	public Thought(string text, Emotion emotion = Emotion.NEUTRAL, SerializedMonoBehaviour thinkingAbout = null) : this(text, emotion, emotion, thinkingAbout)
	{
	}

	public string groupText
	{
		get
		{
			// Null or empty group text falls back to the thought's own text.
			if (string.IsNullOrEmpty(__groupText))
			{
				return text;
			}
			return __groupText;
		}
		set
		{
			this.__groupText = value;
		}
	}

	public void setLocation(Vector3 location)
	{
		this.location = location;
	}
}
