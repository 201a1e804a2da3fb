/*
 * Abstract base for overlays that tint each coaster track segment by a per-segment statistic.
 * initialize spawns the stat label and caches the shader property IDs. Every 1.5 seconds, the
 * update coroutine makes sure each segment carries this visualizer's replacement material under
 * visualizerTag. Only where that entry is active does it resample the segment's stats into an
 * 11-value shader array and let subclasses fill a tooltip DataPoint. Unity's per-frame Update
 * shows a tooltip for the data point nearest the mouse, and onDestroy removes the materials,
 * tooltip and label.
 */
using System.Collections;
using Parkitect.UI;
using TMPro;
using UnityEngine;

public abstract class TrackedRideStatVisualizer : StatVisualizer
{
    public TrackedRide trackedRide;
    protected CoasterStatLabel statLabel;
    protected MaterialPropertyBlock materialPropertyBlock;

    /// <summary>
    /// Segment count from the last pass. dataPoints is reallocated only when this count changes, so
    /// filled entries otherwise survive between passes.
    /// </summary>
    private int previousTrackLength = 0;
    /// <summary>
    /// One entry per segment, using the same index as trackSegments. Subclass updateVisualization
    /// overrides write it, and Update reads it for the tooltip.
    /// </summary>
    private DataPoint[] dataPoints;
    private WorldTooltip dataPointTooltip;

    /// <summary>
    /// Subclasses may replace these before calling base.initialize, which copies them into the
    /// property block.
    /// </summary>
    protected Color maxColor = new Color(0.8f, 0.0f, 0.0f);
    protected Color minColor = new Color(0.0f, 0.0f, 0.8f);

    /// <summary>
    /// Index of the data point whose tooltip is shown, or -1 for none. The tooltip is recreated
    /// only when this index changes.
    /// </summary>
    private int currentlyShownDataPoint = -1;

    private int propertyMaxColor;
    private int propertyMinColor;
    private int propertyMaxValue;
    private int propertyMinValue;
    private int propertyNeutralValue;
    private int propertyHasValues;
    private int propertyValues;

    /// <summary>
    /// Used by subclasses that apply one flat color instead of the value array.
    /// </summary>
    protected int propertyColor;

    protected override void initialize()
    {
        statLabel = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.coasterStatLabelGO);
        statLabel.rectTransform.position = trackedRide.getCameraFocusPoint();
        statLabel.rectTransform.ForceUpdateRectTransforms();

