/*
 * Turns game values into display strings: numbers, money, times, dates, ratings and measurements,
 * plus key-binding tokens embedded in text. Every unit conversion reads
 * Settings.Instance.unitSystem when called, so a convert call and its matching get*Unit call agree
 * only while that setting stays the same between them. Each rating formatter joins a number scaled
 * by formatNumber with a tier word from the matching get*RatingTier method. Text goes through
 * I18N, so callers get translated words and plural forms.
 */
using System;
using System.Globalization;
using UnityEngine;

public abstract class TextUtility
{
	/// <summary>
	/// The "N" format uses the current culture's group and decimal separators, so 1234.5f with 2
	/// decimals becomes "1,234.50" under an English culture.
	/// </summary>
	public static string formatNumber(float number, int decimals = 2)
	{
		return number.ToString("N" + decimals);
	}

	public static string formatNumber(double number, int decimals = 2)
	{
		return number.ToString("N" + decimals);
	}

	public static string formatNumber(long number)
	{
		return number.ToString("N0");
	}

	/// <summary>
	/// Scales a fraction to percent before formatting: 0.256 with 0 decimals becomes "26%".
	/// </summary>
	public static string formatPercentage(float value, int decimals = 0)
	{
		return formatNumber(value * 100f, decimals) + "%";
	}

	/// <summary>
	/// Shows a height as a whole number plus the nearest eighth. Subtracting 1/16 from the fraction
	/// makes each branch cover an eighth centred on its symbol: for 3.2 the fraction 0.2 becomes
	/// 0.1375, which falls in the ¼ band and gives "3 ¼".
	/// </summary>
	public static string formatHeightmark(float height)
	{
		float wholeHeight = Mathf.FloorToInt(height);
		float fraction = height - wholeHeight;
		fraction -= 0.0625f;

		char c = '?' ;
		// Fractions under 1/16 drop to the whole number. Fractions of 15/16 or more reach the
		// final else branch and round up to the next integer instead of showing a symbol.
		if (fraction < 0f)
		{
			return wholeHeight.ToString();
		}
		else if (fraction < 0.125f)
		{
			c = '⅛';
		}
		else if (fraction < 0.25f)
		{
			c = '¼';
		}
		else if (fraction < 0.375f)
		{
			c = '⅜';
		}
		else if (fraction < 0.5f)
		{
			c = '½';
		}
		else if (fraction < 0.625f)
		{
			c = '⅝';
		}
		else if (fraction < 0.75f)
		{
			c = '¾';
		}
		else if (fraction < 0.875f)
		{
			c = '⅞';
		}
		else
		{
			return Mathf.RoundToInt(height).ToString();
		}

		return wholeHeight + " " + c;
	}

	public static string formatPrice(float money)
	{
		// Whole amounts drop their cents. 4.001 rounds to 4.00 at cent precision, which matches
		// its whole rounding of 4, so it is shown with C0. 4.30 does not match 4, so it keeps its
		// cents through formatMoney.
		if (Mathf.Round(money * 100f) / 100f == Mathf.Round(money))
		{
			return money.ToString("C0", GameController.currencyFormat);
		}
		return formatMoney(money);
	}

	public static string formatMoney(float money)
	{
		return money.ToString("C", GameController.currencyFormat);
	}

	public static string formatMoney(double money)
	{
		return money.ToString("C", GameController.currencyFormat);
	}

