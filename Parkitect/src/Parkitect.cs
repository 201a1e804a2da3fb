/*
 * Defines the platform blocks that belong to an attraction, and the setting objects an attraction
 * exposes in its settings UI. AttractionPlatform passes selection, info-window, context-click and
 * root-object queries on to its attraction, and only lets movement continue to blocks of that same
 * attraction. Each setting class keeps a value with a default and builds its own UI panel from a
 * prefab held by UIAssetManager, handing itself to that panel. The constructors do not link a
 * setting to an attraction; setAttraction does that separately. Value changes are reported through
 * OnValueChanged, or through OnDurationChanged for durations.
 */
using UnityEngine;

public class AttractionPlatform : Block
{
	public float platformRampWaypointOffset;

	public GameObject platformRampGO;

	public float platformHeight = 0.35f;

	public Attraction attraction { get; set; }

	protected override void Awake()
	{
		base.Awake();
		// Together with getRootObject below, the platform is treated as part of its attraction: it
		// cannot be destroyed or refunded on its own and is left out of serialization.
		setCanBeDestroyed(canBeDestroyed: false);
		canBeRefunded = false;
		dontSerialize = true;
	}

	public override SerializedMonoBehaviour getRootObject()
	{
		// A platform not yet linked to an attraction has no root object; otherwise the
		// attraction's root object stands in for this block.
		if (attraction == null)
		{
			return null;
		}
		return attraction.getRootObject();
	}

	protected override bool canMoveFromThisTo(Block otherBlock, Vector3 forward)
	{
		if (!base.canMoveFromThisTo(otherBlock, forward))
		{
			return false;
		}
		// Once the base checks pass, movement is allowed only onto an EntranceExit or another
		// AttractionPlatform of the same attraction; any other block is refused.
		if (!(otherBlock is EntranceExit))
		{
			if (otherBlock is AttractionPlatform)
			{
				return (otherBlock as AttractionPlatform).attraction == attraction;
			}
			return false;
		}
		return (otherBlock as EntranceExit).attraction == attraction;
	}

	public override bool enforceGuestYPosition()
	{
		return false;
	}

	public override bool canPathThrough()
	{
		return false;
	}

	protected override bool canBeSplitByWalls()
	{
		return false;
	}

	public override bool canBeSelected()
	{
		if (attraction == null)
		{
			return base.canBeSelected();
		}
		return attraction.canBeSelected();
	}

	public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
	{
		// Guests may wander onto a platform only when coming from another platform, and the base
		// rules then decide.
		if (fromBlock is AttractionPlatform)
		{
			return base.canBeWanderedOn(fromBlock, byPerson);
		}
		return false;
	}

	public virtual StationController getStationController()
	{
		// Requires attraction to be set, and returns the first entry of its station controller
		// list.
		return attraction.getStationControllers()[0];
	}

	public override void onOpenInfoWindow()
	{
		attraction.onOpenInfoWindow();
	}

	public override void onContextClick(bool isInBuildingTool)
	{
		attraction.onContextClick(isInBuildingTool);
	}

	public override float getLocalTopSideY(Vector3 atLocalPosition)
	{
		// The top surface is flat, so the same height is returned for any local position.
		return platformHeight;
	}

	public override string getDebugInfo()
	{
		string text = base.getDebugInfo();
		if (getStationController() == null)
		{
			text += "\n\nNo StationController!";
		}
		return text;
	}

	private void OnDrawGizmosSelected()
	{
		// Draws the platform top as a line from -0.5 to +0.5 along local right at platformHeight.
		// It then draws a ramp line from each end down to base height, pushed outward by
		// platformRampWaypointOffset.
		Gizmos.color = Color.white;
		Gizmos.DrawLine(base.transform.position + base.transform.right * 0.5f + base.transform.up * platformHeight, base.transform.position - base.transform.right * 0.5f + base.transform.up * platformHeight);
		Gizmos.DrawLine(base.transform.position + base.transform.right * 0.5f + base.transform.up * platformHeight, base.transform.position + base.transform.right * (0.5f + platformRampWaypointOffset));
		Gizmos.DrawLine(base.transform.position - base.transform.right * 0.5f + base.transform.up * platformHeight, base.transform.position - base.transform.right * (0.5f + platformRampWaypointOffset));
	}
}
[System.Serializable]
public class AttractionSeatConfiguration
{
	public string transformName = "seat";

	public Seat.SittingType sittingType = Seat.SittingType.NORMAL_RIDE;
}
public abstract class AttractionSetting : SerializedRawObject
{
	public delegate void OnValueChangedHandler();

	protected Attraction attraction;

	private OnValueChangedHandler onValueChangedHandler;

	public OnValueChangedHandler OnValueChanged;

	public abstract RectTransform instantiateUI();

	protected AttractionSetting()
	{
	}

	/// <summary>
	/// Links the setting to its attraction, which the constructors leave unset.
	/// </summary>
	public void setAttraction(Attraction attraction)
	{
		this.attraction = attraction;
	}
}
public class AttractionSettingDuration : AttractionSetting
{
	public delegate void OnDurationChangedHandler(int newDuration);

	public const int durationStepSize = 15;

	/// <summary>
	/// A value of -1 in the minimum or maximum field means no explicit limit, so the step counts
	/// are derived from defaultDuration.
	/// </summary>
	private int __duration;

	private int __minimumDuration = -1;

	private int __maximumDuration = -1;

	private string labelText;

	public OnDurationChangedHandler OnDurationChanged;