        // One block is shared by all segments and refilled before each SetPropertyBlock call.
        materialPropertyBlock = new MaterialPropertyBlock();
        this.propertyMaxColor = Shader.PropertyToID("MaxColor");
        this.propertyMinColor = Shader.PropertyToID("MinColor");
        this.propertyMaxValue = Shader.PropertyToID("MaxValue");
        this.propertyMinValue = Shader.PropertyToID("MinValue");
        this.propertyNeutralValue = Shader.PropertyToID("NeutralValue");
        this.propertyHasValues = Shader.PropertyToID("HasValues");
        this.propertyValues = Shader.PropertyToID("Values");
        this.propertyColor = Shader.PropertyToID("_Color");
        this.materialPropertyBlock.SetColor(this.propertyMaxColor, this.maxColor);
        this.materialPropertyBlock.SetColor(this.propertyMinColor, this.minColor);
    }

    public override IEnumerator update()
    {
        yield return new WaitForEndOfFrame();
        while (true)
        {
            if (this.previousTrackLength != trackedRide.Track.trackSegments.Count)
            {
                this.dataPoints = new DataPoint[trackedRide.Track.trackSegments.Count];
            }

            this.previousTrackLength = trackedRide.Track.trackSegments.Count;
            TrackSegment4 previousSegment = null;
            for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
            {
                TrackSegment4 segment = trackedRide.Track.trackSegments[i];

                MaterialReplacementManager materialReplacementManager =
                    segment.GetComponent<MaterialReplacementManager>();

                MaterialReplacementManager.ReplacementEntry replacementEntry = null;
                // Reuses the entry pushed under this tag on an earlier pass.
                if (materialReplacementManager != null)
                {
                    replacementEntry = materialReplacementManager.getReplacementEntry(this.visualizerTag);
                }
                else
                {
                    materialReplacementManager =
                        segment.gameObject
                            .AddComponent<MaterialReplacementManager>();
                }

                // Pushed once per segment. Later passes find it by tag instead of stacking
                // duplicates.
                if (replacementEntry == null)
                {
                    replacementEntry =
                        materialReplacementManager
                            .pushReplacementMaterial(
                                this.material,
                                null,
                                this.visualizerTag,
                                true);
                }

                // Written only when this visualizer's entry is the active one, so a segment
                // showing another replacement keeps its own look.
                if (materialReplacementManager.getActiveReplacementEntry() == replacementEntry)
                {
                    // previousSegment is the segment before this one in list order, or null for
                    // the first.
                    this.updateVisualization(segment, previousSegment, ref this.dataPoints[i]);
                }

                previousSegment = segment;
            }

            this.updateStatLabel();

            yield return new WaitForSeconds(1.50f);
        }
    }

    protected override void onDestroy()
    {
        // Segments may already be destroyed, so null entries are skipped.
        if (this.trackedRide != null && this.trackedRide.Track != null)
        {
            foreach (TrackSegment4 trackSegment in trackedRide.Track.trackSegments)
            {
                if (trackSegment == null) continue;
                Utility.destroyMaterialManager(
                    trackSegment.transform,
                    this.visualizerTag,
                    false);
            }
        }

        if (this.dataPointTooltip != null)
        {
            this.dataPointTooltip.kill();
        }

        Destroy(statLabel.gameObject);
    }

    protected abstract void updateStatLabel();

    /// <summary>
    /// Picks the data point whose screen position is closest to the mouse, comparing squared
    /// distances so no square roots are needed.
    /// </summary>
    private void Update()
    {
        if (this.dataPoints == null || this.dataPoints.Length <= 0)
        {
            return;
        }

        int showDataPoint = 0;
        float mouseDist = float.MaxValue;
        for (int i = 0; i < this.dataPoints.Length; i++)
        {
            DataPoint dataPoint = this.dataPoints[i];
            Vector2 dataPointScreenPos = Camera.main.WorldToScreenPoint(dataPoint.worldPosition);
            float mouseDistSqr = ((Vector2)Input.mousePosition - dataPointScreenPos).sqrMagnitude;
            if (mouseDistSqr < mouseDist)
            {
                showDataPoint = i;
                mouseDist = mouseDistSqr;
            }
        }

        // 625 is 25 pixels squared. Beyond that distance, or while the mouse is over a UI element,
        // no tooltip is shown.
        if (mouseDist > 625 || UIUtility.isMouseOverUIElement())
        {
            showDataPoint = -1;
        }

        if (showDataPoint != this.currentlyShownDataPoint )
        {
            this.currentlyShownDataPoint = showDataPoint;
            if (this.dataPointTooltip != null)
            {
                this.dataPointTooltip.kill();
            }
            
            if (showDataPoint >= 0)
            {
                DataPoint dataPoint = this.dataPoints[showDataPoint];
                this.dataPointTooltip = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.worldTooltipGO);
                this.dataPointTooltip.setData(dataPoint.worldPosition, dataPoint.text);
                this.dataPointTooltip.show();
            }
            
        }
    }

    /// <summary>
    /// Resamples the segment's stat points into 11 evenly spaced values over t from 0 to 1,
    /// interpolating linearly between points. It sends these values, along with the min, max and
    /// neutral bounds, to the segment's renderer.
    /// </summary>
    protected virtual void updateVisualization(
        TrackSegment4 segment,
        TrackSegment4 previousSegment,
        ref DataPoint dataPoint)
    {
        if (segment.statsDataPoints.Count <= 0)
        {
            //Probably not build yet. Abort and hope we are called again soon.
            return;
        }

        this.materialPropertyBlock.SetFloat(this.propertyMaxValue, this.getMaxValue(segment));
        this.materialPropertyBlock.SetFloat(this.propertyMinValue, this.getMinValue(segment));
        this.materialPropertyBlock.SetFloat(this.propertyNeutralValue, this.getNeutralValue(segment));
        this.materialPropertyBlock.SetFloat(this.propertyHasValues, 1);

        int lastFilledIndex = 0;
        float lastFilledT = 0.0f;

        // When a previous segment has stat points, slot 0 continues from its last value so colors
        // don't jump at the joint. Otherwise the segment's own first value is used.
        float lastValue = this.getDataPointValue(segment, segment.statsDataPoints[0]);
        if (previousSegment != null && previousSegment.statsDataPoints.Count > 0)
        {
            lastValue = this.getDataPointValue(
                previousSegment,
                previousSegment.statsDataPoints[previousSegment.statsDataPoints.Count - 1]);
        }

        float[] values = new float[11];
        values[0] = lastValue;

        for (int i = 0; i < segment.statsDataPoints.Count; i++)
        {
            TrackedRide.DataPoint statsDataPoint = segment.statsDataPoints[i];

            // Only the fractional part of t is kept, so a t of 2.35 maps to 0.35.
            float t = statsDataPoint.t - Mathf.FloorToInt(statsDataPoint.t);
            float tFilled = t * (values.Length - 1);
            int index = Mathf.FloorToInt(tFilled);
            // Fills every slot after the last filled one, up to this point's slot. For example, a
            // first point at t 0.35 gives tFilled 3.5 and slot 3, and slot 1 gets the value lerped
            // at 1/3.5, about 0.29. A point that lands in an already filled slot only updates
            // lastValue.
            for (int j = lastFilledIndex + 1; j <= index; j++)
            {
                values[j] = Mathf.Lerp(
                    lastValue,
                    this.getDataPointValue(segment, statsDataPoint),
                    Mathf.InverseLerp(lastFilledT, tFilled, j));
            }

            lastFilledIndex = index;
            lastFilledT = tFilled;
            lastValue = this.getDataPointValue(segment, statsDataPoint);
        }

        // Slots past the last stat point repeat that final point's value.
        for (int i = lastFilledIndex + 1; i < values.Length; i++)
        {
            values[i] = this.getDataPointValue(
                segment,
                segment.statsDataPoints[segment.statsDataPoints.Count - 1]);
        }

        this.materialPropertyBlock.SetFloatArray(
            this.propertyValues,
            values);

        segment.GetComponent<Renderer>().SetPropertyBlock(this.materialPropertyBlock);
    }

    protected abstract float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint);
    protected abstract float getMaxValue(TrackSegment4 segment);

    /// <summary>
    /// Unless a subclass overrides this, the shader receives the same number for min and max.
    /// </summary>
    protected virtual float getMinValue(TrackSegment4 segment)
    {
        return this.getMaxValue(segment);
    }

    protected virtual float getNeutralValue(TrackSegment4 segment)
    {
        return 0.0f;
    }

    /// <summary>
    /// Tooltip anchor and text for one segment. Both stay at their defaults until a subclass fills
    /// them.
    /// </summary>
    public struct DataPoint
    {
        public Vector3 worldPosition;
        public string text;
    }
}

