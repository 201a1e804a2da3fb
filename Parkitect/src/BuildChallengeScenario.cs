/*
 * Holds the limits of a build challenge and checks them against the current park. The scenery
 * budget sums the real price of non-preview deco, and the theme limit counts distinct non-Generic
 * theme tags. The drop and intensity rules pass if any tracked ride meets them. canSubmit runs the
 * checks in a fixed order and returns the first failing message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildChallengeScenario : Scenario {

	[Serialized] public string buildChallengeName;

	[Serialized] public bool hasSceneryBudgetLimit = false;
	[Serialized] public int sceneryBudgetLimit = 0;
	/// <summary>
	/// A value of 0 turns the theme limit off, as rideMinDropHeight and rideMinIntensity at 0 or
	/// below turn off their checks.
	/// </summary>
	[Serialized] public int sceneryThemeCountLimit = 0;

	[Serialized] public int rideMinDropHeight = 0;
	[Serialized] public float rideMinIntensity = 0;
	[Serialized] public float rideMaxIntensity = 0;


	public float calculateUsedSceneryBudget() {

		float cost = 0;
		foreach ( SerializedMonoBehaviour smb in GameController.Instance.getSerializedObjects() ) {
			if ( smb is Deco && !( (Deco)smb ).isPreview ) {
				cost += ( (Deco)smb ).getRealPrice();
			}
		}

		return cost;
	}


	public bool getThemeCountRequirementFulfilled(out string statusMessage) {

		if ( sceneryThemeCountLimit == 0 ) {
			statusMessage = string.Empty;
			return true;
		}

		HashSet<string> themeTags = new HashSet<string>();
		foreach ( SerializedMonoBehaviour smb in GameController.Instance.getSerializedObjects() ) {
			// Generic deco never counts, and the set folds duplicates, so a limit of 1 allows
			// Generic plus one other theme.
			if ( smb is Deco && !( (Deco)smb ).isPreview && ( (Deco)smb ).themeTag != "Generic" ) {
				themeTags.Add( ( (Deco)smb ).themeTag );
			}
		}

		string themesString = I18N.GetString( "None" );
		if ( themeTags.Count > 0 ) {
			List<string> themeStrings = new List<string>();
			foreach ( string themeTag in themeTags ) {
				ThemeContainer theme = AssetManager.Instance.getTheme( themeTag );
				// Tags with no matching theme are missing from the text but still count toward the
				// limit.
				if ( theme != null ) {
					themeStrings.Add( I18N.GetString( theme.displayName ) );
				}
			}
			themesString = string.Join( ", ", themeStrings );
		}

		statusMessage = I18N.GetString( "You can only use scenery from the Generic theme and {0} more theme.\nCurrently used: {1}", sceneryThemeCountLimit, themesString );

		return themeTags.Count <= sceneryThemeCountLimit;
	}

	public bool getRideMinDropHeightRequirementFulfilled() {

		if ( rideMinDropHeight <= 0 )
			return true;

		foreach ( Attraction attraction in GameController.Instance.park.getAttractions() ) {
			// biggestDrop is scaled by 1/3 into the units of rideMinDropHeight, with 0.1 of
			// tolerance: a drop of 29.8 gives 9.93, which passes a limit of 10.
			if ( attraction is TrackedRide && ( (TrackedRide)attraction ).stats.biggestDrop * ( 1f / 3f ) - rideMinDropHeight >= -0.1f ) {
				return true;
			}
		}
		return false;
	}

	public bool getRideIntensityRequirementFulfilled() {

		if ( rideMinIntensity <= 0 )
			return true;

		foreach ( Attraction attraction in GameController.Instance.park.getAttractions() ) {
			// Both ends are inclusive within 0.001; the maximum is only checked when the minimum
			// is above 0.
			if ( attraction is TrackedRide && ( (TrackedRide)attraction ).getIntensityRating() - rideMinIntensity >= -0.001f && ( (TrackedRide)attraction ).getIntensityRating() - rideMaxIntensity <= 0.001f ) {
				return true;
			}
		}
		return false;
	}

	public string getRideMinDropHeightRequirementText() {
		// The required height is shown both as a distance, three times the unit value, and in raw
		// units.
		return I18N.GetString( "There needs to be a ride with a biggest drop height of at least {0} ({1} units)", TextUtility.formatDistance( rideMinDropHeight * 3f ), rideMinDropHeight );
	}

	public string getRideIntensityRequirementText() {
		return I18N.GetString( "There needs to be a ride with an intensity between {0} and {1}", TextUtility.formatIntensityRating( rideMinIntensity, false ), TextUtility.formatIntensityRating( rideMaxIntensity, false ) );
	}

	public bool canSubmit(out string errorMessage) {

		errorMessage = string.Empty;

		// The budget check comes first, then themes, drop height and intensity; only the first
		// failure's message is returned.
		if ( hasSceneryBudgetLimit && calculateUsedSceneryBudget() > sceneryBudgetLimit ) {
			errorMessage = I18N.GetString( "You're above the scenery budget limit! Remove some scenery." );
			return false;
		}

		if ( sceneryThemeCountLimit != 0 ) {
			string message = null;
			if ( !getThemeCountRequirementFulfilled( out message ) ) {
				errorMessage = message;
				return false;
			}
		}

		if ( rideMinDropHeight > 0 && !getRideMinDropHeightRequirementFulfilled() ) {
			errorMessage = getRideMinDropHeightRequirementText();
			return false;
		}

		if ( rideMinIntensity > 0 && !getRideIntensityRequirementFulfilled() ) {
			errorMessage = getRideIntensityRequirementText();
			return false;
		}

		return true;
	}
}
