/*
 * Each addTrash stores only what still fits, so Contents never exceeds volume. Each change, from
 * addTrash or empty, runs through onContentsChanged, which swaps the displayed fill model and then
 * raises OnContentsChanged. empty also counts the emptying, clears reservedForEmptying and reports
 * the bin to EventManager. Contents is saved except in blueprints, and the two counters are also
 * left out of scenarios. reservedForEmptying is never saved.
 */
using System;
using UnityEngine;

/// <summary>
/// A trash bin on a path. Guests throw their trash into it until it is full; janitors empty it once it is
/// filled up to requiresEmptyingThreshold and carry the trash bag away.
/// </summary>
public class TrashBin : PathAttachment
{
    public delegate void OnContentsChangedHandler();

    public event OnContentsChangedHandler OnContentsChanged;

    private const float requiresEmptyingThreshold = 0.5f;

    // how much trash fits in
    public float volume = 1f;

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint)]
    public float Contents { get; private set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public int timesEmptied { get; private set; }

    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint | SerializationContext.Context.Scenario)]
    public float totalCollectedVolume { get; private set; }

    [NonSerialized]
    public bool reservedForEmptying;

    private GameObject fillStateInstance;
    private int fillStateIndex = -1;

    public override void Initialize()
    {
        base.Initialize();

        updateFillState();
    }

    public void addTrash(Trash trash)
    {
        // Clamped to the free room: with volume 1 and Contents 0.8, trash of 0.5 adds 0.2. A full
        // bin adds 0, so the method returns without counting anything or raising the event.
        float added = Mathf.Min(trash.volume, volume - Contents);
        if (added <= 0)
        {
            return;
        }

        Contents += added;
        totalCollectedVolume += added;

        onContentsChanged();
    }

    public void empty()
    {
        Contents = 0;
        timesEmptied++;
        reservedForEmptying = false;

        EventManager.Instance.RaiseOnBinEmptied(this);

        onContentsChanged();
    }

    public bool isFull()
    {
        return Contents >= volume;
    }

    public bool requiresEmptying()
    {
        // With the threshold at 0.5 and volume 1, emptying is needed from Contents 0.5 onward,
        // well before isFull.
        return Contents >= volume * requiresEmptyingThreshold;
    }

    private void onContentsChanged()
    {
        updateFillState();

        if (OnContentsChanged != null)
        {
            OnContentsChanged();
        }
    }

    /// <summary>
    /// Shows the fill state object of AssetManager.trashBinFillStateGOs that belongs to how full the bin is.
    /// </summary>
    private void updateFillState()
    {
        GameObject[] fillStateGOs = ScriptableSingleton<AssetManager>.Instance.trashBinFillStateGOs;
        if (isPreview || fillStateGOs == null || fillStateGOs.Length == 0)
        {
            return;
        }

        // A volume of 0 or less counts as full, which also avoids dividing by zero.
        float fillState = volume > 0 ? Mathf.Clamp01(Contents / volume) : 1f;
        // With 4 models, a fill of 0.6 gives floor(2.4) = 2. A full bin gives 4, which is capped
        // to the last index, 3.
        int index = Mathf.Min(fillStateGOs.Length - 1, Mathf.FloorToInt(fillState * fillStateGOs.Length));
        // fillStateIndex starts at -1, so the first call always builds a model; later calls
        // rebuild only when the index changes.
        if (index == fillStateIndex)
        {
            return;
        }

        fillStateIndex = index;

        if (fillStateInstance != null)
        {
            Destroy(fillStateInstance);
            fillStateInstance = null;
        }

        // An empty slot in the array leaves the bin with no fill model shown.
        if (fillStateGOs[index] != null)
        {
            fillStateInstance = Instantiate(fillStateGOs[index], transform);
            fillStateInstance.transform.localPosition = Vector3.zero;
            fillStateInstance.transform.localRotation = Quaternion.identity;
        }
    }

    public override void onOpenInfoWindow()
    {
        Parkitect.UI.TrashBinInfoWindow window = Parkitect.UI.UIWindowsController.Instance.spawnWindowFromPrefab<Parkitect.UI.TrashBinInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.trashBinInfoWindowGO, this);
        window.setObject(this);
    }
}
