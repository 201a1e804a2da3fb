/*
 * Drives a preview ghost train that is never serialized. Awake hooks the train's derail and
 * station events. reset sets the train length, places the train at the track's starting position
 * with zero speed and closed restraints, and clears the direction-change count. Update does three
 * things. It resets the run once velocity changes sign more than once. It refreshes an optional
 * tooltip showing time and velocity. While the game is paused at timeScale 0, it ticks the train
 * itself in fixed 0.02 s steps of unscaled time. Reaching a station sends the train straight out
 * again, and derailing starts it over.
 */
using UnityEngine;
using Parkitect.UI;
public class GhostTrainControl : MonoBehaviour
{

    public Material ghostMaterial;
    
    private Train train;
    private const int allowedDirectionChanges = 1;
    private int directionChanges = 0;

    private float previousVelocity;

    private WorldTooltip statsTooltip;

    private float accumulatedTime;

    private void Awake()
    {
        train = GetComponent<Train>();
        train.dontSerialize = true;
        train.isPreview = true;
        train.OnDerailed += onDerail;
        train.OnReachedStation += onReachedStation;
    }

    private void Start()
    {
        reset();
    }

    private void Update()
    {
        // Mathf.Sign gives 1 for zero, so a stop does not count. Rolling backward counts once, and
        // reversing again triggers reset.
        if (Mathf.Sign(train.velocity) != Mathf.Sign(previousVelocity))
        {
            directionChanges++;
            if (directionChanges > allowedDirectionChanges)
            {
                reset();
            }

        }

        previousVelocity = train.velocity;

        if (statsTooltip != null && train.statsTracker != null) { 
            string statsString = I18N.GetString("Time: {0}", TextUtility.formatTime(Mathf.FloorToInt(train.statsTracker.time)));
            statsString += "\n" + I18N.GetString("Velocity: {0}", TextUtility.formatVelocity(train.velocity));
            statsTooltip.setData(train.transform.position + train.transform.up * 0.5f, statsString);
        }

        if(Time.timeScale == 0)
        {
            accumulatedTime += Time.unscaledDeltaTime;
            // Fixed steps use unscaled time. For example, 0.05 s accumulated gives two ticks and
            // leaves 0.01 for the next frame.
            while (accumulatedTime > 0.02f)
            {
                accumulatedTime -= 0.02f;
                train.tick(0.02f);
            }
        }
    }

    private void OnDestroy()
    {
        removeStatsTooltip();
    }

    private void removeStatsTooltip()
    {
        if (statsTooltip != null)
        {
            Destroy(statsTooltip.gameObject);
        }
    }

    public void showStats(bool enabled)
    {
        // Any existing tooltip is destroyed first, so a second call with true still leaves only
        // one.
        removeStatsTooltip();

        if (enabled)
        {
            statsTooltip = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.worldTooltipGO);
            statsTooltip.showInstantly();
        }
    }

    protected int getTrainLength()
    {
        // The ride's configured length is capped by what calculateMaxTrainLength reports for this
        // track.
        return Mathf.Min(train.track.TrackedRide.trainLength, train.track.calculateMaxTrainLength());
    }

    protected void onDerail()
    {
        reset();
        train.track.trains.Add(train);
    }

    protected void onReachedStation(Station station)
    {
        updateTrainLength();
        // The train leaves from a standstill.
        train.velocity = 0;
        train.leaveStation(station.stationController);
    }

    private void reset()
    {
        updateTrainLength();
        train.track.setTrainToStartingPosition(train);
        train.velocity = 0f;
        directionChanges = 0;
        train.setRestraintsClosed();
    }

    private void updateTrainLength()
    {
        train.setTrainLength(getTrainLength());
        // This runs after every length change, so whatever cars the train has now are marked
        // non-serialized and lose CustomColors. The whole hierarchy is then switched to
        // ghostMaterial.
        foreach (Car car in train.cars)
        {
            car.dontSerialize = true;    
            Destroy(car.GetComponent<CustomColors>());
        }
        transform.turnIntoMaterial(ghostMaterial);
    }

}
