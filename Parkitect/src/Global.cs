/// <summary>
/// Game-wide switches and tuning values. Most can be changed at runtime from the debug settings menu.
/// </summary>
public static class Global
{
    // Building
    public static bool CAN_BUILD_OUTSIDE_PARKBOUNDS = false;
    /// <summary>
    /// Off by default, like the other switches that lift a game rule; the debug settings menu can
    /// turn them on at runtime.
    /// </summary>
    public static bool NO_TRACKBUILDER_RESTRICTIONS = false;

    // Rendering and debugging
    public static bool USE_RUNTIME_BATCHER = true;
    public static bool CULL_ONSCREEN = true;
    public static bool DRAW_COORDS_AT_MOUSE = false;
    public static bool RIDE_LIGHTS_ENABLED = true;

    // Controls
    public static bool CONTROL_ZOOM_UNLOCKED = false;

    // People
    public static bool PERSON_SPAWN = true;
    public static float PERSON_SPAWN_DELAY = 1f;
    public static bool PERSON_FOOTPRINTS_ENABLED = true;
    public static bool PERSON_HEADLOOK_ENABLED = true;
    public static bool PERSON_USE_BAKED_ANIMATIONS = true;
    public static bool PERSON_FORCE_BAKED_ANIMATIONS = false;
    public static bool GUESTS_LIKE_EVERY_RIDE = false;

    // multiplicators of how fast the needs of people change and how fast they walk
    public static float PERSON_HAPPINESS_MULTIPLICATOR = 1f;
    public static float PERSON_NAUSEA_MULTIPLICATOR = 1f;
    public static float PERSON_TIREDNESS_MULTIPLICATOR = 1f;
    public static float PERSON_HUNGER_MULTIPLICATOR = 1f;
    public static float PERSON_THIRST_MULTIPLICATOR = 1f;
    /// <summary>
    /// As with the needs above, 1 leaves the rate unchanged.
    /// </summary>
    public static float PERSON_SPEED_MULTIPLICATOR = 1f;

    // how long guests queue for an attraction before giving up, in park seconds
    public static float PERSON_MAX_QUEUE_WAIT_TIME = 600f;
    /// <summary>
    /// Together with the maximum above this forms a range of 120 to 600 park seconds; keep the
    /// minimum no greater than the maximum.
    /// </summary>
    public static float PERSON_MIN_QUEUE_WAIT_TIME = 120f;

    // Shops
    public static float SHOP_PRODUCTS_SOLD_UNTIL_DIRTY = 100f;
    // a shop orders an ingredient when (with what is on its way) it has it left for fewer than this many products...
    public static float SHOP_ORDER_AT_STOCK_LEFT = 10f;
    // ...and a crate then brings it for this many products
    public static float SHOP_ORDER_AMOUNT = 40f;

    // Advertising: the most a campaign can raise interest, per guest of a shop / per customer of an attraction
    public static float AD_MAX_SHOP_INTEREST_INCREASEMENT = 0.5f;
    /// <summary>
    /// As for shops, a campaign can raise an attraction's interest by at most 0.5 per customer.
    /// </summary>
    public static float AD_MAX_ATTRACTION_INTEREST_INCREASEMENT = 0.5f;

    // weights of the park rating's parts
    public static float PARK_RATING_WEIGHT_PRICESATISFACTION = 1f;
    /// <summary>
    /// All weights at 1 give every part the same share; setting one to 2 makes that part count
    /// twice as much as each of the others.
    /// </summary>
    public static float PARK_RATING_WEIGHT_EXPERIENCES = 1f;
    public static float PARK_RATING_WEIGHT_DECORATION = 1f;
    public static float PARK_RATING_WEIGHT_CLEANLINESS = 1f;
    public static float PARK_RATING_WEIGHT_HAPPINESS = 1f;
    public static float PARK_RATING_WEIGHT_TIREDNESS = 1f;
    public static float PARK_RATING_WEIGHT_HUNGER = 1f;
    public static float PARK_RATING_WEIGHT_THIRST = 1f;
}
