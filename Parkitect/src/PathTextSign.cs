/*
 * A path attachment that shows scrolling text and records which guest and staff groups may not
 * pass. Each setter stores its value and refreshes the display: text goes to the ScrollingSignText
 * found among the children in Awake, and any no-entry flag turns the text red, white otherwise.
 * eventStart pushes the stored text and color to the display, and a sign built fresh rather than
 * loaded opens its edit window.
 */
using UnityEngine;
using System.Collections.Generic;
using Parkitect.UI;

public class PathTextSign : PathAttachment {

    [System.NonSerialized]
    public bool canChangeText = true;

    [Serialized]
    public string text {
        get; private set;
    }

    [Serialized]
    public bool isNoEntryForGuests {
        get; private set;
    }

    [Serialized]
    public bool isNoEntryForJanitors {
        get; private set;
    }

    [Serialized]
    public bool isNoEntryForHaulers {
        get; private set;
    }

    [Serialized]
    public bool isNoEntryForMechanics {
        get; private set;
    }

    [Serialized]
    public bool isNoEntryForSecurity {
        get; private set;
    }

    [Serialized]
    public bool isNoEntryForEntertainers {
        get; private set;
    }

    protected ScrollingSignText scrollingSignText;

	protected override void Awake() {
		base.Awake();

		scrollingSignText = GetComponentInChildren<ScrollingSignText>();
	}

	public override void eventStart() {
		base.eventStart();

		updateSignText();
		updateSignColor();
	}

	public override int getFacingDirection() {
		// always towards the players
		return -1;
	}

    public void setText(string text) {
	    // Setting the same text again skips the display update.
	    if (this.text == text)
	        return;

		this.text = text;
        updateSignText();
    }

    public void setTextColor(Color color) {
        scrollingSignText.setTextColor(color);
    }

    public override void onBuild() {
        base.onBuild();

        // Loaded signs skip the edit window; only newly placed ones open it.
        if (!isDeserialized)
            onOpenInfoWindow();
    }

    public override void onOpenInfoWindow() {
        if(!canChangeText)
            return;

        var window = UIWindowsController.Instance.spawnWindowFromPrefab<PathTextSignInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.pathTextSignInfoWindowGO, this);
        window.setObject(this);
    }

    void updateSignText() {
        scrollingSignText.setText(text);
    }

    void updateSignColor() {
        // Red when any one of the six groups is barred, white only when all may enter.
        if (isNoEntryForGuests
            || isNoEntryForJanitors
            || isNoEntryForHaulers
            || isNoEntryForMechanics
            || isNoEntryForSecurity
            || isNoEntryForEntertainers) {
            setTextColor(Color.red);
        }
        else {
            setTextColor(Color.white);
        }
    }

    public void setIsNoEntryForGuests(bool isNoEntryForGuests)
    {
		this.isNoEntryForGuests = isNoEntryForGuests;
        updateSignColor();
    }

    public void setIsNoEntryForJanitors(bool noEntry)
    {
        isNoEntryForJanitors = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForHaulers(bool noEntry)
    {
        isNoEntryForHaulers = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForMechanics(bool noEntry)
    {
        isNoEntryForMechanics = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForSecurity(bool noEntry)
    {
        isNoEntryForSecurity = noEntry;
        updateSignColor();
    }

    public void setIsNoEntryForEntertainers(bool noEntry)
    {
        isNoEntryForEntertainers = noEntry;
        updateSignColor();
    }

    public override bool isVandalizable() {
        // With this false, the inherited canBeVandalized always returns false for signs.
        return false;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);
        
		// When the save header reports a version below 23 and the data has the combined
		// isNoEntryForEmployees key, its value is copied into all five staff flags; the guest flag
		// is not touched.
		if (context.header.savegameVersion < 23 && values.ContainsKey("isNoEntryForEmployees")) {
            var noEntryForEmployees= (bool)values["isNoEntryForEmployees"];
            isNoEntryForJanitors = noEntryForEmployees;
            isNoEntryForHaulers = noEntryForEmployees;
            isNoEntryForMechanics = noEntryForEmployees;
            isNoEntryForSecurity = noEntryForEmployees;
            isNoEntryForEntertainers = noEntryForEmployees;
        }
    }
}
