using System;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Base for anything the CampaignRunner can start. started and runTime are in ParkInfo.ParkTime
/// units and are serialized with the park.
/// </summary>
public abstract class AbstractCampaign : SerializedRawObject
{
    [Serialized] public int started;
    [Serialized] public int runTime;

    public abstract void tick();
    public abstract void start();
    public abstract void end();

    #region Money
    public abstract float getCost();
    #endregion

    #region Human Readable
    public abstract string getName();
    public abstract bool isFullySetUp();
    public abstract int[] getRuntimes();
    public abstract string getEndingNotificationText();
    public abstract string getEndingNotificationAdditionalText();
    public abstract void onEndingNotificationClicked();
    #endregion

    #region Runtime Relation
    /// <summary>
    /// Ticks since start. The runner ends the campaign once this reaches runTime.
    /// </summary>
    public int runningFor => ParkInfo.ParkTime - started;

    /// <summary>
    /// Negative while the campaign runs. It reaches zero at the scheduled end.
    /// </summary>
    public int endedFor => ParkInfo.ParkTime - (started + runTime);

    public void setRunTime(int runTime)
    {
        this.runTime = runTime;
    }
    #endregion

    #region Comparison
    /// <summary>
    /// Two campaigns are seen as same, if their advertisables are the same for instance.
    /// <br/> This is used for calculation effectiveness,
    /// a campaign is effective if no other campaigns is running for the same game object or concept
    /// </summary>
    public abstract bool sameCampaign(AbstractCampaign other);
    #endregion
    
}
