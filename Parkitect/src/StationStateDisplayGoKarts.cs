/*
 * Drives a row of start lights for a go-kart station. While the station is in
 * WAITING_FOR_STATE_DISPLAY, each isReady() call advances a countdown that lights lamps one by
 * one, then shows the final pair and reports ready. During ACTIVE, Update keeps counting; after a
 * delay, it returns to the idle pattern once any train has finished its laps. Opening or closing
 * the ride switches to the idle pattern or turns all lights off. Brightness is set per renderer
 * through a shared material property block.
 */
using UnityEngine;

public class StationStateDisplayGoKarts : StationStateDisplay
{
    /// <summary>
    /// Taken from the station's attraction in Start. It is used for state-change events and for lap
    /// checks.
    /// </summary>
    private TrackedRide trackedRide;

    [SerializeField]
    private MeshRenderer[] lights;

    /// <summary>
    /// Seconds since the start sequence began. Zero means idle, and Update does nothing then.
    /// </summary>
    private float countdown = 0f;

    private MaterialPropertyBlock materialPropertyBlock;
    private int lightDimmingID;

    private void Start()
    {
        trackedRide = stationController.getAttraction() as TrackedRide;
        trackedRide.OnStateChanged.mainThreadEvent += new MainThreadEvent<Attraction.State>.EventHandler(this.onRideStateChanged);
		
        materialPropertyBlock = new MaterialPropertyBlock();
        lightDimmingID = Shader.PropertyToID("_LightDimming");

        // Matches the initial lights to the station: the final pair if it is already running,
        // otherwise the idle pattern of lamps 0–2.
        if (stationController.getState() == StationController.State.ACTIVE)
        {
            setLightsOn(0, 3, false);
            setLightsOn(lights.Length - 2, lights.Length, true);
        }
        else
        {
            setLightsOn(0, 2, true);
            setLightsOn(3, lights.Length, false);
        }
    }

    void OnDestroy()
    {
        // Skips unsubscribing while the game is quitting.
        if (GameController.Instance.isQuittingGame)
            return;

        if (trackedRide != null)
        {
            trackedRide.OnStateChanged.mainThreadEvent -= new MainThreadEvent<Attraction.State>.EventHandler(this.onRideStateChanged);
        }
    }

    private void onRideStateChanged(Attraction.State previousState)
    {
        if (trackedRide.state == Attraction.State.CLOSED)
        {
            setLightsOn(0, lights.Length, false);
        }
        else
        {
            setLightsOn(0, 2, true);
            setLightsOn(3, lights.Length, false);
        }
    }

    /// <summary>
    /// Example with 5 lights: at countdown 1.2, lamps 0–1 are on and 2–4 off. At 3.0 and beyond,
    /// lamps 0–2 go off and 3–4 come on. The method returns true once the countdown exceeds 3.
    /// </summary>
    public override bool isReady()
    {
        countdown += Time.deltaTime;
        if (countdown < lights.Length - 2)
        {
            setLightsOn(0, (int)countdown, true);
            setLightsOn((int)countdown + 1, lights.Length, false);
        }
        else
        {
            setLightsOn(0, 3, false);
            setLightsOn(lights.Length - 2, lights.Length, true);
        }
        return countdown > (lights.Length - 2);
    }

    void Update()
    {
        if (countdown > 0)
        {
            if (stationController.getState() == StationController.State.ACTIVE)
            {
                countdown += Time.deltaTime;

                // Lap checks begin only after lights.Length + 5 seconds, which is 10 s with 5
                // lights.
                if (countdown > lights.Length + 5)
                {
                    for (int i = 0; i < trackedRide.Track.trains.Count; i++)
                    {
                        Train t = trackedRide.Track.trains[i];
                        // A single train reaching the lap count is enough to reset the countdown
                        // and the lights.
                        if (t.lap >= trackedRide.laps)
                        {
                            countdown = 0;
                            setLightsOn(0, 2, true);
                            setLightsOn(3, lights.Length, false);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// endIndex is inclusive and clamped to the array, so (0, 2) lights lamps 0, 1 and 2 and too
    /// large an end is harmless.
    /// </summary>
    private void setLightsOn(int startIndex, int endIndex, bool isOn)
    {
        for(int i = startIndex; i <= endIndex && i < lights.Length; i++)
        {
            setBrightness(lights[i], isOn ? 1f : 0f);
        }
    }

    private void setBrightness(MeshRenderer light, float brightness)
    {
        light.GetPropertyBlock(materialPropertyBlock);
        // The shader property is a dimming amount, so brightness 1 writes 0.
        materialPropertyBlock.SetFloat(lightDimmingID, 1f - brightness);
        light.SetPropertyBlock(materialPropertyBlock);
    }
}
