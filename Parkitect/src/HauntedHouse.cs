/*
 * Runs a timed flat ride that ends once runDuration seconds of active ticking have passed. At
 * random intervals it plays a burst of screams and flickers the window materials yellow. tick runs
 * the countdown and the timer only while there is no controller or the station is ACTIVE. When the
 * countdown passes zero it is redrawn, and two coroutines start: one for screams, one for windows.
 * Awake must run first so the window materials and shader property IDs exist before any flicker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HauntedHouse : FlatRide
{
    public float runDuration = 90f;

    public float minTimeBetweenScreams = 5f;
    public float maxTimeBetweenScreams = 20f;

    public CaldavoEvent screamSound;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float runningForSeconds;

    private float screamCountdown;

    private Material[] windowMaterials;

    private int colorProperty;
    private int emissionProperty;

    protected override void Awake()
    {
        base.Awake();

        colorProperty = Shader.PropertyToID("_Color");
        emissionProperty = Shader.PropertyToID("_EmissionColor");

        // Renderer.materials returns this renderer's own material instances, so the colour changes
        // stay on this object.
        Material[] materials = GetComponent<Renderer>().materials;

        // The last two materials are taken as the windows, so the renderer needs at least two
        // materials.
        this.windowMaterials = new Material[] { materials[materials.Length - 1], materials[materials.Length - 2] };
    }

    public override void onStartRide()
    {
        base.onStartRide();

        this.runningForSeconds = 0f;
        this.screamCountdown = UnityEngine.Random.Range(minTimeBetweenScreams, maxTimeBetweenScreams);
    }

    public override void tick(StationController stationController)
    {
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        screamCountdown -= Time.deltaTime;
        if (screamCountdown < 0f)
        {
            // Bursts are coroutines, so a short interval can start a new burst while the previous
            // one is still running.
            screamCountdown = UnityEngine.Random.Range(minTimeBetweenScreams, maxTimeBetweenScreams);
            StartCoroutine(scream());
            StartCoroutine(flickerWindows());
        }

        runningForSeconds += Time.deltaTime;
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        bool result = this.runningForSeconds >= this.runDuration;

        return result;
    }

    IEnumerator scream()
    {
        // The integer Range excludes its upper bound, giving 1 to 4 screams with 0.25 to 1 second
        // gaps.
        int screamsCount = UnityEngine.Random.Range(1, 5);
        int screamedScreams = 0;
        while (screamedScreams < screamsCount)
        {
            screamSound.playFlat(transform);

            screamedScreams++;
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.25f, 1f));
        }
    }

    IEnumerator flickerWindows()
    {
        // The offset is 0 to Length-1 and the count is 1 to Length; the modulo below wraps around.
        // With 2 windows, offset 1 and count 2 light indices 1 then 0.
        int windowFlickerOffset = UnityEngine.Random.Range(0, this.windowMaterials.Length);
        int windowFlickerWindowsCount = UnityEngine.Random.Range(1, this.windowMaterials.Length + 1);

        int windowFlickerCount = UnityEngine.Random.Range(2, 5);
        int windowFlickers = 0;
        while (windowFlickers < windowFlickerCount)
        {
            float duration = UnityEngine.Random.Range(0.05f, 0.25f);
            float t = 0f;
            // t goes from 0 to 1 over duration seconds, so sin(t*PI) rises to full brightness and
            // back. Color.Lerp clamps, so a last step past 1 ends at black.
            while (t < 1f)
            {
                t = t + Time.deltaTime * 1f / duration;
                float illum = Mathf.Sin(t * Mathf.PI);

                for (int windows = 0; windows < windowFlickerWindowsCount; windows++)
                {
                    int i = (windows + windowFlickerOffset) % this.windowMaterials.Length;
                    this.windowMaterials[i].SetColor(this.colorProperty, Color.Lerp(Color.black, Color.yellow, illum));
                    // At peak the emission reaches yellow scaled by 3.4.
                    this.windowMaterials[i].SetColor(this.emissionProperty, Color.Lerp(Color.black, Color.yellow * 3.4f, illum));
                }

                yield return null;
            }

            windowFlickers++;
        }
    }
}