	[Serialized]
	public int duration
	{
		get
		{
			return __duration;
		}
		set
		{
			// Unlike setValue in the other settings, this raises OnDurationChanged on every
			// assignment, even when the value is unchanged.
			__duration = value;
			if (OnDurationChanged != null)
			{
				OnDurationChanged(__duration);
			}
		}
	}

	public int defaultDuration { get; private set; }

	public int minimumDurationSteps
	{
		get
		{
			// An explicit minimum is turned into steps by integer division, so 40 gives 2 steps.
			if (__minimumDuration >= 0)
			{
				return __minimumDuration / 15;
			}
			// Otherwise the range reaches half the default below it, with at least one step.
			// Default 60 gives (60-30)/15 = 2 steps; default 20 gives (20-10)/15 = 0, raised to 1.
			return Mathf.Max(1, (defaultDuration - Mathf.RoundToInt(defaultDuration / 2f)) / 15);
		}
	}

	public int maximumDurationSteps
	{
		get
		{
			if (__maximumDuration >= 0)
			{
				return __maximumDuration / 15;
			}
			// The range reaches half the default above it, but always at least one step past the
			// default's own step count. Default 60 gives max(5, 90/15 = 6) = 6; default 20 gives
			// max(2, 30/15 = 2) = 2.
			return Mathf.Max(defaultDuration / 15 + 1, (defaultDuration + Mathf.RoundToInt(defaultDuration / 2f)) / 15);
		}
	}

	public AttractionSettingDuration(int defaultDuration)
		: this(defaultDuration, I18N.GetString("Duration"))
	{
	}

	public AttractionSettingDuration(int defaultDuration, string labelText)
	{
		setDefaultDuration(defaultDuration);
		this.labelText = labelText;
	}

	public void setDefaultDuration(int defaultDuration)
	{
		this.defaultDuration = defaultDuration;
		this.defaultDuration = defaultDuration;
		// Resetting duration goes through the setter, so a registered OnDurationChanged listener
		// is notified; during construction none is registered yet.
		duration = defaultDuration;
	}

	public void setMinimumDuration(int minimumDuration)
	{
		// Stored in the same units as duration, and read back only as whole steps of
		// durationStepSize.
		__minimumDuration = minimumDuration;
	}

	public void setMaximumDuration(int maximumDuration)
	{
		__maximumDuration = maximumDuration;
	}

	public override RectTransform instantiateUI()
	{
		// Each call creates a new UI instance wired to this setting and returns its RectTransform.
		Parkitect.UI.AttractionSettingDurationUI attractionSettingDurationUI = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingDurationUIGO);
		attractionSettingDurationUI.setAttractionSettingDuration(this);
		attractionSettingDurationUI.setLabelText(labelText);
		return attractionSettingDurationUI.GetComponent<RectTransform>();
	}
}
public class AttractionSettingNumberSlider : AttractionSetting
{
	[Serialized]
	public int value;

	private string labelText;

	public int defaultValue { get; private set; }

	public int minimumValue { get; private set; }

	public int maximumValue { get; private set; }

	public AttractionSettingNumberSlider(int defaultValue, int minimumValue, int maximumValue, string labelText)
	{
		this.defaultValue = defaultValue;
		this.minimumValue = minimumValue;
		this.maximumValue = maximumValue;
		value = defaultValue;
		this.labelText = labelText;
	}

	public override RectTransform instantiateUI()
	{
		Parkitect.UI.AttractionSettingNumberSliderUI attractionSettingNumberSliderUI = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingNumberSliderUIGO);
		attractionSettingNumberSliderUI.setAttractionSettingRounds(this);
		attractionSettingNumberSliderUI.setLabelText(labelText);
		return attractionSettingNumberSliderUI.GetComponent<RectTransform>();
	}

	public void setValue(int value)
	{
		// Listeners are notified only on an actual change, and writing the public value field
		// directly skips this notification.
		if (this.value != value)
		{
			this.value = value;
			if (OnValueChanged != null)
			{
				OnValueChanged();
			}
		}
	}
}
public class AttractionSettingRounds : AttractionSettingNumberSlider
{
	public AttractionSettingRounds(int defaultRounds)
		: this(defaultRounds, I18N.GetString("Rounds"))
	{
	}

	/// <summary>
	/// The range is half the default on either side. Default 4 gives a minimum of max(1, 4-2) = 2
	/// and a maximum of max(5, 4+2) = 6. The maximum is always at least one above the default, and
	/// the minimum is at least 1.
	/// </summary>
	public AttractionSettingRounds(int defaultRounds, string labelText)
		: base(defaultRounds, Mathf.Max(1, defaultRounds - Mathf.RoundToInt(defaultRounds / 2f)), Mathf.Max(defaultRounds + 1, defaultRounds + Mathf.RoundToInt(defaultRounds / 2f)), labelText)
	{
	}
}
public class AttractionSettingToggle : AttractionSetting
{
	private string labelText;

	[Serialized]
	public bool value { get; private set; }

	public bool defaultValue { get; private set; }

	public AttractionSettingToggle(bool defaultValue, string labelText)
	{
		this.defaultValue = defaultValue;
		value = defaultValue;
		this.labelText = labelText;
	}

	public override RectTransform instantiateUI()
	{
		Parkitect.UI.AttractionSettingToggleUI attractionSettingToggleUI = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.attractionSettingToggleUIGO);
		attractionSettingToggleUI.setAttractionSettingToggle(this);
		attractionSettingToggleUI.setLabelText(labelText);
		return attractionSettingToggleUI.GetComponent<RectTransform>();
	}

	public void setValue(bool value)
	{
		if (this.value != value)
		{
			this.value = value;
			if (OnValueChanged != null)
			{
				OnValueChanged();
			}
		}
	}
}
