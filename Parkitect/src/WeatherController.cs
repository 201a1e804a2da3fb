/*
 * Runs the park's weather: each quarter of a calendar month it rolls a weighted weather type from
 * the current month's climate entry and applies it. Each frame it eases the wind toward that
 * weather and advances a wind clock for shaders. eventUpdate calls calculateNewWeather, which
 * compares a month-progress index with the stored one and, on a change, hands a rolled type to
 * startWeather. startWeather stops the old type and starts the new one, whose hooks call back into
 * the controller for the rain effect and ambient sound. It then raises events, re-rolls
 * temperature and cloudiness, and restarts the cloud-shadow fade. Awake must build the presets and
 * pick the default climate before eventStart or Month is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class WeatherController : SerializedMonoBehaviour, IUpdateEvent, IEventedObject
{
    /// <summary>
    /// getWeatherCalculationIndex multiplies month progress by this and floors it, e.g. progress
    /// 0.6 gives floor(2.4) = 2, so a new weather is rolled whenever progress crosses a multiple of
    /// 0.25.
    /// </summary>
    public const float weatherChangesPerMonth = 4f;

    /// <summary>
    /// Keys are the localized strings from I18N.GetString, so setPreset must be given the same
    /// localized name; an unknown name makes the dictionary indexer throw KeyNotFoundException.
    /// </summary>
    public Dictionary<string, WeatherMonth[]> presets;

    [Serialized]
    private List<WeatherMonth> climate;

    public List<WeatherMonth> Climate {
        get { return climate; }
    }

    /// <summary>
    /// Calendar.getMonth() is treated as 1-based: month 1 reads Climate[0], month 12 reads
    /// Climate[11].
    /// </summary>
    public WeatherMonth Month {
        get { return Climate[Calendar.getMonth() - 1]; }
    }

    /// <summary>
    /// Null means no weather has been started yet; onNewPark clears it so the next eventStart rolls
    /// fresh weather instead of resuming a loaded one.
    /// </summary>
    [Serialized]
    public WeatherType Weather { get; private set; }

    /// <summary>
    /// Eased each frame in eventUpdate toward the active weather's WindDirection, never set
    /// directly.
    /// </summary>
    [Serialized]
    public Vector3 windDirection { get; private set; }

    /// <summary>
    /// Backing field read directly by startWeather as the starting point of the temperature blend,
    /// which avoids going through the event-raising setter.
    /// </summary>
    private float __temperature;
    private bool __isNight;

    /// <summary>
    /// Target cloud cover for the current weather; fadeClouds moves cloudShadows.cloudiness toward
    /// it over time.
    /// </summary>
    [Serialized]
    private float cloudiness;

    public ScreenSpaceCloudShadow cloudShadows;

    /// <summary>
    /// Created on demand by Rainy and Stormy when they start, then killed and set back to null when
    /// they stop, so it is null whenever no rain effect is running.
    /// </summary>
    private RainController rainController;

    public Sprite cloudySprite;

    public Sprite rainSprite;

    public Sprite sunnySprite;

    public Sprite stormySprite;

    /// <summary>
    /// Compared by reference in changeAmbient so starting a weather with the same ambient event
    /// leaves the playing sound alone.
    /// </summary>
    private CaldavoEvent currentAmbientSound;

    private MHandle currentAmbientSoundHandle;

    #region UpdateEvent implementation

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }

    #endregion

    #region concrete property access

    /// <summary>
    /// Storms count as rain here, so anything keyed on IsRaining treats both types alike.
    /// </summary>
    public bool IsRaining
    {
        get { return IsStorming || Weather is Rainy; }
    }

    public bool IsStorming
    {
        get { return Weather is Stormy; }
    }

    /// <summary>
    /// The setter raises OnTemperatureChanged on every assignment, including when the value is
    /// unchanged.
    /// </summary>
    [Serialized]
    public float Temperature
    {
        get { return __temperature; }
        set
        {
            __temperature = value;
            EventManager.Instance.RaiseOnTemperatureChanged();
        }
    }

    /// <summary>
    /// Like Temperature, every assignment raises the night-mode event with the new value.
    /// </summary>
    public bool IsNight
    {
        get { return __isNight; }
        set
        {
            __isNight = value;
            EventManager.Instance.RaiseOnNightModeChanged(value);
        }
    }

    /// <summary>
    /// Smoothed toward the active weather's WindStrength in eventUpdate; it also speeds up
    /// windTime.
    /// </summary>
    public float windStrength { get; private set; }

    #endregion

    /// <summary>
    /// Makes a deep copy: each month is cloned, and WeatherMonth.Clone clones its weather types, so
    /// later edits to Climate leave the preset arrays untouched. The active Weather is kept until
    /// the next quarter boundary triggers a new roll.
    /// </summary>
    public void setPreset(string name)
    {
        List<WeatherMonth> newClimate = new List<WeatherMonth>();
        foreach (WeatherMonth weatherMonth in presets[name])
        {
            newClimate.Add(weatherMonth.Clone() as WeatherMonth);
        }

        climate = newClimate;
    }

    /// <summary>
    /// Builds three presets of twelve months each. The rates in a month need not sum to 1, e.g.
    /// Default January sums to 0.995 and High temperatures March to 1.05. randomWeather rolls
    /// within each month's own total, so only relative weights matter.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        presets = new Dictionary<string, WeatherMonth[]>()
        {
            {
                I18N.GetString("Default"),
                new WeatherMonth[]
                {
                    new WeatherMonth(-8, 5, new List<WeatherType>()
                    {
                        new Rainy(0.1f),
                        new Stormy(0.045f),
                        new Cloudy(0.4f),
                        new Sunny(0.45f)
                    }),
                    new WeatherMonth(-9, 6, new List<WeatherType>()
                    {
                        new Rainy(0.1f),
                        new Stormy(0.045f),
                        new Cloudy(0.3f),
                        new Sunny(0.55f)
                    }),
                    new WeatherMonth(-3, 10, new List<WeatherType>()
                    {
                        new Rainy(0.07f),
                        new Stormy(0.045f),
                        new Cloudy(0.25f),
                        new Sunny(0.625f)
                    }),
                    new WeatherMonth(5, 18, new List<WeatherType>()
                    {
                        new Rainy(0.045f),
                        new Stormy(0.025f),
                        new Cloudy(0.25f),
                        new Sunny(0.67f)
                    }),
                    new WeatherMonth(7, 22, new List<WeatherType>()
                    {
                        new Rainy(0.020f),
                        new Stormy(0.015f),
                        new Cloudy(0.25f),
                        new Sunny(0.705f)
                    }),
                    new WeatherMonth(15, 30, new List<WeatherType>()
                    {
                        new Rainy(0.020f),
                        new Stormy(0.015f),
                        new Cloudy(0.20f),
                        new Sunny(0.755f)
                    }),
                    new WeatherMonth(18, 36, new List<WeatherType>()
                    {
                        new Rainy(0.025f),
                        new Stormy(0.015f),
                        new Cloudy(0.20f),
                        new Sunny(0.755f)
                    }),
                    new WeatherMonth(16, 34, new List<WeatherType>()
                    {
                        new Rainy(0.035f),
                        new Stormy(0.025f),
                        new Cloudy(0.20f),
                        new Sunny(0.720f)
                    }),
                    new WeatherMonth(12, 30, new List<WeatherType>()
                    {
                        new Rainy(0.045f),
                        new Stormy(0.025f),
                        new Cloudy(0.25f),
                        new Sunny(0.67f)
                    }),
                    new WeatherMonth(6, 18, new List<WeatherType>()
                    {
                        new Rainy(0.075f),
                        new Stormy(0.025f),
                        new Cloudy(0.3f),
                        new Sunny(0.595f)
                    }),
                    new WeatherMonth(-1, 10, new List<WeatherType>()
                    {
                        new Rainy(0.075f),
                        new Stormy(0.045f),
                        new Cloudy(0.35f),
                        new Sunny(0.525f)
                    }),
                    new WeatherMonth(-3, 6, new List<WeatherType>()
                    {
                        new Rainy(0.1f),new Stormy(0.045f),new Cloudy(0.4f),
                        new Sunny(0.45f)
                    }),
                }
            },
            {
                I18N.GetString("High temperatures"),
                new WeatherMonth[]
                {
                    new WeatherMonth(20, 30, new List<WeatherType>()
                    {
                        new Rainy(0.02f),
                        new Stormy(0.05f),
                        new Cloudy(0.2f),
                        new Sunny(0.70f),
                    }),
                    new WeatherMonth(21, 32, new List<WeatherType>()
                    {
                        new Rainy(0.01f),
                        new Stormy(0.05f),
                        new Cloudy(0.2f),
                        new Sunny(0.70f),
                    }),
                    new WeatherMonth(22, 34, new List<WeatherType>()
                    {
                        new Rainy(0f),
                        new Stormy(0.05f),
                        new Cloudy(0.2f),
                        new Sunny(0.80f),
                    }),
                    new WeatherMonth(23, 36, new List<WeatherType>()
                    {
                        new Rainy(0f),
                        new Stormy(0.03f),
                        new Cloudy(0.2f),
                        new Sunny(0.80f),
                    }),
                    new WeatherMonth(24, 36, new List<WeatherType>()
                    {
                        new Rainy(0f),
                        new Stormy(0.02f),
                        new Cloudy(0.15f),
                        new Sunny(0.90f),
                    }),
                    new WeatherMonth(25, 38, new List<WeatherType>()
                    {
                        new Rainy(0f),
                        new Stormy(0.02f),
                        new Cloudy(0.15f),
                        new Sunny(0.90f),
                    }),
                    new WeatherMonth(26, 40, new List<WeatherType>()
                    {
                        new Rainy(0f),
                        new Stormy(0.02f),
                        new Cloudy(0.10f),
                        new Sunny(0.90f),
                    }),
                    new WeatherMonth(27, 38, new List<WeatherType>()
                    {
                        new Rainy(0f),
                        new Stormy(0.03f),
                        new Cloudy(0.10f),
                        new Sunny(0.90f),
                    }),
                    new WeatherMonth(24, 36, new List<WeatherType>()
                    {
                        new Rainy(0.02f),
                        new Stormy(0.03f),
                        new Cloudy(0.15f),
                        new Sunny(0.90f),
                    }),
                    new WeatherMonth(23, 34, new List<WeatherType>()
                    {
                        new Rainy(0.01f),
                        new Stormy(0.03f),
                        new Cloudy(0.15f),
                        new Sunny(0.80f),
                    }),
                    new WeatherMonth(22, 33, new List<WeatherType>()
                    {
                        new Rainy(0.02f),
                        new Stormy(0.05f),
                        new Cloudy(0.15f),
                        new Sunny(0.80f),
                    }),
                    new WeatherMonth(21, 31, new List<WeatherType>()
                    {
                        new Rainy(0.03f),
                        new Stormy(0.05f),
                        new Cloudy(0.20f),
                        new Sunny(0.70f),
                    }),
                }
            },
            {
                I18N.GetString("Rainy"),
                new WeatherMonth[]
                {
                    new WeatherMonth(-8, 5, new List<WeatherType>()
                    {
                        new Rainy(0.1f),new Stormy(0.05f),new Cloudy(0.4f),
                        new Sunny(0.50f)
                    }),
                    new WeatherMonth(-3, 10, new List<WeatherType>()
                    {
                        new Rainy(0.1f),new Stormy(0.05f),new Cloudy(0.35f),
                        new Sunny(0.60f)
                    }),
                    new WeatherMonth(4, 13, new List<WeatherType>()
                    {
                        new Rainy(0.1f),new Stormy(0.05f),new Cloudy(0.35f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(8, 17, new List<WeatherType>()
                    {
                        new Rainy(0.08f),new Stormy(0.03f),new Cloudy(0.35f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(14, 19, new List<WeatherType>()
                    {
                        new Rainy(0.07f),new Stormy(0.02f),new Cloudy(0.3f),
                        new Sunny(0.7f),
                    }),
                    new WeatherMonth(15, 24, new List<WeatherType>()
                    {
                        new Rainy(0.05f),new Stormy(0.02f),new Cloudy(0.3f),
                        new Sunny(0.7f),
                    }),
                    new WeatherMonth(16, 26, new List<WeatherType>()
                    {
                        new Rainy(0.05f),new Stormy(0.02f),new Cloudy(0.25f),
                        new Sunny(0.7f),
                    }),
                    new WeatherMonth(17, 25, new List<WeatherType>()
                    {
                        new Rainy(0.05f),new Stormy(0.03f),new Cloudy(0.25f),
                        new Sunny(0.60f),
                    }),
                    new WeatherMonth(10, 23, new List<WeatherType>()
                    {
                        new Rainy(0.07f),new Stormy(0.03f),new Cloudy(0.3f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(6, 19, new List<WeatherType>()
                    {
                        new Rainy(0.08f),new Stormy(0.03f),new Cloudy(0.3f),
                        new Sunny(0.6f)
                    }),
                    new WeatherMonth(3, 15, new List<WeatherType>()
                    {
                        new Rainy(0.1f),new Stormy(0.05f),new Cloudy(0.35f),
                        new Sunny(0.5f)
                    }),
                    new WeatherMonth(-4, 7, new List<WeatherType>()
                    {
                        new Rainy(0.15f),new Stormy(0.05f),new Cloudy(0.4f),
                        new Sunny(0.5f)
                    }),
                }
            },
        };
        // Uses the same localized lookup as the key above, so the default is found in any
        // language.
        setPreset(I18N.GetString("Default"));
    }

    /// <summary>
    /// Only clears the reference; the next eventStart then takes the roll-new-weather branch.
    /// </summary>
    public void onNewPark()
    {
        Weather = null;
    }

    /// <summary>
    /// Either rolls a first weather or restarts a weather that already exists, for example one
    /// restored by deserialization.
    /// </summary>
    public override void eventStart()
    {
        base.eventStart();

        if (Weather == null)
        {
            calculateNewWeather();
        }
        else
        {
            //keep current weather parameters and just update other values
            lastWeatherCalculationIndex = getWeatherCalculationIndex();
            // The index stored just above matches the current quarter, so the first eventUpdate
            // will not re-roll the restored weather.
            WeatherType weather = Weather;
            // Clearing Weather first means startWeather skips onStop and sees wasRaining as false,
            // so a restored rain or storm raises OnRainingChanged. Passing false keeps the stored
            // temperature and cloudiness, while start still picks a wind direction, sets up rain
            // and plays the ambient.
            Weather = null;
            startWeather(weather, false);
        }
    }

    /// <summary>
    /// calculateNewWeather runs first so Weather is non-null before its wind values are read.
    /// </summary>
    public void eventUpdate()
    {
        calculateNewWeather();
        // Lerp by deltaTime * 0.5 closes a fixed share of the gap each frame; at 60 fps that is
        // about 0.83% per frame, so half the gap closes in roughly 1.4 seconds. Direction uses a
        // factor ten times smaller and needs about 14 seconds.
        windStrength = Mathf.Lerp(windStrength, Weather.WindStrength, Time.deltaTime * 0.5f);
        windDirection = Vector3.Lerp(windDirection, Weather.WindDirection, Time.deltaTime * 0.05f);

        // The clock runs faster in wind: at windStrength 1 it advances twice as fast as frame
        // time, at 0 at the same rate. Shaders read it through the global "_WeatherWindTime".
        windTime += Time.deltaTime * (1 + windStrength);
        Shader.SetGlobalFloat("_WeatherWindTime", windTime);
    }

    /// <summary>
    /// Dispatches to the weather type's sprite field, so Weather must already be set, i.e. after
    /// eventStart.
    /// </summary>
    public Sprite getCurrentWeatherSprite()
    {
        return Weather.getSprite(this);
    }

    /// <summary>
    /// Forces the opposite of the current rain state through startWeather with updateParameters
    /// true, so temperature and cloudiness are re-rolled too; the rate of 1 is never used for
    /// rolling.
    /// </summary>
    public void debugToggleRain()
    {
        WeatherType type;
        if (IsRaining)
        {
            type = new Sunny(1f);
        }
        else
        {
            type = new Rainy(1f);
        }

        startWeather(type, true);
    }

    /// <summary>
    /// Checks IsRaining rather than IsStorming, so plain rain also switches to Sunny instead of to
    /// a storm.
    /// </summary>
    public void debugToggleStorm()
    {
        WeatherType type;
        if (IsRaining)
        {
            type = new Sunny(1f);
        }
        else
        {
            type = new Stormy(1f);
        }

        startWeather(type, true);
    }

    public void drawDebugUI()
    {
        GUILayout.Label("Weather");
        GUILayout.Label("Temp: " + Temperature);
        GUILayout.Label("Weather: " + Weather);
        GUILayout.Label("Cloudiness: " + cloudiness);
    }

    /// <summary>
    /// Only affects a rain controller that already exists; when no rain or storm is active nothing
    /// happens.
    /// </summary>
    public void onRainEffectSettingChanged(bool enabled)
    {
        if (rainController != null)
        {
            if (enabled)
                rainController.InstantiateRainParticles();
            else
                rainController.KillRainParticles();
        }
    }

    /// <summary>
    /// Holds the quarter index of the last roll; -1 marks that no roll has happened yet.
    /// </summary>
    private int lastWeatherCalculationIndex = -1;

    /// <summary>
    /// One month of climate: a temperature range and a weighted list of weather types, with the
    /// rate total and derived statistics cached by updateRates.
    /// </summary>
    public class WeatherMonth : SerializedRawObject, ICloneable, IEquatable<WeatherMonth>
    {
        /// <summary>
        /// Cached total of all rates; it must be refreshed through updateRates after Weathers or
        /// any Rate changes, or randomWeather rolls against a stale range.
        /// </summary>
        private float weatherRateSum;

        /// <summary>
        /// Leaves Weathers unset and the cached rates at zero until updateRates runs, which
        /// deserialize does after the base class has filled the properties.
        /// </summary>
        public WeatherMonth()
        {
        }

        public WeatherMonth(float minTemperature, float maxTemperature, List<WeatherType> weathers)
        {
            MinTemperature = minTemperature;
            MaxTemperature = maxTemperature;
            Weathers = weathers;
            updateRates();
        }

        [Serialized]
        public List<WeatherType> Weathers { get; set; }

        [Serialized]
        public float MinTemperature { get; set; }

        [Serialized]
        public float MaxTemperature { get; set; }

        /// <summary>
        /// Share of the Rainy weight alone, storms excluded: Default January gives 0.1 / 0.995,
        /// about 0.1005.
        /// </summary>
        public float RainChance { get; private set; }

        public float AverageCloudiness { get; private set; }

        /// <summary>
        /// Constructs with an empty list, so the constructor's updateRates sees a zero sum and
        /// changes nothing; the copied types are added next and the rates computed afterwards.
        /// </summary>
        public object Clone()
        {
            WeatherMonth weatherMonth = new WeatherMonth(MinTemperature, MaxTemperature, new List<WeatherType>());
            foreach (WeatherType weatherType in Weathers)
            {
                weatherMonth.Weathers.Add(weatherType.Clone() as WeatherType);
            }

            weatherMonth.updateRates();

            return weatherMonth;
        }

        /// <summary>
        /// When the total is zero or less, whether from an empty list or all-zero rates, RainChance
        /// and AverageCloudiness keep their previous values.
        /// </summary>
        public void updateRates()
        {
            weatherRateSum = Weathers.Sum(w => w.Rate);
            if (weatherRateSum > 0)
            {
                RainChance = Weathers.Sum(w => (w is Rainy)
                    ? w.Rate
                    : 0) / weatherRateSum;
                // Each type contributes its cloudiness midpoint times its normalized weight, and
                // Average then divides the summed contributions by the number of types.
                AverageCloudiness = Weathers.Count == 0
                    ? 0
                    : Weathers.Average(w => ((w.MaxCloudiness - w.MinCloudiness) / 2 + w.MinCloudiness) *
                                            (w.Rate / weatherRateSum));
            }
        }

        /// <summary>
        /// Unity's float Random.Range can return either bound, so the result lies in
        /// [MinTemperature, MaxTemperature].
        /// </summary>
        public float randomTemperature()
        {
            return Random.Range(MinTemperature, MaxTemperature);
        }

        /// <summary>
        /// Rolls a value in [0, total] and walks the cumulative rates. Default January example: a
        /// roll of 0.12 passes Rainy (running sum 0.1) and stops at Stormy (0.145). The shared
        /// instance from Weathers is returned, not a copy.
        /// </summary>
        public WeatherType randomWeather()
        {
            if (weatherRateSum > 0)
            {
                float rollValue = Random.Range(0f, weatherRateSum);
                float rateSum = 0;

                foreach (WeatherType w in Weathers)
                {
                    rateSum += w.Rate;

                    if (rateSum >= rollValue)
                        return w;
                }
            }

            // Reached when the total is zero, or if float rounding left the running sum just below
            // the roll after the last entry.
            return new Sunny(1f);
        }

        /// <summary>
        /// The cached sums are not serialized, so they are rebuilt once the base class has restored
        /// Weathers.
        /// </summary>
        public override void deserialize(SerializationContext context, Dictionary<string, object> values)
        {
            base.deserialize(context, values);
            updateRates();
        }

        #region custom equals

        /// <summary>
        /// Compares only the set of weather types with a positive rate and their exact rates;
        /// temperatures are ignored. For example, [Rainy 0.1, Sunny 0] equals [Rainy 0.1].
        /// </summary>
        public bool Equals(WeatherMonth other)
        {
            if (other == null)
            {
                return false;
            }

            Dictionary<Type, float> ourRates = new Dictionary<Type, float>();
            foreach (WeatherType ourWeather in Weathers)
            {
                if (ourWeather.Rate > 0)
                {
                    // A repeated type overwrites the earlier rate, so only its last positive rate
                    // is compared.
                    ourRates[ourWeather.GetType()] = ourWeather.Rate;
                }
            }

            int i = 0;
            foreach (WeatherType otherWeather in other.Weathers)
            {
                if (otherWeather.Rate <= 0)
                {
                    continue;
                }

                // Counts the other side's positive entries; each one must also match a type and
                // rate on this side.
                i++;

                float otherRate;
                if (ourRates.TryGetValue(otherWeather.GetType(), out otherRate))
                {
                    if (!otherWeather.Rate.Equals(otherRate))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // Equal counts plus the per-entry matches mean neither side has a positive type the
            // other lacks.
            return i == ourRates.Count;
        }

        #endregion
    }

    /// <summary>
    /// Subclasses fix the cloudiness range, wind strength, sprite and start/stop side effects; Rate
    /// is the only serialized field, and WindDirection is re-chosen on every start.
    /// </summary>
    public abstract class WeatherType : SerializedRawObject, ICloneable
    {
        protected WeatherType()
        {
        }

        protected WeatherType(float rate)
        {
            Rate = rate;
        }

        [Serialized]
        public float Rate { get; set; }

        public Vector3 WindDirection { get; private set; }

        public float randomCloudiness()
        {
            return Random.Range(MinCloudiness, MaxCloudiness);
        }

        public abstract float MinCloudiness { get; }

        public abstract float MaxCloudiness { get; }

        public abstract float WindStrength { get; }

        /// <summary>
        /// insideUnitCircle returns a point of length up to 1, so the horizontal wind target varies
        /// in strength as well as heading; its y is always 0. The subclass hook runs afterwards.
        /// </summary>
        public void start(WeatherController weatherController)
        {
            Vector2 randomDirection = Random.insideUnitCircle;
            WindDirection = new Vector3(randomDirection.x, 0, randomDirection.y);
            onStart(weatherController);
        }

        protected abstract void onStart(WeatherController weatherController);

        /// <summary>
        /// startWeather calls this on the outgoing type before assigning the new one.
        /// </summary>
        public abstract void onStop(WeatherController weatherController);

        public abstract Sprite getSprite(WeatherController weatherController);

        public abstract object Clone();
    }

    /// <summary>
    /// Lightest cover, 0.25 to 0.5, and no wind.
    /// </summary>
    public class Sunny : WeatherType
    {
        public Sunny()
        {
        }

        public Sunny(float rate) : base(rate)
        {
        }

        public override float MinCloudiness
        {
            get { return 0.25f; }
        }

        public override float MaxCloudiness
        {
            get { return 0.5f; }
        }

        public override float WindStrength
        {
            get { return 0f; }
        }

        protected override void onStart(WeatherController weatherController)
        {
            // changeAmbient ignores a repeat of the same event, so Sunny and Cloudy can follow
            // each other without restarting the sound.
            weatherController.changeAmbient(SoundAssetManager.Instance.ambientSun);
        }

        public override void onStop(WeatherController weatherController)
        {
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.sunnySprite;
        }

        public override object Clone()
        {
            return new Sunny(Rate);
        }
    }

    /// <summary>
    /// Cover from 0.5 to 0.75 with light wind, using the same sun ambient as Sunny.
    /// </summary>
    public class Cloudy : WeatherType
    {
        public Cloudy()
        {
        }

        public Cloudy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness
        {
            get { return 0.5f; }
        }

        public override float MaxCloudiness
        {
            get { return 0.75f; }
        }

        public override float WindStrength
        {
            get { return 0.2f; }
        }

        protected override void onStart(WeatherController weatherController)
        {
            weatherController.changeAmbient(SoundAssetManager.Instance.ambientSun);
        }

        public override void onStop(WeatherController weatherController)
        {
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.cloudySprite;
        }

        public override object Clone()
        {
            return new Cloudy(Rate);
        }
    }

    /// <summary>
    /// Shares the rain controller lifecycle with Stormy but uses the normal fall speed and no
    /// lightning.
    /// </summary>
    public class Rainy : WeatherType
    {
        public Rainy()
        {
        }

        public Rainy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness
        {
            get { return 0.75f; }
        }

        public override float MaxCloudiness
        {
            get { return 1.0f; }
        }

        public override float WindStrength
        {
            get { return 0.65f; }
        }

        /// <summary>
        /// startWeather stops the previous type first, so after a storm the controller has already
        /// been killed and a new one is instantiated here.
        /// </summary>
        protected override void onStart(WeatherController weatherController)
        {
            if (weatherController.rainController == null)
            {
                weatherController.rainController =
                    Instantiate(AssetManager.Instance.rainControllerGO);
            }

            weatherController.rainController.rainFallSpeed = RainController.RAIN_SPEED.RAIN;
            weatherController.rainController.lightning = false;
            weatherController.changeAmbient(SoundAssetManager.Instance.ambientRain);
        }

        /// <summary>
        /// Clearing the field lets onRainEffectSettingChanged and the next onStart see that no rain
        /// effect exists.
        /// </summary>
        public override void onStop(WeatherController weatherController)
        {
            if (weatherController.rainController != null)
            {
                weatherController.rainController.Kill();
                weatherController.rainController = null;
            }
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.rainSprite;
        }

        public override object Clone()
        {
            return new Rainy(Rate);
        }
    }

    /// <summary>
    /// Heaviest cover, 0.9 to 1.0, with full wind strength, storm fall speed and lightning.
    /// </summary>
    public class Stormy : WeatherType
    {
        public Stormy()
        {
        }

        public Stormy(float rate) : base(rate)
        {
        }

        public override float MinCloudiness
        {
            get { return 0.9f; }
        }

        public override float MaxCloudiness
        {
            get { return 1.0f; }
        }

        public override float WindStrength
        {
            get { return 1f; }
        }

        protected override void onStart(WeatherController weatherController)
        {
            if (weatherController.rainController == null)
            {
                weatherController.rainController =
                    Instantiate(AssetManager.Instance.rainControllerGO);
            }

            weatherController.rainController.rainFallSpeed = RainController.RAIN_SPEED.STORM;
            weatherController.rainController.lightning = true;
            weatherController.changeAmbient(SoundAssetManager.Instance.ambientRain);
        }

        public override void onStop(WeatherController weatherController)
        {
            if (weatherController.rainController != null)
            {
                weatherController.rainController.Kill();
                weatherController.rainController = null;
            }
        }

        public override Sprite getSprite(WeatherController weatherController)
        {
            return weatherController.stormySprite;
        }

        public override object Clone()
        {
            return new Stormy(Rate);
        }
    }

    /// <summary>
    /// Rolls when no weather exists or the quarter index has changed, including the wrap from 3
    /// back to 0 at a new month; skipping several quarters in one frame still yields a single roll.
    /// </summary>
    private void calculateNewWeather()
    {
        int weatherCalculationIndex = getWeatherCalculationIndex();
        if (Weather == null
            || weatherCalculationIndex != lastWeatherCalculationIndex)
        {
            lastWeatherCalculationIndex = weatherCalculationIndex;
            WeatherType randomWeather = Month.randomWeather();
            // The override replaces the rolled weather but the roll itself still consumed a random
            // value.
            if (Calendar.getMonth() == 1 && Calendar.getYear() == 1)
            {
                //first year first month is always sunny
                randomWeather = new Sunny(1f);
            }

            startWeather(randomWeather, true);
        }
    }

    /// <summary>
    /// Example: progress 0.9 gives floor(0.9 × 4) = 3, the last quarter.
    /// </summary>
    private int getWeatherCalculationIndex()
    {
        return Mathf.FloorToInt(Calendar.getMonthProgress() * weatherChangesPerMonth);
    }

    /// <summary>
    /// Called only with a non-null weather; it stops the old type, starts the new one and raises
    /// events, and it restarts the cloud fade even when updateParameters is false.
    /// </summary>
    private void startWeather(WeatherType weather, bool updateParameters)
    {
        // Captured before the swap so OnRainingChanged fires only when rain actually turns on or
        // off, not on a change between rain and storm.
        bool wasRaining = IsRaining;

        if (Weather != null)
        {
            Weather.onStop(this);
        }

        Weather = weather;
        Weather.start(this);

        // Raised before the temperature and cloudiness update, so listeners at this point still
        // see the previous temperature; the Temperature setter raises its own event afterwards.
        EventManager.Instance.RaiseOnWeatherChanged();

        if (IsRaining != wasRaining)
        {
            EventManager.Instance.RaiseOnRainingChanged(IsRaining);
        }

        if (updateParameters)
        {
            float temperature = Month.randomTemperature();
            // Moves 70% of the way from the old value to the roll, e.g. old 10 and roll 20 give
            // 17. With no earlier value the start is 0, so a January roll of 5 becomes 3.5.
            temperature = Mathf.Lerp(__temperature, temperature, 0.7f);

            Temperature = temperature;
            cloudiness = weather.randomCloudiness();
        }

        // Keeps a single fade writing to cloudShadows; the new fade starts from whatever value the
        // interrupted one had reached.
        if (fadeCloudsCoroutine != null)
        {
            StopCoroutine(fadeCloudsCoroutine);
        }

        fadeCloudsCoroutine = StartCoroutine(fadeClouds());
    }

    private Coroutine fadeCloudsCoroutine;

    /// <summary>
    /// Stops the previous handle before playing the new event, so at most one ambient sound started
    /// here plays at a time.
    /// </summary>
    private void changeAmbient(CaldavoEvent newAmbient)
    {
        if (currentAmbientSound == newAmbient)
        {
            return;
        }

        if (currentAmbientSoundHandle != null)
        {
            currentAmbientSoundHandle.Stop();
        }

        currentAmbientSound = newAmbient;
        currentAmbientSoundHandle = newAmbient.play2D();
    }

    /// <summary>
    /// A full fade takes 37.5 seconds of Time.deltaTime, which follows Unity's time scale. The
    /// clamp makes the last step land exactly on the target, and a new fade started by startWeather
    /// replaces this one.
    /// </summary>
    private IEnumerator fadeClouds()
    {
        float oldCloudinessValue = cloudShadows.cloudiness;
        float t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.deltaTime / 37.5f);
            cloudShadows.cloudiness = Mathf.Lerp(oldCloudinessValue, cloudiness, t);
            yield return null;
        }
    }

    /// <summary>
    /// Grows without limit as eventUpdate adds each frame's wind-scaled time.
    /// </summary>
    private float windTime = 0f;
}
