/*
 * Shared base for playable assets. It holds the delay, output mixer group and probability
 * settings, and tracks live instances and voices in runtime-only collections. The Delay coroutine
 * waits and then requests play on an instance. ReturnsInstance recurses through MPlayable items to
 * report whether playback yields an instance.
 */
using System.Collections.Generic;
using Caldavo;
using UnityEngine;

/// <summary>Base class for all Caldavo playable structures, and all playbacks</summary>
[System.Serializable]
public class MObject : Caldavo.Assets.AssetBase, ISerializationCallbackReceiver
{
    public float PlaybackDelay;
    public float RandomDelay;

    [SerializeField]
    public MMixerGroup OutputGroup = null;

    public float Probability = 100;

    /// <summary>
    /// Each read draws a new value. PlaybackDelay 0.5 with RandomDelay 0.2 gives a time between 0.5
    /// and 0.7.
    /// </summary>
    internal float _delayTime { get { return PlaybackDelay + Random.Range(0f, RandomDelay); } }

    public virtual bool ReturnsInstance
    {
        get 
        {
            // An MSound always yields an instance. Any other MPlayable does so only if one of its
            // items holds an MObject that does, and that check recurses.
            if (this is MPlayable)
            {
                if (this is MSound)
                    return true;

                var plc = this as MPlayable;

                for (int i = 0; i < plc.PItems.Count; i++)
                {
                    var content = plc.PItems[i].Content as MObject;
                    if (content != null && content.ReturnsInstance)
                        return true;
                }
            }
            return false;
        }
    }

    [System.NonSerialized]
    internal HashedPoolableList<MInstance> activeInstances = new HashedPoolableList<MInstance>();
    [System.NonSerialized]
    internal HashSet<MInstance> inActiveInstances = new HashSet<MInstance>();

    [System.NonSerialized]
    internal HashedPoolableList<MVoice> activeVoices = new HashedPoolableList<MVoice>();
    [System.NonSerialized]
    internal HashSet<MVoice> inActiveVoices = new HashSet<MVoice>();

    public virtual void OnBeforeSerialize()
    {
    }

    public virtual void OnAfterDeserialize()
    {
    }

    internal System.Collections.IEnumerator Delay(float time, MInstance inst)
    {
        yield return MYielders.Get(time);
        inst.RequestPlay(-1f, 0);
    }
}
