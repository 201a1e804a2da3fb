/*
 * Supplies the user-facing text for build errors, guest thoughts, weather popularity hints and
 * stat descriptions through static members that callers read by name or look up by enum or string
 * key. Translatable text is passed to I18N.GetString on every read and never cached, so each read
 * returns whatever that call gives at that moment. The weather icon properties return fixed sprite
 * markup and skip I18N entirely. The parameterized methods hand their values to I18N.GetString to
 * fill the {0} placeholder in the template, and getHoldGoalsToWinString also reads live scenario
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class GlobalStrings
{
    /// <summary>
    /// Being protected on an abstract class, this constructor can only run for a subclass, and
    /// every member here is static anyway.
    /// </summary>
    protected GlobalStrings()
    {
    }

    public static string TRACKBUILDER_CANT_BUILD_ON_SLOPES
    {
        get { return I18N.GetString("Can't build on slopes"); }
    }

    public static string TRACKBUILDER_CANT_BUILD_ON_STEEP_SLOPES
    {
        get { return I18N.GetString("Can't build on steep slopes"); }
    }

    public static string TRACKBUILDER_CAN_ONLY_BUILD_ON_STEEP_DOWNWARD_SLOPES
    {
        get { return I18N.GetString("Can only be built on steep downward slopes"); }
    }

    public static string TRACKBUILDER_CAN_ONLY_BUILD_ON_DOWNWARD_SLOPES
    {
        get { return I18N.GetString("Can only be built on downward slopes"); }
    }

    public static string TRACKBUILDER_CANT_BUILD_ON_SLOPE_TRANSITIONS
    {
        get { return I18N.GetString("Can't build on slope transitions"); }
    }

    public static string TRACKBUILDER_CANT_BUILD_VERTICAL
    {
        get { return I18N.GetString("Can't build vertical"); }
    }

    public static string TRACKBUILDER_CANT_BUILD_DIAGONALLY
    {
        get { return I18N.GetString("Can't build diagonally"); }
    }

    public static string TRACKBUILDER_CANT_BUILD_CURVED
    {
        get { return I18N.GetString("Can't build curved"); }
    }

    public static string TRACKBUILDER_CANT_BUILD_BANKED
    {
        get { return I18N.GetString("Can't build banked"); }
    }

    public static string NO_BUILDING_RIGHTS_FOR_LOCATION
    {
        get { return I18N.GetString("The park does not own building rights for this location."); }
    }

    public static string OBJECT_CANT_REMOVE
    {
        get { return I18N.GetString("This can't be removed."); }
    }

    public static string OBJECT_MUST_PLACE_ON_WATER
    {
        get { return I18N.GetString("This must be placed on water."); }
    }

    public static string ATTRACTION_MAKE_SURE_MECHANICS_CAN_REACH_EXIT
    {
        get { return I18N.GetString("Make sure that there are Mechanics who can reach the rides exit."); }
    }

    public static string NOT_RESEARCHED
    {
        get { return I18N.GetString("Not researched."); }
    }

    public static string POPULARITY_INCREASE_HIGH_TEMPERATURES
    {
        get { return I18N.GetString("Increased popularity during high temperatures"); }
    }

    public static string POPULARITY_INCREASE_LOW_TEMPERATURES
    {
        get { return I18N.GetString("Increased popularity during low temperatures"); }
    }

    public static string POPULARITY_INCREASE_RAIN
    {
        get { return I18N.GetString("Increased popularity during rain"); }
    }

    public static string POPULARITY_ICON_HIGH_TEMPERATURE
    {
        // Returned verbatim without I18N, so this sprite markup is identical in every language and
        // is meant to sit next to the translated popularity text.
        get { return "<sprite=\"ui_weather_sunny\" name=\"ui_weather_sunny\">"; }
    }

    public static string POPULARITY_ICON_LOW_TEMPERATURE
    {
        get { return "<sprite=\"ui_weather_snowflake\" name=\"ui_weather_snowflake\">"; }
    }

    public static string POPULARITY_ICON_RAIN
    {
        get { return "<sprite=\"ui_weather_raindrop\" name=\"ui_weather_raindrop\">"; }
    }

    public static string SCENIC_RIDE_EXPLANATION
    {
        get { return I18N.GetString("Guests will look for fun things to do while riding scenic rides."); }
    }

    public static string NOT_ENOUGH_MONEY
    {
        get { return I18N.GetString("You don't have enough money."); }
    }

    public static string LOCATION_OCCUPIED
    {
        get { return I18N.GetString("This location is already occupied."); }
    }

    /// <summary>
    /// targetName is placed into the {0} slot as given, so a null or untranslated name reaches the
    /// template unchanged.
    /// </summary>
    public static string getCantReachString(string targetName)
    {
        return I18N.GetString("I can't get to {0}!", new object[] {targetName});
    }

    /// <summary>
    /// The int is boxed into the argument array; for existingCount 3, the template receives 3 as
    /// the value for its {0} placeholder.
    /// </summary>
    public static string getExistingCountInParkString(int existingCount)
    {
        return I18N.GetString("Already {0}x in this park.", new object[] {existingCount});
    }

    public static string PERSON_THOUGHT_FEELING_SICK
    {
        get { return I18N.GetString("I'm feeling sick..."); }
    }

    /// <summary>
    /// Walks GameController.Instance.park.scenario.goals at call time, so it can only be called
    /// once a park with a scenario and goals is loaded; otherwise the chain throws.
    /// </summary>
    public static string getHoldGoalsToWinString()
    {
        // The remaining time is turned into text by TextUtility.formatTimespan before it is passed
        // as the placeholder value.
        return I18N.GetString("Hold the goals at 100% completion for {0} to win.",
            new object[] {TextUtility.formatTimespan(GameController.Instance.park.scenario.goals.timeLeft, false)});
    }

    public static string IO_WRITING_FILE_FAILED
    {
        get { return I18N.GetString("There was a problem with writing the file."); }
    }

    /// <summary>
    /// Maps a GlobalText value to its description; each listed case returns immediately.
    /// </summary>
    public static string getGlobalText(GlobalText globalText)
    {
        switch (globalText)
        {
            case GlobalText.DESCRIPTION_HAPPINESS:
                return I18N.GetString(
                    "Making guests happy is the goal of a theme park. Happy guests will stay longer and are generally more easy to deal with.");
            case GlobalText.DESCRIPTION_TIREDNESS:
                return I18N.GetString(
                    "People get tired after a while and your park should provide enough benches for them to take a rest. Tired guests walk slowly and might leave your park eventually.");
            case GlobalText.DESCRIPTION_HUNGER:
                return I18N.GetString("Hungry guests might get angry and leave your park.");
            case GlobalText.DESCRIPTION_THIRST:
                return I18N.GetString(
                    "Thirsty guests might get angry and leave your park. How quickly guests get thirsty and what kinds of drinks they prefer depends on the climate.");
            case GlobalText.DESCRIPTION_TOILET:
                return I18N.GetString(
                    "You don't <i>have</i> to provide toilets, but it's probably for the best if you do.");
            case GlobalText.DESCRIPTION_NAUSEA:
                return I18N.GetString(
                    "Not everyone can handle crazy rides and some guests might get sick. Provide some benches or First Aid Rooms for guests to recover, or strategically place trash bins to prevent a bigger accident.");
            case GlobalText.DESCRIPTION_IMMERSION:
                return I18N.GetString(
                    "Guests don't want to see park utility buildings and enjoy being in nicely decorated parks. The more immersed they are the easier it is to keep them happy and the longer they will stay in the park.");
        }

        // Reached for GlobalText.None and any value without a case, such as an out-of-range cast
        // integer, so callers get an empty string rather than an exception.
        return string.Empty;
    }

    /// <summary>
    /// Keyed by plain strings rather than GlobalText, so a caller's key must match one of these
    /// four literals exactly.
    /// </summary>
    public static Dictionary<string, string> tooltips
    {
        get
        {
            // A new dictionary is built and four GetString calls are made on every access, so
            // edits by one caller never leak to another, but callers reading several keys should
            // keep one instance.
            return new Dictionary<string, string>()
            {
                {
                    "DESCRIPTION_EXCITEMENT",
                    I18N.GetString(
                        "Exciting rides attract more guests and can charge a higher entrance fee. A varied ride design is important, and decorations help too.")
                },
                {
                    "DESCRIPTION_INTENSITY",
                    I18N.GetString(
                        "Some guests like intense elements such as high G forces, tall drops and inversions - some don't. Their preferences can change slightly as they spend time in the park.")
                },
                {
                    "DESCRIPTION_NAUSEA",
                    I18N.GetString(
                        "Some guests are more tolerant to this than others, but too much spinning or abrupt direction changes increase the chance that the Janitors have to clean up some messes...")
                },
                {"DESCRIPTION_DECORATION", I18N.GetString("Decorating the queue and ride itself makes it more exciting.")}
            };
        }
    }

    /// <summary>
    /// Only getGlobalText consumes this enum; a member added here returns an empty string until a
    /// matching case is added there.
    /// </summary>
    public enum GlobalText
    {
        /// <summary>
        /// Has no case in getGlobalText, so it serves as the value that produces the empty string.
        /// </summary>
        None,
        DESCRIPTION_HAPPINESS,
        DESCRIPTION_TIREDNESS,
        DESCRIPTION_HUNGER,
        DESCRIPTION_THIRST,
        DESCRIPTION_TOILET,
        /// <summary>
        /// Not the same as the DESCRIPTION_NAUSEA tooltip key: this entry yields the guest-sickness
        /// text, while the tooltip key yields the ride-rating text.
        /// </summary>
        DESCRIPTION_NAUSEA,
        DESCRIPTION_IMMERSION
    }
}
