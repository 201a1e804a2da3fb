/*
 * Drives the text and colour of an automatic queue sign from its attraction and follows that
 * attraction's events until destroyed.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour which controls the text of an automatically created queue sign.
/// </summary>
public class QueueSignController : MonoBehaviour
{
	PathTextSign pathTextSign;
	Attraction attraction;

	void Awake()
	{
		// Awake requires a PathTextSign on this object or a child; the player cannot edit its
		// text.
		pathTextSign = GetComponentInChildren<PathTextSign>();
		pathTextSign.canChangeText = false;

		var customColors = pathTextSign.GetComponent<CustomColors>();
		if (customColors != null)
		{
			//custom colors would change the color of the sign, this is a hacky way to prevent it
			customColors.canDrawColor = false;
		}
	}

	void Start()
	{
		updateSignText();
	}

	void OnDestroy()
	{
		removeListeners();
	}

	void removeListeners()
	{
		// Compares the plain reference, bypassing any overloaded == on the attraction type, so
		// handlers are still removed whenever one was registered.
		if ((object)attraction == null)
			return;

		attraction.OnCustomizedNameChanged -= updateSignText;
		attraction.OnStateChanged.mainThreadEvent -= onAttractionStateChanged;
		attraction.OnConditionChanged.mainThreadEvent -= updateSignText;
	}

	public void setAttraction(Attraction attraction)
	{
		// spawnQueueSign calls this on every refresh, so old handlers are removed first to keep
		// them from stacking.
		removeListeners();
		this.attraction = attraction;
		attraction.OnCustomizedNameChanged += updateSignText;
		attraction.OnStateChanged.mainThreadEvent += onAttractionStateChanged;
		attraction.OnConditionChanged.mainThreadEvent += updateSignText;
	}

	void onAttractionStateChanged(Attraction.State previousState)
	{
		updateSignText();
	}

	void updateSignText()
	{
		if (attraction == null)
			return;

		// Broken takes precedence over testing, then closed. Only a running attraction shows its
		// own name in white.
		if (attraction.isBroken())
		{
			pathTextSign.setTextColor(ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad);
			pathTextSign.setText(I18N.GetString("Broken"));
		}
		else if (attraction.state == Attraction.State.TESTING)
		{
			pathTextSign.setTextColor(ScriptableSingleton<UIAssetManager>.Instance.colorStatusAttention);
			pathTextSign.setText(I18N.GetString("Testing"));
		}
		else if (attraction.state == Attraction.State.CLOSED)
		{
			pathTextSign.setTextColor(ScriptableSingleton<UIAssetManager>.Instance.colorStatusBad);
			pathTextSign.setText(I18N.GetString("Closed"));
		}
		else
		{
			pathTextSign.setText(attraction.getCustomizedName());
			pathTextSign.setTextColor(Color.white);
		}
	}
}