/// <summary>
/// Airtime overlay. Points flagged with airtime take the whole segment's airtime and all other
/// points take 0. The scale runs from -1 up to the ride's largest segment airtime.
/// </summary>
public class VisualizeAirtime : TrackedRideStatVisualizer
{
    protected override void initialize()
    {
        base.initialize();
        this.legend.addEntry(Color.white, I18N.GetString("No air time"));
        this.legend.addEntry(this.maxColor, I18N.GetString("Air time"));
    }

    protected override void updateVisualization(
        TrackSegment4 segment,
        TrackSegment4 previousSegment,
        ref TrackedRideStatVisualizer.DataPoint dataPoint)
    {
        base.updateVisualization(segment, previousSegment, ref dataPoint);

        // The tooltip anchor is the track pivot at the segment's end, t = 1.
        dataPoint.worldPosition =
            segment.track.TrackedRide.meshGenerator.getTrackPivot(
                segment.getPoint(1.0f),
                segment.getNormal(1.0f));

        if (segment.statsDataPoints.Count > 0)
        {
            dataPoint.text = TextUtility.formatNumber(segment.airtime, 2) + " s";
        }
    }

    protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
    {
        return dataPoint.hasAirtime ? segment.airtime : 0.0f;
    }

    protected override float getMaxValue(TrackSegment4 segment)
    {
        return this.trackedRide.stats.maxSegmentAirtime;
    }

    protected override float getMinValue(TrackSegment4 segment)
    {
        return -1.0f;
    }

    protected override void updateStatLabel()
    {
        this.statLabel.text.text = I18N.GetString("Air time");
        this.statLabel.secondaryText.text = I18N.GetString("Total: {0}", TextUtility.formatTimeSeconds(this.trackedRide.stats.airTime));
    }
}
