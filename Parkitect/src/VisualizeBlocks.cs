/*
 * Colors each track segment by block section instead of by a statistic, replacing the base update
 * coroutine. Every 1.5 seconds it walks the track from the first block end, gives each block a
 * distinct palette color by running block number, and paints non-block runs white. With no spawn
 * locations, or outside block-sectioned mode, every segment is white. Because the base coroutine
 * never runs here, dataPoints stays unset and the base Update shows no tooltips.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
public class VisualizeBlocks : TrackedRideStatVisualizer
{
    public override IEnumerator update()
    {
        yield return new WaitForEndOfFrame();
        while (true)
        {
            List<TrainSpawnLocation> spawnLocations = this.trackedRide.Track.TrainSpawnLocations;

            if (spawnLocations.Count <= 0 ||
                this.trackedRide.operationMode != TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
            {
                foreach (TrackSegment4 segment in this.trackedRide.Track.trackSegments)
                {
                    this.updateVisualization(segment, Color.white);
                }

                this.updateStatLabel();

                yield return new WaitForSeconds(1.50f);
                continue;
            }

            // The walk starts at the first block end after segment 0, so block numbering begins
            // there.
            int currentSegmentIndex = this.trackedRide.getNextBlockEndIndex(0);
            // Counts painted segments and ends the walk once the track's segment count is reached.
            int i = 0;
            int blockIndex = 0;
            while (i < this.trackedRide.Track.trackSegments.Count)
            {
                int nextBlockEndIndex = trackedRide.getNextBlockEndIndex(currentSegmentIndex);
                // A run counts as a block unless its first segment itself terminates a block
                // segment. Such runs stay white and do not advance blockIndex.
                bool hasBlock =
                    !this.trackedRide.Track.trackSegments[currentSegmentIndex].terminatesBlockSegment();

                // The run length is the index distance to the next block end.
                int remainingSegmentsInBlock = nextBlockEndIndex - currentSegmentIndex;
                for (int j = 0; j < remainingSegmentsInBlock; j++)
                {
                    TrackSegment4 segment = this.trackedRide.Track.trackSegments[currentSegmentIndex];

                    Color color = Color.white;
                    if (hasBlock)
                    {
                        color = ScriptableSingleton<AssetManager>.Instance.getDistinctColor(blockIndex);
                    }

                    this.updateVisualization(segment, color);

                    currentSegmentIndex = this.trackedRide.Track.getNextSegmentIndex(currentSegmentIndex);
                    i++;
                }

                if (hasBlock)
                {
                    blockIndex++;
                }
            }

            this.updateStatLabel();

            yield return new WaitForSeconds(1.50f);
        }
    }

    /// <summary>
    /// Uses the same material-manager setup as the base pass, but writes one flat _Color instead of
    /// the value array.
    /// </summary>
    private void updateVisualization(TrackSegment4 trackSegment, Color blockColor)
    {
        MaterialReplacementManager materialReplacementManager
            = trackSegment.GetComponent<MaterialReplacementManager>();
        MaterialReplacementManager.ReplacementEntry replacementEntry = null;
        if (materialReplacementManager != null)
        {
            replacementEntry = materialReplacementManager.getReplacementEntry(this.visualizerTag);
        }
        else
        {
            materialReplacementManager = trackSegment.gameObject.AddComponent<MaterialReplacementManager>();
        }

        if (replacementEntry == null)
        {
            replacementEntry = materialReplacementManager
                .pushReplacementMaterial(
                    this.material,
                    null,
                    this.visualizerTag,
                    true);
        }

        // Writes only while this tag's entry is the active one on the segment.
        if (materialReplacementManager.getActiveReplacementEntry() == replacementEntry)
        {
            this.materialPropertyBlock.SetColor(this.propertyColor, blockColor);
            trackSegment.GetComponent<Renderer>().SetPropertyBlock(this.materialPropertyBlock);
        }
    }

    protected override void updateStatLabel()
    {
        this.statLabel.text.text = I18N.GetString("Blocks");
        int blockCount = 0;
        if (this.trackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
        {
            // The block count is taken as the number of train spawn locations.
            blockCount = this.trackedRide.Track.TrainSpawnLocations.Count;
        }

        this.statLabel.secondaryText.text = I18N.GetString("{0} block sections", TextUtility.formatNumber(blockCount));
    }

    /// <summary>
    /// Constant zero, required by the abstract base.
    /// </summary>
    protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
    {
        return 0.0f;
    }

    protected override float getMaxValue(TrackSegment4 segment)
    {
        return 0.0f;
    }
}