	public static string formatTemperature(float temperature)
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{

			// Converts the Celsius input to Fahrenheit; both branches round to whole degrees.
			return (temperature * 1.8f + 32f).ToString("F0") + "°F";
		}
		return temperature.ToString("F0") + "°C";
	}

	public static string formatTime(int seconds)
	{
		// Hours is only the hour component of the TimeSpan, so whole days are not shown: 90000
		// seconds gives "01:00:00".
		TimeSpan timeSpan = TimeSpan.FromSeconds((double)seconds);
		return string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
	}

	public static string formatTime(float milliseconds)
	{
		// The input is multiplied by 1000 and rounded to whole milliseconds, so 1.5 becomes 1500
		// ms and shows as "00:00:01:500". D2 only pads, so the milliseconds field can take three
		// digits.
		TimeSpan timeSpan = TimeSpan.FromMilliseconds((double)Mathf.RoundToInt(milliseconds * 1000f));
		return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", new object[]
		{
			timeSpan.Hours,
			timeSpan.Minutes,
			timeSpan.Seconds,
			timeSpan.Milliseconds
		});
	}

	public static string formatTimeMinutes(int seconds)
	{
		TimeSpan timeSpan = TimeSpan.FromSeconds((double)seconds);
		// Hours are dropped here as well, so 3700 seconds shows as "01:40".
		return string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
	}

	public static string formatTimeSeconds(float seconds)
	{
		// The rounded count chooses the singular or plural text passed to I18N, while the shown
		// number keeps two decimals: 1.2 uses the count 1 and shows "1.20".
		return I18N.GetPluralString("{0} second", "{0} seconds", Mathf.RoundToInt(seconds), new object[]
		{
			seconds.ToString("F2")
		});
	}

	public static string formatDate(int time)
	{
		return I18N.GetString("{0}, Year {1}", new object[]
		{
			Calendar.getMonthName(Calendar.getMonth(time)),
			Calendar.getYear(time)
		});
	}

	public static string formatDateShort(int month, int year)
	{
		return I18N.GetParticularString("ShortDateFormat", "{0} {1}", new object[]
		{
			Calendar.getMonthName(month),
			year
		});
	}

	public static string formatTimespan(int time, bool standalone = true)
	{
		// Time is counted as 3600 units a year, 300 a month and 75 a week. Years are rounded, not
		// floored, so the remainder can go negative. 5500 rounds to 2 years and leaves -1700, so
		// only "2 years" is shown. 4000 gives 1 year with 400 left over, shown as "1 year, 1
		// month".
		if (time >= 3600)
		{
			int years = Mathf.RoundToInt(time / 3600f);
			time -= years * 300 * 12;
			if (time > 300)
			{
				return I18N.GetPluralString("{0} year", "{0} years", years) + ", " + I18N.GetPluralString("{0} month", "{0} months", Mathf.RoundToInt(time / 300f));
			}
			return I18N.GetPluralString("{0} year", "{0} years", years);
		}
		else if (time >= 300)
		{
			return I18N.GetPluralString("{0} month", "{0} months", Mathf.RoundToInt(time / 300f));
		}
		else if (time >= 75)
		{
			return I18N.GetPluralString("{0} week", "{0} weeks", (int)((float)time / 75f));
		}
		else
		{
			// Under 75 units no count is given. When standalone is true the capitalised text is
			// used for display on its own; otherwise the lower-case text is used inside a
			// sentence.
			if (standalone)
			{
				return I18N.GetString("Few days");
			}
			return I18N.GetString("a few days");
		}
	}

	public static string getExcitementRatingTier(float ratingValue)
	{
		// Thresholds are checked from the top and the first one reached wins: 0.62 fails 0.95 and
		// 0.75, then passes 0.6 and returns "Very high".
		if (ratingValue >= 0.95f)
		{
			return I18N.GetString("Ultra extreme");
		}
		if (ratingValue >= 0.75f)
		{
			return I18N.GetString("Extreme");
		}
		if (ratingValue >= 0.6f)
		{
			return I18N.GetString("Very high");
		}
		if (ratingValue >= 0.45f)
		{
			return I18N.GetString("High");
		}
		if (ratingValue >= 0.3f)
		{
			return I18N.GetString("Medium");
		}
		if (ratingValue >= 0.15f)
		{
			return I18N.GetString("Low");
		}
		return I18N.GetString("Very low");
	}

	public static string getIntensityRatingTier(float ratingValue)
	{
		// Intensity uses a wider scale than excitement, with its top tier starting at 1.3.
		if (ratingValue >= 1.3f)
		{
			return I18N.GetString("Ultra extreme");
		}
		if (ratingValue >= 1f)
		{
			return I18N.GetString("Extreme");
		}
		if (ratingValue >= 0.8f)
		{
			return I18N.GetString("Very high");
		}
		if (ratingValue >= 0.6f)
		{
			return I18N.GetString("High");
		}
		if (ratingValue >= 0.3f)
		{
			return I18N.GetString("Medium");
		}
		return I18N.GetString("Low");
	}

	public static string getNauseaRatingTier(float ratingValue)
	{
		if (ratingValue >= 0.9f)
		{
			return I18N.GetString("Ultra extreme");
		}
		if (ratingValue >= 0.75f)
		{
			return I18N.GetString("Extreme");
		}
		if (ratingValue >= 0.6f)
		{
			return I18N.GetString("Very high");
		}
		if (ratingValue >= 0.45f)
		{
			return I18N.GetString("High");
		}
		if (ratingValue >= 0.3f)
		{
			return I18N.GetString("Medium");
		}
		if (ratingValue >= 0.15f)
		{
			return I18N.GetString("Low");
		}
		return I18N.GetString("Very low");
	}

	public static string getSceneryRatingTier(float ratingValue)
	{
		if (ratingValue >= 0.9f)
		{
			return I18N.GetString("Amazing");
		}
		if (ratingValue >= 0.6f)
		{
			return I18N.GetString("High");
		}
		if (ratingValue >= 0.3f)
		{
			return I18N.GetString("Medium");
		}
		if (ratingValue >= 0.1f)
		{
			return I18N.GetString("Low");
		}

		// Only values below 0.1 reach this check, so negative values are "Bad" and values from 0
		// up to 0.1 are "Very low".
		if (ratingValue < 0f)
		{
			return I18N.GetString("Bad");
		}

		return I18N.GetString("Very low");
	}

	public static string formatExcitementRating(float ratingValue)
	{
		// The number is the rating times 100 with one decimal, so 0.623 reads "62.3 (Very high)".
		return I18N.GetString("{0} ({1})", new object[]
		{
			TextUtility.formatNumber(ratingValue * 100f, 1),
			TextUtility.getExcitementRatingTier(ratingValue)
		});
	}

	public static string formatIntensityRating(float ratingValue, bool colorized = false)
	{
		string ratingTier = getIntensityRatingTier(ratingValue);
		// Highlighting needs strictly more than 1, so exactly 1.0 reads "Extreme" but is not
		// coloured. The rich-text tags wrap only the tier word, not the number.
		if (colorized && ratingValue > 1f)
		{
			ratingTier = "<color=#ff0000><b>" + ratingTier + "</b></color>";
		}
		return I18N.GetString("{0} ({1})", new object[]
		{
			formatNumber(ratingValue * 100f, 1),
			ratingTier
		});
	}

	public static string formatNauseaRating(float ratingValue, bool colorized = false)
	{
		string ratingTier = getNauseaRatingTier(ratingValue);
		// Works like intensity, but highlighting starts above 0.75. That is also where the Extreme
		// tier begins, so 0.75 itself stays plain.
		if (colorized && ratingValue > 0.75f)
		{
			ratingTier = "<color=#ff0000><b>" + ratingTier + "</b></color>";
		}
		return I18N.GetString("{0} ({1})", new object[]
		{
			formatNumber(ratingValue * 100f, 1),
			ratingTier
		});
	}

	public static float convertToDisplayVelocity(float velocityMS)
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{
			// Metres per second times 3.6 gives km/h, and dividing that by 1.609344 gives mph: 10
			// m/s is 36 km/h, or about 22.37 mph.
			return velocityMS * 3.6f * 1f / 1.609344f;
		}
		return velocityMS * 3.6f;
	}

	public static float convertFromDisplayVelocity(float displayVelocity)
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{
			// Reverses convertToDisplayVelocity; 0.2777778 is 1/3.6, which undoes the km/h step.
			return displayVelocity * 0.2777778f * 1.609344f;
		}
		return displayVelocity * 0.2777778f;
	}

	public static string getVelocityUnit()
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{
			return "mph";
		}
		return "km/h";
	}

	public static float convertToDisplayDistance(float distanceMeters)
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{
			// Divides by 0.3048006 metres per foot; the area conversion divides by the square of
			// the same factor.
			return distanceMeters * 1f / 0.3048006f;
		}
		return distanceMeters;
	}

	public static string getDistanceUnit()
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{
			return "ft";
		}
		return "m";
	}

	public static float convertToDisplayArea(float areaSquareMeters)
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{
			return areaSquareMeters * 1f / (0.3048006f * 0.3048006f);
		}
		return areaSquareMeters;
	}

	public static string getAreaUnit()
	{
		Settings.UnitSystem unitSystem = Settings.Instance.unitSystem;
		if (unitSystem == Settings.UnitSystem.IMPERIAL)
		{
			return "ft²";
		}
		return "m²";
	}

	public static string formatVelocityValue(float velocity, int decimals = 2)
	{
		// The result is always positive. The "#.00" pattern uses the invariant culture, so the
		// separator is always '.' and values under 1 get no leading zero: a display speed of 0.5
		// with 2 decimals gives ".50".
		return Mathf.Abs(convertToDisplayVelocity(velocity)).ToString("#." + new string('0', decimals), CultureInfo.InvariantCulture);
	}

	public static string formatVelocity(float velocity, int decimals = 2)
	{
		return formatVelocityValue(velocity, decimals) + ' ' + getVelocityUnit();
	}

	public static string formatDistance(float distanceInMeters)
	{
		// Unlike formatVelocityValue, F2 here follows the current culture's decimal separator and
		// keeps a negative sign.
		return convertToDisplayDistance(distanceInMeters).ToString("F2") + ' ' + getDistanceUnit();
	}

	public static string formatArea(float areaInSqMeters)
	{
		return convertToDisplayArea(areaInSqMeters).ToString("F2") + ' ' + getAreaUnit();
	}

	public static float parseVelocity(string velocity)
	{
		float result;
		// If parsing fails, result is 0, so text that cannot be parsed converts to a speed of 0.
		float.TryParse(velocity, out result);
		return convertFromDisplayVelocity(result);
	}

	public static string formatGs(float g)
	{
		return g.ToString("F2") + " G";
	}

	public static string replaceKeyTokens(string str)
	{
		// Replaces each [[identifier]] with the bold name of that binding's default key. A token
		// with a space before its closing ]] is left as it is, and so is one whose identifier has
		// no key mapping; the scan then continues from that token's ]]. A [[ with no closing ]]
		// ends the scan.
		int tokenEnd = 0;
		while (true)
		{
			int tokenStart = str.IndexOf("[[", tokenEnd, StringComparison.Ordinal);
			if (tokenStart < 0)
			{
				break;
			}
			int spaceIndex = str.IndexOf(' ', tokenStart);
			tokenEnd = str.IndexOf("]]", tokenStart, StringComparison.Ordinal);
			if (tokenEnd < 0)
			{
				break;
			}
			if (spaceIndex <= tokenStart || spaceIndex >= tokenEnd)
			{
				string keyIdentifier = str.Substring(tokenStart + 2, tokenEnd - tokenStart - 2);
				KeyMapping keyMapping = InputManager.Instance.getKeyMapping(keyIdentifier);
				if (keyMapping != null)
				{
					string keyName = InputManager.getKeyCodeName(keyMapping.defaultKeyCode);
					keyName = "<b>" + keyName + "</b>";
					// Replace swaps every copy of the same token at once. The scan then restarts
					// from the beginning because the string's length and positions have changed.
					str = str.Replace("[[" + keyIdentifier + "]]", keyName);
					tokenEnd = 0;
				}
			}
		}
		return str;
	}
}
