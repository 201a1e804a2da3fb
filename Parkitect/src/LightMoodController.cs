/*
 * Eases the scene's key light, fill light, ambient color and skybox exposure toward day, rain or
 * night targets, read from the park's weather controller each frame. Start caches the default
 * values and shader property IDs that Update relies on, and builds per-season light and
 * color-curve presets. Update picks its targets, moves each value a small step toward them, and
 * publishes the blended night amount as the global _NightMode shader value. OnDisable puts the
 * skybox exposure back to its cached default.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityStandardAssets.ImageEffects;

public class LightMoodController : MonoBehaviour
{
    public Light keyLight;
    public Light fillLight;
    public ColorCorrectionCurves c;
    public Color ambientColorNight;

    public float keyLightIntensityNight = 0.2f;
    public float fillLightIntensityNight = 0.3f;

    /// <summary>
    /// Preset for one season: key light angle, intensity and shadow strength, plus start and end
    /// keyframes for the red, green and blue curves. Each keyframe is built as Keyframe(time,
    /// value, inTangent, outTangent).
    /// </summary>
    private class Settings
    {
        public Quaternion keyLightRotation;
        public float keyLightIntensity;
        public float shadowStrength;
        public Keyframe redKeyframeStart;
        public Keyframe greenKeyframeStart;
        public Keyframe blueKeyframeStart;
        public Keyframe redKeyframeEnd;
        public Keyframe greenKeyframeEnd;
        public Keyframe blueKeyframeEnd;
    }

    /// <summary>
    /// Indexed by the Season enum cast to int, so the four slots rely on those enum values being 0
    /// to 3.
    /// </summary>
    private Settings[] seasonSettings = new Settings[4];

    private AnimationCurve ac;

    private float defaultKeyLightIntensity;
	private float defaultKeyLightShadowStrength;
    private float defaultFillLightIntensity;
    private float defaultSkyboxExposure;
    private Color defaultAmbientColor;

    /// <summary>
    /// Blend from day (0) to night (1). It is smoothed in Update and shared with shaders and with
    /// the skybox exposure.
    /// </summary>
    private float nightMode = 0f;

    private int nightModeID;
    private int exposureID;

    private void Start()
    {
        nightModeID = Shader.PropertyToID("_NightMode");
        exposureID = Shader.PropertyToID("_Exposure");

        // Defaults are read once here from the lights and RenderSettings. Update eases back to
        // them in clear daytime, and OnDisable restores the exposure.
        this.defaultKeyLightIntensity = this.keyLight.intensity;
		this.defaultKeyLightShadowStrength = this.keyLight.shadowStrength;
        this.defaultFillLightIntensity = this.fillLight.intensity;
        this.defaultAmbientColor = RenderSettings.ambientLight;
        this.defaultSkyboxExposure = (float)RenderSettings.skybox.GetFloat(exposureID);

        // Keys from (0,0) to (1,1) with tangent 1 at both ends form a straight identity line. The
        // 0.39 and 0.23 tangents bend a curve so it is flatter at the ends and steeper in the
        // middle.
        Settings spring = new Settings()
        {
            keyLightIntensity = 0.85f,
            keyLightRotation = Quaternion.Euler(25f, 315f, 0f),
            shadowStrength = 0.2f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f),
            blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f)
        };

        Settings summer = new Settings()
        {
            keyLightIntensity = 0.9f,
            keyLightRotation = Quaternion.Euler(35f, 315f, 0f),
            shadowStrength = 0.35f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f),
            greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f)
        };

        Settings autum = new Settings()
        {
            keyLightIntensity = 1f,
            keyLightRotation = Quaternion.Euler(45f, 315f, 0f),
            shadowStrength = 0.5f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f),
            greenKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            blueKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f)
        };

        Settings winter = new Settings()
        {
            keyLightIntensity = 0.9f,
            keyLightRotation = Quaternion.Euler(35f, 315f, 0f),
            shadowStrength = 0.35f,
            redKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            redKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            greenKeyframeStart = new Keyframe(0f, 0f, 0f, 1f),
            greenKeyframeEnd = new Keyframe(1f, 1f, 1f, 0f),
            blueKeyframeStart = new Keyframe(0f, 0f, 0f, 0.39f),
            blueKeyframeEnd = new Keyframe(1f, 1f, 0.23f, 0f)
        };

        this.seasonSettings[(int)GameController.Season.SPRING] = spring;
        this.seasonSettings[(int)GameController.Season.SUMMER] = summer;
        this.seasonSettings[(int)GameController.Season.FALL] = autum;
        this.seasonSettings[(int)GameController.Season.WINTER] = winter;
	}

    /// <summary>
    /// Update writes exposure into the skybox material every frame, so this puts back the value
    /// read in Start.
    /// </summary>
    private void OnDisable()
    {
        RenderSettings.skybox.SetFloat(exposureID, defaultSkyboxExposure);        
    }

    private void Update()
    {
        // Targets start at the cached defaults. Without a weather controller, or in dry daytime,
        // everything eases back to its original state.
        float targetKeyLightIntensity = defaultKeyLightIntensity;
        float targetFillLightIntensity = defaultFillLightIntensity;

		float shadowStrength = defaultKeyLightShadowStrength;
        Color targetAmbelentColor = defaultAmbientColor;
        float targetNightMode = 0f;

        if (GameController.Instance.park.weatherController != null)
        {
            // Night is checked first, so rain at night uses the night targets and the rain branch
            // applies only in daytime.
            if (GameController.Instance.park.weatherController.IsNight)
            {
                targetKeyLightIntensity = this.keyLightIntensityNight;
                targetFillLightIntensity = this.fillLightIntensityNight;
				shadowStrength = 0;
                targetAmbelentColor = ambientColorNight;
                targetNightMode = 1.0f;
            }
            else if (GameController.Instance.park.weatherController.IsRaining)
            {
                // Rain keeps 33% of the default key intensity, so 0.9 becomes 0.297, and it fades
                // shadows out.
                targetKeyLightIntensity *= 0.33f;
				shadowStrength = 0;
            }
        }

        // Lerping by deltaTime * 0.5 each frame closes about 39% of the remaining gap per second,
        // roughly independent of frame rate. That is a half-life of about 1.4 s, so changes ease
        // in rather than jump.
        nightMode = Mathf.Lerp(nightMode, targetNightMode, Time.deltaTime * .5f);
        this.keyLight.intensity = Mathf.Lerp(this.keyLight.intensity, targetKeyLightIntensity, Time.deltaTime * .5f);
		this.keyLight.shadowStrength = Mathf.Lerp(this.keyLight.shadowStrength, shadowStrength, Time.deltaTime * .5f);
        // Shadows switch off once the easing strength is at or below 0.08, rather than waiting for
        // exactly 0, which the easing only approaches slowly.
        this.keyLight.shadows = this.keyLight.shadowStrength > 0.08f ? LightShadows.Soft : LightShadows.None;

        this.fillLight.intensity = Mathf.Lerp(this.fillLight.intensity, targetFillLightIntensity, Time.deltaTime * .5f);
        RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, targetAmbelentColor, Time.deltaTime * .5f);

        Shader.SetGlobalFloat(nightModeID, nightMode);
        // Exposure follows nightMode linearly between the cached default and 0.025, so a nightMode
        // of 0.5 gives the midpoint.
        RenderSettings.skybox.SetFloat(exposureID, Mathf.Lerp(defaultSkyboxExposure, 0.025f, nightMode));
    }

    /// <summary>
    /// Interpolates only the tangents of the curve's first two keys between two presets, leaving
    /// their times and values alone. t = 0 gives the from keys' tangents and t = 1 gives the to
    /// keys'; the curve needs at least two keys.
    /// </summary>
    private void lerpAnimationCurve(AnimationCurve curve, Keyframe fromStart, Keyframe fromEnd, Keyframe toStart, Keyframe toEnd, float t)
    {
        Keyframe[] keyframes = curve.keys;

        keyframes[0].inTangent = Mathf.Lerp(fromStart.inTangent, toStart.inTangent, t);
        keyframes[0].outTangent = Mathf.Lerp(fromStart.outTangent, toStart.outTangent, t);
        keyframes[1].inTangent = Mathf.Lerp(fromEnd.inTangent, toEnd.inTangent, t);
        keyframes[1].outTangent = Mathf.Lerp(fromEnd.outTangent, toEnd.outTangent, t);

        // Keyframe is a struct, so edits to the array reach the curve only when the array is
        // assigned back.
        curve.keys = keyframes;
    }
}
