/*
 * Holds the per-object customization components that recolor, resize or rescale a placed object,
 * along with several debug helpers. The color components share one base class: it registers with
 * ObjectEventManager in Awake, applies colors in eventStart, and routes serialize and deserialize
 * to subclass hooks. On load, deserialize sets isDeserialized before the first eventStart, so
 * loaded colors are kept rather than randomized. Colors reach the renderers through
 * CustomColorsUtility.recursiveApply, which starts at applyToTransform. CameraPanning interpolates
 * the main camera between stored poses and can record the result through VideoRecorder, with
 * AudioRecorder sending audio samples to the same recording context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UTJ.FrameCapturer;

/// <summary>
/// Keeps free RGB colors per slot. Alpha comes from the authored array and is never serialized, so
/// most setters carry each slot's existing alpha forward.
/// </summary>
[DisallowMultipleComponent]
public class CustomColors : CustomColorsAbstract
{
	public delegate void OnColorsChangedHandler();

	public enum InitializationOption
	{
		IGNORE,
		RANDOMIZE_SATURATED
	}

	[SerializeField]
	private Color[] customColors;

	/// <summary>
	/// These per-slot options are read only for the first four slots, and only when the object was
	/// not loaded from saved data.
	/// </summary>
	public InitializationOption slot0Initialization;

	public InitializationOption slot1Initialization;

	public InitializationOption slot2Initialization;

	public InitializationOption slot3Initialization;

	/// <summary>
	/// Holds the running fade so that a newer fade can stop it first.
	/// </summary>
	private Coroutine fadeCoroutine;

	public event OnColorsChangedHandler OnColorsChanged;

	public override void eventStart()
	{
		// Saved colors win over randomization because deserialize sets isDeserialized before
		// eventStart runs here.
		if (!isDeserialized && customColors != null)
		{
			if (customColors.Length > 0)
			{
				initializeColor(0, slot0Initialization);
			}
			if (customColors.Length > 1)
			{
				initializeColor(1, slot1Initialization);
			}
			if (customColors.Length > 2)
			{
				initializeColor(2, slot2Initialization);
			}
			if (customColors.Length > 3)
			{
				initializeColor(3, slot3Initialization);
			}
		}
		// The base call applies the colors, so it has to run after the random initialization or
		// the randomized values would not show.
		base.eventStart();
	}

	/// <summary>
	/// IGNORE leaves the slot as authored. RANDOMIZE_SATURATED swaps in a random saturated color
	/// but puts back the old alpha.
	/// </summary>
	private void initializeColor(int slot, InitializationOption initializationOption)
	{
		if (initializationOption == InitializationOption.RANDOMIZE_SATURATED)
		{
			float a = customColors[slot].a;
			customColors[slot] = Utility.RandomSaturatedColor();
			customColors[slot].a = a;
		}
	}

	/// <summary>
	/// Returns the live array, not a copy, so a caller that edits it changes the state without
	/// triggering apply or the change event.
	/// </summary>
	public override Color[] getColors()
	{
		return customColors;
	}

	/// <summary>
	/// Copies the new values into the existing array, applies them to the hierarchy, then notifies
	/// listeners. With keepAlpha false, each slot keeps its current alpha.
	/// </summary>
	public void setColors(Color[] customColors, bool keepAlpha = false)
	{
		setColorsArray(customColors, keepAlpha);
		apply();
		if (this.OnColorsChanged != null)
		{
			this.OnColorsChanged();
		}
	}

	public void setColorsAndFade(Color[] customColors)
	{
		// The clone is needed because setColorsArray overwrites the same array in place when it is
		// large enough, which would leave the fade with no old values to start from.
		Color[] oldColors = (this.customColors != null) ? (Color[])this.customColors.Clone() : null;
		setColorsArray(customColors);
		// Stops a fade that is still running, so two coroutines don't write competing colors each
		// frame.
		if (fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
		}
		// apply is not called here. The coroutine writes the blended colors every frame and
		// finishes at exactly the new colors.
		fadeCoroutine = StartCoroutine(crossFadeFromOldColors(oldColors));
		if (this.OnColorsChanged != null)
		{
			this.OnColorsChanged();
		}
	}

	/// <summary>
	/// A null input is ignored. The array is reallocated only when the input is longer, so shorter
	/// input leaves the trailing slots alone: for example, 2 new colors into a 4-slot array change
	/// slots 0 and 1 and keep slots 2 and 3. When no array existed yet, there are no alphas to
	/// keep, so the incoming alpha is used.
	/// </summary>
	private void setColorsArray(Color[] newColors, bool keepAlpha = false)
	{
		if (newColors != null)
		{
			if (customColors == null)
			{
				keepAlpha = true;
			}
			if (customColors == null || newColors.Length > customColors.Length)
			{
				customColors = new Color[newColors.Length];
			}
			for (int i = 0; i < newColors.Length; i++)
			{
				Color color = newColors[i];
				if (!keepAlpha)
				{
					color.a = customColors[i].a;
				}
				customColors[i] = color;
			}
		}
	}

	/// <summary>
	/// Progress rises by 4 times the unscaled frame time, so the fade lasts about a quarter second
	/// even when the game is paused or sped up. At 60 fps each step is about 0.067, which takes
	/// about 15 frames. Hermite easing smooths the start and the end.
	/// </summary>
	private IEnumerator crossFadeFromOldColors(Color[] oldColors)
	{
		float t = 0f;
		if (applyToTransform == null)
		{
			applyToTransform = base.transform;
		}
		Color[] fadedColors = new Color[customColors.Length];
		while (t < 1f)
		{
			t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4f);
			for (int i = 0; i < fadedColors.Length; i++)
			{
				// Slots that had no old color snap straight to the new color.
				if (i >= oldColors.Length)
				{
					fadedColors[i] = customColors[i];
				}
				else
				{
					fadedColors[i] = Color.Lerp(oldColors[i], customColors[i], Mathfx.Hermite(0f, 1f, t));
				}
			}
			// Writes directly through CustomColorsUtility and bypasses apply, so customColors
			// already holds the final colors while the visuals are still blending.
			CustomColorsUtility.recursiveApply(fadedColors, applyToTransform, forceApplyToAllMaterials, applyToParticleSystems);
			yield return null;
		}
	}

	/// <summary>
	/// An out-of-range index only logs a warning. A valid slot takes the new RGB and keeps its own
	/// alpha.
	/// </summary>
	public void setColor(Color color, int colorIndex)
	{
		if (colorIndex < 0 || colorIndex >= customColors.Length)
		{
			Debug.LogWarning("Tried to set custom color at index " + colorIndex + ", but object only has " + customColors.Length + " custom colors.");
			return;
		}
		color.a = customColors[colorIndex].a;
		customColors[colorIndex] = color;
		apply();
		if (this.OnColorsChanged != null)
		{
			this.OnColorsChanged();
		}
	}

	/// <summary>
	/// Stores each slot as a three-float RGB array with alpha dropped. Returns null when there are
	/// no colors.
	/// </summary>
	public override object doSerialize()
	{
		if (customColors == null)
		{
			return null;
		}
		return (from color in customColors
			select new float[3] { color.r, color.g, color.b }).ToArray();
	}

	/// <summary>
	/// Each entry is either a list of three doubles (RGB) or an integer palette index. A new array
	/// is allocated only when the current one is shorter than the data, and its length is capped at
	/// 4. For example, 6 entries and no array give a 4-slot array, and the loop stops after slot 3.
	/// </summary>
	public override void doDeserialize(List<object> values)
	{
		if (customColors == null || customColors.Length < values.Count)
		{
			customColors = new Color[Mathf.Min(4, values.Count)];
		}
		int colorIndex = 0;
		foreach (object value in values)
		{
			if (value is List<object>)
			{
				List<object> rgbValues = (List<object>)value;
				// The (float)(double) casts require the numbers to arrive boxed as double. The
				// slot's current alpha is kept.
				customColors[colorIndex] = new Color((float)(double)rgbValues[0], (float)(double)rgbValues[1], (float)(double)rgbValues[2], customColors[colorIndex].a);
			}
			else
			{
				BuildableObject buildableObject = GetComponentInParent<BuildableObject>();
				// Palette entries index the trees palette by default. Rocks and the three named
				// stone prefabs use the rocks palette instead.
				Palette palette = ScriptableSingleton<AssetManager>.Instance.treesPalette;
				HashSet<string> stonePrefabNames = new HashSet<string> { "FenceStoneHigh", "FenceStoneLow", "StoneArch" };
				if (buildableObject is Rock || stonePrefabNames.Contains(ScriptableSingleton<AssetManager>.Instance.resolvePrefabName(buildableObject.getPrefabType())))
				{
					palette = ScriptableSingleton<AssetManager>.Instance.rocksPalette;
				}
				// The index has to arrive boxed as a long for this unboxing cast.
				customColors[colorIndex] = palette.colors[(int)(long)value];
			}
			colorIndex++;
			// Stops at four slots, matching the length cap above.
			if (colorIndex >= 4)
			{
				break;
			}
		}
	}
}
 /// <summary>
 /// Shared base for color components. Subclasses supply the colors and their save format, and this
 /// class applies the colors and handles load order.
 /// </summary>
 public abstract class CustomColorsAbstract : MonoBehaviour, IObjectCustomization, IStartEvent, IEventedObject
{
	/// <summary>
	/// When left null, apply sets this to the object's own transform the first time it runs.
	/// </summary>
	public Transform applyToTransform;

	public bool forceApplyToAllMaterials;

	public bool applyToParticleSystems;

	public bool canPickColor = true;

	public bool canDrawColor = true;

	/// <summary>
	/// Set by deserialize so that subclasses can tell loaded objects from freshly placed ones.
	/// </summary>
	protected bool isDeserialized;

	/// <summary>
	/// Registration here and removal in OnDestroy must stay paired.
	/// </summary>
	private void Awake()
	{
		ObjectEventManager.add(this);
	}

	private void OnDestroy()
	{
		ObjectEventManager.remove(this);
	}

	public virtual void eventStart()
	{
		apply();
	}

	public void apply()
	{
		if (applyToTransform == null)
		{
			applyToTransform = base.transform;
		}
		recursiveApply(applyToTransform);
	}

	/// <summary>
	/// Colors are fetched fresh on every call. A null result applies nothing.
	/// </summary>
	private void recursiveApply(Transform toTransform)
	{
		Color[] colors = getColors();
		if (colors != null)
		{
			CustomColorsUtility.recursiveApply(colors, toTransform, forceApplyToAllMaterials, applyToParticleSystems);
		}
	}

	public abstract Color[] getColors();

	public abstract object doSerialize();

	public abstract void doDeserialize(List<object> values);

	public object serialize()
	{
		return doSerialize();
	}

	/// <summary>
	/// The data must be a List&lt;object&gt;, or the cast throws. A null list leaves isDeserialized
	/// false and applies nothing. Otherwise the flag is set before doDeserialize and apply.
	/// </summary>
	public void deserialize(object data)
	{
		List<object> values = (List<object>)data;
		if (values != null)
		{
			isDeserialized = true;
			doDeserialize(values);
			apply();
		}
	}
}
 /// <summary>
 /// Stores palette indices rather than colors, so the save format is just the index array.
 /// </summary>
 public class CustomColorsPaletted : CustomColorsAbstract
{
	public Palette colorPalette;

	public int[] customColorIndizes;

	/// <summary>
	/// Builds a new array from the palette on every call. Every index must be within
	/// colorPalette.colors.
	/// </summary>
	public override Color[] getColors()
	{
		Color[] colors = new Color[customColorIndizes.Length];
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = colorPalette.colors[customColorIndizes[i]];
		}
		return colors;
	}

	public override object doSerialize()
	{
		return customColorIndizes;
	}

	/// <summary>
	/// Each value must be boxed as a long. As in CustomColors, the array grows only when too short
	/// and is capped at four entries.
	/// </summary>
	public override void doDeserialize(List<object> values)
	{
		int colorIndex = 0;
		if (customColorIndizes == null || customColorIndizes.Length < values.Count)
		{
			customColorIndizes = new int[Mathf.Min(4, values.Count)];
		}
		foreach (object value in values)
		{
			customColorIndizes[colorIndex] = (int)(long)value;
			colorIndex++;
			if (colorIndex >= 4)
			{
				break;
			}
		}
	}
}
 /// <summary>
 /// Scales a set of particle systems by one shared multiplier, clamped to the range multiplierMin
 /// to multiplierMax.
 /// </summary>
 public class CustomParticleSystemSettings : MonoBehaviour, IObjectCustomization
{
	/// <summary>
	/// velocity and lifetime are base values that the multiplier scales. Each modify flag turns its
	/// effect on for one system.
	/// </summary>
	[Serializable]
	private class ParticleSystemSettings
	{
		public ParticleSystem particleSystem;

		public bool modifyVelocity;

		[OnlyVisibleIf("modifyVelocity", true)]
		public float velocity;

		public bool modifyLifetime;

		[OnlyVisibleIf("modifyLifetime", true)]
		public float lifetime;

		public bool modifyScale = true;
	}

	[SerializeField]
	private ParticleSystemSettings[] particleSystems;

	public float multiplierMin = 1f;

	public float multiplierMax = 1f;

	[SerializeField]
	private float multiplier = 1f;

	/// <summary>
	/// For example, with a range of 0.5 to 2, setValue(3) stores 2. A base velocity of 4 then gives
	/// a start speed of 8, and the system's local scale becomes 2 on every axis. Writing through
	/// the local MainModule copy still changes the particle system.
	/// </summary>
	public void setValue(float value)
	{
		multiplier = Mathf.Clamp(value, multiplierMin, multiplierMax);
		for (int i = 0; i < particleSystems.Length; i++)
		{
			ParticleSystemSettings particleSystemSettings = particleSystems[i];
			ParticleSystem.MainModule main = particleSystemSettings.particleSystem.main;
			if (particleSystemSettings.modifyVelocity)
			{
				main.startSpeedMultiplier = particleSystemSettings.velocity * multiplier;
			}
			if (particleSystemSettings.modifyLifetime)
			{
				main.startLifetimeMultiplier = particleSystemSettings.lifetime * multiplier;
			}
			if (particleSystemSettings.modifyScale)
			{
				particleSystemSettings.particleSystem.transform.localScale = Vector3.one * multiplier;
			}
		}
	}

	public float getValue()
	{
		return multiplier;
	}

	public object serialize()
	{
		// Stored as a double, and deserialize expects a double back. Loading goes through
		// setValue, so the range clamp and the particle updates run again.
		return (double)multiplier;
	}

	public void deserialize(object data)
	{
		setValue((float)(double)data);
	}
}
 /// <summary>
 /// Scales the object uniformly by one clamped size and raises OnSizeChanged after each change.
 /// </summary>
 public class CustomSize : MonoBehaviour, IObjectCustomization
{
	public delegate void OnSizeChangedHandler();

	public float minSize = 1f;

	public float maxSize = 1f;

	[SerializeField]
	private float size = 1f;

	public event OnSizeChangedHandler OnSizeChanged;

	public void setValue(float value)
	{
		// The check compares the unclamped input with the stored size. For example, with a maximum
		// of 2, repeated calls of setValue(3) pass this check every time and each one raises the
		// event again.
		if (value == size)
		{
			return;
		}
		size = Mathf.Clamp(value, minSize, maxSize);
		base.transform.localScale = Vector3.one * size;
		if (this.OnSizeChanged != null)
		{
			this.OnSizeChanged();
		}
	}

	public float getValue()
	{
		return size;
	}

	public object serialize()
	{
		return (double)size;
	}

	public void deserialize(object data)
	{
		setValue((float)(double)data);
	}

}
 /// <summary>
 /// Turns this transform about its local X axis at rotationSpeed degrees per second, and fades the
 /// key and fill lights between zero and their starting intensities.
 /// </summary>
 public class DaynightRotator : MonoBehaviour
{
	public Light keyLight;

	public Light fillLight;

	public bool rotatorEnabled = true;

	public float rotationSpeed = 2f;

	private float keyIntensity;

	private float fillIntensity;

	private float fadeTime;

	/// <summary>
	/// Captures the authored intensities, which are the fade targets.
	/// </summary>
	private void Start()
	{
		keyIntensity = keyLight.intensity;
		fillIntensity = fillLight.intensity;
	}

	private void Update()
	{
		if (rotatorEnabled)
		{
			base.transform.Rotate(Vector3.right * (Time.deltaTime * rotationSpeed));
		}
		// Lights fade out only while the Y euler angle is exactly 180. At any other angle they
		// fade in.
		if (base.transform.eulerAngles.y == 180f)
		{
			// fadeTime grows by half the frame time in both branches, and Lerp clamps, so each
			// fade completes after two seconds.
			fadeTime += Time.deltaTime * 0.5f;
			fillLight.intensity = Mathf.Lerp(fillIntensity, 0f, fadeTime);
			keyLight.intensity = Mathf.Lerp(keyIntensity, 0f, fadeTime);
		}
		else
		{
			fadeTime += Time.deltaTime * 0.5f;
			fillLight.intensity = Mathf.Lerp(0f, fillIntensity, fadeTime);
			keyLight.intensity = Mathf.Lerp(0f, keyIntensity, fadeTime);
		}
	}
}
 /// <summary>
 /// Holds only data. No behavior is defined here.
 /// </summary>
 public class DebugBezierPath : MonoBehaviour
{
	public string title;

	public Vector3 offset;

	public Vector3[] p;

	public float previousDeltaHeight;

	public float deltaHeight;

	public Color color = Color.white;

	public float maxDeltaHeightPerUnit = 1f;

	public float size = 1f;
}
 /// <summary>
 /// On-screen log console. It collects Unity log messages while enabled and shows the latest
 /// entries in a scroll view covering the left third of the screen.
 /// </summary>
 public class DebugConsole : MonoBehaviour
{
	private Queue<string> logQueue = new Queue<string>();

	private string logText = string.Empty;

	private bool isVisible = false;

	private Vector2 scrollPosition = new Vector2();

	private static DebugConsole __instance;

	/// <summary>
	/// Creates the console GameObject on first access and keeps it alive across scene loads.
	/// </summary>
	public static DebugConsole Instance
	{
		get
		{
			if (__instance == null)
			{
				GameObject consoleGO = new GameObject("DebugConsole");
				__instance = consoleGO.AddComponent<DebugConsole>();
				UnityEngine.Object.DontDestroyOnLoad(__instance);
			}
			return __instance;
		}
	}

	/// <summary>
	/// The trimming loop uses the literal 100, so changing this constant alone has no effect.
	/// </summary>
	private const int maxLines = 100;

	/// <summary>
	/// Enabling or disabling the component subscribes or unsubscribes the log handler, so messages
	/// are collected only while the console is enabled.
	/// </summary>
	public void toggleVisibility()
	{
		isVisible = !isVisible;
		base.enabled = isVisible;
	}

	private void OnEnable()
	{
		Application.logMessageReceivedThreaded += handleLogMessage;
	}

	private void OnDisable()
	{
		Application.logMessageReceivedThreaded -= handleLogMessage;
	}

	/// <summary>
	/// Unity can call the threaded log callback from threads other than the main thread.
	/// </summary>
	private void handleLogMessage(string logString, string stackTrace, LogType type)
	{
		logQueue.Enqueue("[" + type + "]: " + logString);
		// Every level except plain Log also stores its stack trace as a separate entry, and that
		// entry counts toward the 100-entry cap.
		if (type != LogType.Log)
		{
			logQueue.Enqueue(stackTrace);
		}
		while (logQueue.Count > 100)
		{
			logQueue.Dequeue();
		}
		// Rebuilds the whole display text on every message, so OnGUI only has to draw a ready-made
		// string.
		StringBuilder stringBuilder = new StringBuilder();
		foreach (string logLine in logQueue)
		{
			stringBuilder.AppendLine(logLine);
		}
		logText = stringBuilder.ToString();
	}
	private void OnGUI()
	{
		GUILayout.BeginArea(new Rect(0f, 0f, Screen.width / 3, Screen.height));
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		GUILayout.TextArea(logText);
		GUILayout.EndScrollView();
		GUILayout.EndArea();
	}
}
 /// <summary>
 /// NonSerialized stops Unity from saving these fields, so each new instance starts from the
 /// initializer values.
 /// </summary>
 public class DebugPreferences : ScriptableSingleton<DebugPreferences>
{
	[NonSerialized]
	public string lastOpenedSaveLocation;

	[NonSerialized]
	public bool reopenLastSaveOnEnteringPlaymode;

	[NonSerialized]
	public bool drawDebugUI;

	[NonSerialized]
	public bool enableSteamIntegration = true;

	[NonSerialized]
	public bool enableSteamSynchronization = true;

	[NonSerialized]
	public bool enableGOGIntegration = true;

	[NonSerialized]
	public bool scaleUI = true;

	[NonSerialized]
	public bool loadMods = true;
}
 /// <summary>
 /// Forwards mixed audio to the recording. OnAudioFilterRead runs on Unity's audio thread, and
 /// setVideoRecorder must be called before audio arrives.
 /// </summary>
 public class AudioRecorder : MonoBehaviour
{
	private VideoRecorder videoRecorder;

	public void setVideoRecorder(VideoRecorder videoRecorder)
	{
		this.videoRecorder = videoRecorder;
	}

	private void OnAudioFilterRead(float[] samples, int channels)
	{
		if (videoRecorder.recording && videoRecorder.m_config.audio)
		{
			// samples holds the interleaved data for all channels, so its length is the total
			// sample count across channels.
			fcAPI.fcMP4AddAudioSamples(videoRecorder.m_ctx, samples, samples.Length);
		}
	}
}
 /// <summary>
 /// Debug window that stores camera poses, moves the main camera between them over a fixed time per
 /// segment, and can record the view to MP4.
 /// </summary>
 public class CameraPanning : DebugWindow
{
	private class CameraPosition
	{
		public Vector3 focusPoint;

		public float distance;

		public Vector3 position;

		public Quaternion rotation;

		public float nearClipPlane;

		public float farClipPlane;
	}

	private const float smoothing = 0.5f;

	public Shader m_shCopy;

	private List<CameraPosition> cameraPositions = new List<CameraPosition>();

	/// <summary>
	/// Seconds spent on each segment between two consecutive poses.
	/// </summary>
	private int duration = 5;

	private bool hermite = true;

	private List<Parkitect.UI.Segment> segments;

	private Coroutine animationCoroutine;

	private float cameraRotationSpeed = 0.1f;

	private bool rotate;

	/// <summary>
	/// Path parameter from 0 to Count-1: the integer part selects the segment and the fraction is
	/// the progress within it.
	/// </summary>
	private float t;

	/// <summary>
	/// Eased progress as of the previous frame. The yaw is applied as the difference from this
	/// value.
	/// </summary>
	private float prevP;

	/// <summary>
	/// startFollowing sets this to -1, which forces a snap to the first pose.
	/// </summary>
	private int prevIndex;

	private int captureFramerate = 60;

	private int captureScale = 1;

	private bool isFollowing;

	private bool recordAudio;

	private VideoRecorder recorder;

	/// <summary>
	/// Captures two placeholder poses. Setting their positions to zero hides the Show button until
	/// the user sets them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		for (int i = 0; i < 2; i++)
		{
			CameraPosition cameraPosition = new CameraPosition();
			setCameraPosition(cameraPosition);
			cameraPosition.position = Vector3.zero;
			cameraPositions.Add(cameraPosition);
		}
	}

	private void Start()
	{
		recorder = Camera.main.gameObject.AddComponent<VideoRecorder>();
	}

	protected override void drawUI()
	{
		for (int i = 0; i < cameraPositions.Count; i++)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Position " + (i + 1));
			if (GUILayout.Button("Set"))
			{
				setCameraPosition(cameraPositions[i]);
			}
			if (cameraPositions[i].position != Vector3.zero && GUILayout.Button("Show"))
			{
				Camera.main.transform.position = cameraPositions[i].position;
				Camera.main.transform.rotation = cameraPositions[i].rotation;
			}
			if (GUILayout.Button("X"))
			{
				cameraPositions.RemoveAt(i);
			}
			GUILayout.EndHorizontal();
		}
		if (GUILayout.Button("Add camera position"))
		{
			CameraPosition cameraPosition = new CameraPosition();
			setCameraPosition(cameraPosition);
			cameraPositions.Add(cameraPosition);
		}
		GUILayout.Label("Pan duration (seconds)");
		// TryParse writes 0 when parsing fails, so clearing the field sets duration to 0.
		int.TryParse(GUILayout.TextField(duration.ToString()), out duration);
		hermite = GUILayout.Toggle(hermite, "Smooth acc/deceleration");
		GUILayout.Space(20f);
		if (cameraPositions.Count >= 2 && GUILayout.Button("Follow path (\"F\")"))
		{
			startFollowing();
			isFollowing = true;
		}
		GUILayout.Label("Or hold \"G\" to only follow while key is pressed");
		// Dragging the slider moves t directly, and updateFollow then also advances it by one time
		// step.
		float newT = GUILayout.HorizontalSlider(t, 0f, cameraPositions.Count - 1);
		if (newT != t)
		{
			t = newT;
			updateFollow();
		}
		GUILayout.Space(20f);
		rotate = GUILayout.Toggle(rotate, "Rotate");
		GUILayout.Space(40f);
		GUILayout.Label("Recording");
		GUILayout.BeginHorizontal();
		GUILayout.Label("Framerate", GUILayout.Width(100f));
		int.TryParse(GUILayout.TextField(captureFramerate.ToString()), out captureFramerate);
		GUILayout.EndHorizontal();
		recordAudio = GUILayout.Toggle(recordAudio, "Record audio");
		GUIStyle recordButtonStyle = new GUIStyle(GUI.skin.button);
		string recordButtonLabel = "Record (\"R\")";
		if (recorder.recording)
		{
			recordButtonStyle.normal.textColor = Color.red;
			recordButtonLabel = "Stop (\"R\")";
		}
		if (GUILayout.Button(recordButtonLabel, recordButtonStyle, GUILayout.Height(50f)))
		{
			setRecording(!recorder.recording);
		}
		if (recorder.recording)
		{
			GUILayout.Label(TextUtility.formatTime((float)recorder.getCaptureDuration()));
		}
		GUILayout.Space(20f);
		GUILayout.Label("Zoom: " + TextUtility.formatNumber(GameController.Instance.cameraController.getZoomPercentage(), 2));
	}

	/// <summary>
	/// The video is configured from the framerate field, and the audio from Unity's output sample
	/// rate and the library's channel count.
	/// </summary>
	private void setRecording(bool newRecording)
	{
		if (newRecording)
		{
			fcAPI.fcMP4Config config = fcAPI.fcMP4Config.default_value;
			config.video = true;
			config.audio = recordAudio;
			config.audioSampleRate = AudioSettings.outputSampleRate;
			config.audioNumChannels = fcAPI.fcGetNumAudioChannels();
			config.videoTargetFramerate = captureFramerate;
			recorder.start(config);
		}
		else
		{
			recorder.stop();
		}
	}

	private void setCameraPosition(CameraPosition cameraPosition)
	{
		cameraPosition.focusPoint = getCameraFocusPoint();
		cameraPosition.distance = Vector3.Distance(Camera.main.transform.position, cameraPosition.focusPoint);
		cameraPosition.position = Camera.main.transform.position;
		cameraPosition.rotation = Camera.main.transform.rotation;
		cameraPosition.nearClipPlane = Camera.main.nearClipPlane;
		cameraPosition.farClipPlane = Camera.main.farClipPlane;
	}

	private void Update()
	{
		// F follows the whole path to its end. G restarts on each press and advances only while
		// the key is held.
		if (Input.GetKeyDown(KeyCode.F))
		{
			startFollowing();
			isFollowing = true;
		}
		if (Input.GetKeyDown(KeyCode.G))
		{
			startFollowing();
		}
		if (Input.GetKeyDown(KeyCode.R))
		{
			setRecording(!recorder.recording);
		}
		if (isFollowing || Input.GetKey(KeyCode.G))
		{
			updateFollow();
		}
		if (rotate)
		{
			smoothRotateCamera();
		}
	}

	private void updateFollow()
	{
		// While recording, a fixed step of one over the framerate is used so that the video plays
		// back at a steady speed. With a duration of 5 at 60 fps, t grows by 1/300 per frame,
		// which is 300 frames per segment.
		float timeStep = Time.unscaledDeltaTime;
		if (recorder.recording)
		{
			timeStep = 1f / captureFramerate;
		}
		t = Mathf.Clamp(t + timeStep / duration, 0f, cameraPositions.Count - 1);
		// Reaching the last pose ends following, and the camera stays where it is.
		if (t >= (cameraPositions.Count - 1))
		{
			isFollowing = false;
			return;
		}
		float segmentT = t - Mathf.FloorToInt(t);
		float easedT = segmentT;
		if (hermite)
		{
			easedT = Mathfx.Hermite(0f, 1f, segmentT);
		}
		int segmentIndex = Mathf.FloorToInt(t);
		// On entering a new segment, the camera snaps to that segment's starting pose and prevP
		// resets, so the yaw differences below build up from that pose.
		if (segmentIndex != prevIndex)
		{
			Camera.main.transform.position = cameraPositions[segmentIndex].position;
			Camera.main.transform.rotation = cameraPositions[segmentIndex].rotation;
			prevP = 0f;
			prevIndex = segmentIndex;
		}
		Vector3 currentFocusPoint = Vector3.Lerp(cameraPositions[segmentIndex].focusPoint, cameraPositions[segmentIndex + 1].focusPoint, easedT);
		// The camera moves back along its current forward direction from the blended focus point,
		// at the blended distance, so pitch comes from the segment's starting rotation.
		Camera.main.transform.position = currentFocusPoint - Camera.main.transform.forward * Mathf.Lerp(cameraPositions[segmentIndex].distance, cameraPositions[segmentIndex + 1].distance, easedT);
		// Only yaw is blended, along the shortest signed arc. For example, going from 350 to 10
		// degrees gives a DeltaAngle of 20, and moving from 0.25 to 0.5 eased progress turns the
		// camera by 5 degrees.
		float angle = Mathf.Lerp(0f, Mathf.DeltaAngle(cameraPositions[segmentIndex].rotation.eulerAngles.y, cameraPositions[segmentIndex + 1].rotation.eulerAngles.y), easedT) - Mathf.Lerp(0f, Mathf.DeltaAngle(cameraPositions[segmentIndex].rotation.eulerAngles.y, cameraPositions[segmentIndex + 1].rotation.eulerAngles.y), prevP);
		Camera.main.transform.RotateAround(currentFocusPoint, Vector3.up, angle);
		prevP = easedT;
	}

	/// <summary>
	/// Widens the camera's clip planes to cover every stored pose, then resets progress to the
	/// start.
	/// </summary>
	private void startFollowing()
	{
		if (cameraPositions.Count < 2)
		{
			return;
		}
		foreach (CameraPosition cameraPosition in cameraPositions)
		{
			Camera.main.nearClipPlane = Mathf.Min(Camera.main.nearClipPlane, cameraPosition.nearClipPlane);
			Camera.main.farClipPlane = Mathf.Max(Camera.main.farClipPlane, cameraPosition.farClipPlane);
		}
		prevIndex = -1;
		t = 0f;
		prevP = 0f;
	}

	/// <summary>
	/// Builds Bezier segments through the stored positions. With exactly two positions it builds
	/// one straight segment whose control points sit on the ends.
	/// </summary>
	private void constructPathSegments()
	{
		segments = new List<Parkitect.UI.Segment>();
		if (cameraPositions.Count == 2)
		{
			Parkitect.UI.Segment segment = new Parkitect.UI.Segment();
			segment.p0 = cameraPositions[0].position;
			segment.p1 = segment.p0;
			segment.p3 = cameraPositions[1].position;
			segment.p2 = segment.p3;
			segments.Add(segment);
			return;
		}
		List<Vector3> controlPoints = new List<Vector3>();
		for (int i = 0; i < cameraPositions.Count - 2; i++)
		{
			float distanceBefore = Vector3.Distance(cameraPositions[i].position, cameraPositions[i + 1].position);
			float distanceAfter = Vector3.Distance(cameraPositions[i + 1].position, cameraPositions[i + 2].position);
			// Both control points around each interior point lie along the direction from the next
			// point to the previous one, and their weights add up to 0.5. For example, distances
			// of 2 before and 6 after give an incoming weight of 0.125 and an outgoing weight of
			// 0.375.
			float incomingWeight = 0.5f * distanceBefore / (distanceBefore + distanceAfter);
			float outgoingWeight = 0.5f - incomingWeight;
			controlPoints.Add(cameraPositions[i + 1].position + incomingWeight * (cameraPositions[i].position - cameraPositions[i + 2].position));
			controlPoints.Add(cameraPositions[i + 1].position - outgoingWeight * (cameraPositions[i].position - cameraPositions[i + 2].position));
		}
		// Segment j uses the outgoing point of position j (index 2j-1) and the incoming point of
		// position j+1 (index 2j). This loop builds only the segments from position 1 to position
		// Count-2.
		for (int j = 1; j < cameraPositions.Count - 2; j++)
		{
			Parkitect.UI.Segment segment = new Parkitect.UI.Segment();
			segment.p0 = cameraPositions[j].position;
			segment.p1 = controlPoints[2 * j - 1];
			segment.p2 = controlPoints[2 * j];
			segment.p3 = cameraPositions[j + 1].position;
			segments.Add(segment);
		}
	}

	/// <summary>
	/// Turns by a fixed 0.1 degrees on each Update call, so the speed depends on the frame rate.
	/// </summary>
	private void smoothRotateCamera()
	{
		Vector3 cameraFocusPoint = getCameraFocusPoint();
		Camera.main.transform.RotateAround(cameraFocusPoint, Vector3.up, cameraRotationSpeed);
	}

	/// <summary>
	/// Casts a ray through the screen center. It returns the terrain hit if there is one, otherwise
	/// the hit on a horizontal plane at height 3, otherwise the origin.
	/// </summary>
	private Vector3 getCameraFocusPoint()
	{
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
		RaycastHit hitInfo;
		if (Physics.Raycast(ray, out hitInfo, float.MaxValue, LayerMasks.TERRAIN))
		{
			return hitInfo.point;
		}
		Plane plane = new Plane(Vector3.up, new Vector3(0f, 3f, 0f));
		float enter;
		if (plane.Raycast(ray, out enter))
		{
			return ray.GetPoint(enter);
		}
		return Vector3.zero;
	}

	public override string getName()
	{
		return "Camera Panning";
	}
}
 /// <summary>
 /// Draws the debug panels of the core game systems one after another, separated by fixed spacing.
 /// </summary>
 public class DebugInformation : DebugWindow
{
	protected override void drawUI()
	{
		GameController.Instance.drawDebugUI();
		GUILayout.Space(20f);
		RuntimeBatcher.Instance.drawDebugUI();
		GUILayout.Space(20f);
		PathfindingScheduler.Instance.drawDebugUI();
		GUILayout.Space(20f);
		GameController.Instance.park.drawDebugUI();
		GUILayout.Space(20f);
		GameController.Instance.park.scenario.goals.drawDebugUI();
		GUILayout.Space(20f);
		GameController.Instance.park.weatherController.drawDebugUI();
		GUILayout.Space(20f);
		GameController.Instance.park.personLODManager.drawDebugUI();
	}

	public override string getName()
	{
		return "Debug Information";
	}
}
