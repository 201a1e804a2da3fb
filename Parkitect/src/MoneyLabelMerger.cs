/*
 * Combines world-anchored money labels that arrive in a burst into one floating label. Labels with
 * useWorldPosition wait in labels, while screen-positioned ones skip the queue and appear at once.
 * The toShowLabels flag marks frames that received a queued label, and LateUpdate flushes the
 * queue only in a frame with no new arrivals, so labels from consecutive frames merge into one.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoneyLabelMerger : MonoBehaviour
{
    public struct MoneyLabel
    {
        public enum Speed
        {
            SLOW,
            FAST
        }

        public bool useWorldPosition;

        public Vector3 screenOffset;

        public Vector3 worldPosition;

        public Vector3 screenPosition;

        public float money;

        public Speed speed;
    }

    private static MoneyLabelMerger __instance;

    private bool toShowLabels;

    private readonly List<MoneyLabel> labels = new List<MoneyLabel>();

    /// <summary>
    /// Creates the single instance from the UI asset prefab on first access.
    /// </summary>
    public static MoneyLabelMerger Instance
    {
        get
        {
            if (__instance == null)
            {
                __instance = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelMergerGO);
            }
            return __instance;
        }
    }

    public void AddLabel(MoneyLabel label)
    {
        if (!label.useWorldPosition)
        {
            this.showLabel(label);
            return;
        }
        this.labels.Add(label);
        this.toShowLabels = true;
    }

    /// <summary>
    /// Example: labels added in frame 10 set the flag, so LateUpdate in frame 10 only clears it;
    /// with no adds in frame 11, LateUpdate in frame 11 shows the merged label.
    /// </summary>
    public void LateUpdate()
    {
        if (!this.toShowLabels)
        {
            this.show();
        }
        this.toShowLabels = false;
    }

    public void show()
    {
        if (this.labels.Count == 0)
        {
            return;
        }
        MoneyLabel moneyLabel = new MoneyLabel
        {
            money = 0f,
            worldPosition = Vector3.zero,
            useWorldPosition = true,
            speed = MoneyLabel.Speed.FAST
        };
        // Sums money, averages positions, and uses SLOW if any queued label was SLOW, else FAST.
        // Example: +5 at (0,0,0) SLOW and -2 at (2,0,4) FAST give +3 at (1,0,2), SLOW. The merged
        // label keeps a zero screenOffset, and the early return above keeps the division from
        // running on an empty queue.
        for (int i = 0; i < this.labels.Count; i++)
        {
            moneyLabel.money += this.labels[i].money;
            moneyLabel.worldPosition += this.labels[i].worldPosition;
            if (this.labels[i].speed == MoneyLabel.Speed.SLOW)
            {
                moneyLabel.speed = MoneyLabel.Speed.SLOW;
            }
        }
        moneyLabel.worldPosition /= this.labels.Count;
        this.showLabel(moneyLabel);
        this.labels.Clear();
    }

    /// <summary>
    /// Instantiates a new label object for each call and hands it the whole struct; nothing appears
    /// in the scenario editor.
    /// </summary>
    public void showLabel(MoneyLabel label)
    {
        if (GameController.Instance.isInScenarioEditor)
        {
            return;
        }
        Parkitect.UI.MoneyLabel moneyLabel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
        moneyLabel.label = label;
        if (label.speed == MoneyLabel.Speed.FAST)
        {
            moneyLabel.floatAwayFast();
        }
        else
        {
            moneyLabel.floatAwaySlow();
        }
    }
}
