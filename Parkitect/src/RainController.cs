/*
 * Keeps a rain effect centred on the main camera and drives three things from Update each frame:
 * the fall speed of the optional rain sheets, lightning at random times and random places in the
 * park when lightning is set, and splashes or storm waves on water near the camera. rainFallSpeed
 * chooses between rain and storm for both the sheet speed and the kind of water effect. Kill
 * removes the sheets and then the whole object.
 */
using UnityEngine;

/// <summary>
/// Rain over the park while it rains or storms: rain sheets around the camera (if the rain effect is on in the
/// settings), splashes and, in storms, waves on the water near the camera, and in storms lightning strikes.
/// </summary>
public class RainController : MonoBehaviour
{
    /// <summary>
    /// STORM doubles the sheets' fall speed and swaps splashes for storm waves.
    /// </summary>
    public enum RAIN_SPEED
    {
        RAIN,
        STORM
    }

    public RAIN_SPEED rainFallSpeed = RAIN_SPEED.RAIN;
    public bool lightning;

    public float minLightningInterval = 4f;
    public float maxLightningInterval = 15f;
    /// <summary>
    /// Fractions carry over between frames in waterEffectsDue, and draws that land off water spawn
    /// nothing, so dry land gets fewer effects.
    /// </summary>
    public float waterEffectsPerSecond = 6f;
    public float waterEffectsRadius = 20f;

    private ParticleSystem rainSheets;
    /// <summary>
    /// Update multiplies this stored prefab speed, not the current one, so the storm doubling never
    /// compounds and switching back to rain restores it.
    /// </summary>
    private float rainSheetsStartSpeed;
    private float nextLightningTime;
    private float waterEffectsDue;

    private void Start()
    {
        if (Settings.Instance.graphicsRainEffect)
        {
            InstantiateRainParticles();
        }

        // Without this the first strike would come at once, since nextLightningTime starts at 0.
        scheduleLightning();
    }

    public void InstantiateRainParticles()
    {
        ParticleSystem rainSheetsGO = ScriptableSingleton<AssetManager>.Instance.rainSheetsGO;
        // A second call while sheets exist, or a missing prefab, does nothing.
        if (rainSheets != null || rainSheetsGO == null)
        {
            return;
        }

        rainSheets = Instantiate(rainSheetsGO, transform);
        rainSheetsStartSpeed = rainSheets.main.startSpeedMultiplier;
        rainSheets.Play();
    }

    public void KillRainParticles()
    {
        if (rainSheets != null)
        {
            Destroy(rainSheets.gameObject);
            rainSheets = null;
        }
    }

    public void Kill()
    {
        KillRainParticles();
        Destroy(gameObject);
    }

    private void scheduleLightning()
    {
        nextLightningTime = Time.time + Random.Range(minLightningInterval, maxLightningInterval);
    }

    private void Update()
    {
        Camera camera = Camera.main;
        if (camera != null)
        {
            // The sheets are children of this object and water effects are placed around its
            // position, so both follow the camera.
            transform.position = camera.transform.position;
        }

        if (rainSheets != null)
        {
            ParticleSystem.MainModule main = rainSheets.main;
            main.startSpeedMultiplier = rainSheetsStartSpeed * (rainFallSpeed == RAIN_SPEED.STORM ? 2f : 1f);
        }

        if (lightning && Time.time >= nextLightningTime)
        {
            // The next time counts from now, so a long frame still gives only one strike.
            scheduleLightning();
            strikeRandomPosition();
        }

        spawnWaterEffects();
    }

    private void strikeRandomPosition()
    {
        Park park = GameController.Instance.park;
        if (park == null || !park.hasTerrain())
        {
            return;
        }

        // Strikes land anywhere in the park, not only near the camera.
        Vector3 position = new Vector3(Random.Range(0f, park.xSize), 0, Random.Range(0f, park.zSize));
        position.y = park.getHeightAt(position);
        spawnLightning(position);
    }

    // rain splashes (storm waves in storms) on water tiles around the spot below the camera
    private void spawnWaterEffects()
    {
        Park park = GameController.Instance.park;
        AssetManager assetManager = ScriptableSingleton<AssetManager>.Instance;
        WaterParticleEffect effectGO = rainFallSpeed == RAIN_SPEED.STORM ? assetManager.waterStormWaveGO : assetManager.waterRainSplashGO;
        if (park == null || !park.hasTerrain() || effectGO == null)
        {
            return;
        }

        // E.g. 6 per second at 60 frames per second adds 0.1 a frame, one draw every tenth frame;
        // a 0.5 s frame adds 3 and the loop draws three at once.
        waterEffectsDue += waterEffectsPerSecond * Time.deltaTime;
        while (waterEffectsDue >= 1)
        {
            waterEffectsDue--;

            Vector2 offset = Random.insideUnitCircle * waterEffectsRadius;
            Vector3 position = transform.position + new Vector3(offset.x, 0, offset.y);
            LandPatch landPatch = park.getTerrain(position);
            if (landPatch != null && landPatch.hasWater())
            {
                position.y = landPatch.WaterHeight;
                effectGO.Spawn(position);
            }
        }
    }

    /// <summary>
    /// A lightning bolt from the sky down to the position, with its flash, sparks and thunder.
    /// </summary>
    public static void spawnLightning(Vector3 position)
    {
        AssetManager assetManager = ScriptableSingleton<AssetManager>.Instance;

        if (assetManager.lightningBoltGO != null)
        {
            LightningBolt bolt = Instantiate(assetManager.lightningBoltGO);
            // The bolt starts 60 units above the target, shifted up to 10 units sideways on each
            // axis.
            Vector3 skyPosition = position + new Vector3(Random.Range(-10f, 10f), 60f, Random.Range(-10f, 10f));
            bolt.setPoints(skyPosition, position);
        }

        if (assetManager.lightningImpactGO != null)
        {
            LightningImpact impact = Instantiate(assetManager.lightningImpactGO);
            impact.transform.position = position;
        }

        if (assetManager.lightningStrikeGO != null)
        {
            ParticleSystem strike = Instantiate(assetManager.lightningStrikeGO);
            strike.transform.position = position;
            strike.Play();
        }

        SoundAssetManager.Instance.lightning.play2D();
    }
}
