/*
 * Draws one short-lived lightning bolt as a LineRenderer polyline from startPoint to endPoint,
 * then fades and destroys it. Start launches the Lightning coroutine, which repeatedly halves
 * segments with sideways jitter and sometimes spawns a thinner, less forking child bolt from a
 * midpoint. It then animates color and width for about half a second. setPoints or direct field
 * writes must happen before Start runs, because the shape is built on the coroutine's first step.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LightningBolt : MonoBehaviour
{
    [System.NonSerialized]
    public float maximumOffset = 10f;

    [System.NonSerialized]
    public float forkChance = 0.1f;

    [System.NonSerialized]
    public float width = 0.4f;

    private LineRenderer line;
    private List<Segment> segmentList = new List<Segment>();

    private Vector3 startPoint = Vector3.up;
    private Vector3 endPoint = Vector3.zero;

    private struct Segment
    {
        public Segment(Vector3 startPoint, Vector3 endPoint)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
        }

        public Vector3 startPoint;
        public Vector3 endPoint;
    }

    private void Start()
    {
        line = this.gameObject.GetComponent<LineRenderer>();

        StartCoroutine(Lightning());
    }

    public void setPoints(Vector3 start, Vector3 end)
    {
        this.startPoint = start;
        this.endPoint = end;
    }

    private System.Collections.IEnumerator Lightning()
    {
        segmentList.Add(new Segment(startPoint, endPoint));

        float offsetAmount = maximumOffset;

        // The number of passes grows with start height. A y of 35 gives y / 10 = 3.5, so i runs
        // from 0 to 3 for four passes; a y of 50 or more caps at five, and at or below 0 the bolt
        // stays one straight segment.
        for (int i = 0; i < System.Math.Min(startPoint.y / 10, 5); i++)
        {
            // Each pass splits every segment in two, so n passes yield 2^n segments, 32 at most.
            List<Segment> newList = new List<Segment>();
            foreach (Segment s in segmentList)
            {
                Vector3 mid = (s.startPoint + s.endPoint) / 2;
                // Jitter is only in x and z, so the bolt keeps its vertical spacing. offsetAmount
                // halves each pass, which keeps later kinks smaller.
                mid += new Vector3(Random.Range(-offsetAmount, offsetAmount), 0, Random.Range(-offsetAmount, offsetAmount));
                newList.Add(new Segment(s.startPoint, mid));
                newList.Add(new Segment(mid, s.endPoint));

                if (Random.value < forkChance)
                {
                    Vector3 psuedoEnd = mid - s.startPoint;

                    Vector3 pEndOffset = psuedoEnd + new Vector3(Random.Range(-offsetAmount, offsetAmount), 0, Random.Range(-offsetAmount, offsetAmount));
                    // The fork heads along the start-to-mid direction plus jitter, scaled to 70%
                    // and placed at mid.
                    Vector3 pEnd = ((pEndOffset) * 0.7f) + mid;

                    LightningBolt otherFork = GameObject.Instantiate(ScriptableSingleton<AssetManager>.Instance.lightningBoltGO);
                    // These fields are set right after Instantiate. The fork's Start, where its
                    // shape is built, runs later, so these are the values it uses.
                    otherFork.startPoint = mid;
                    otherFork.endPoint = pEnd;
                    otherFork.maximumOffset = offsetAmount;
                    otherFork.forkChance = forkChance / 2;
                    otherFork.width = width * 0.7f;
                }
            }

            segmentList = newList;

            offsetAmount *= 0.5f;
        }

        // positionCount is one more than the segment count: each segment contributes its start
        // point, and the last segment's end closes the line.
        line.positionCount = segmentList.Count + 1;
        line.SetPositions(segmentList.Select(s => s.startPoint).ToArray());
        line.SetPosition(segmentList.Count, segmentList.Last().endPoint);

        float t = 0f;
        while (t < 1f)
        {
            // t rises by 2 per second, so the fade lasts about 0.5 s. Over that time alpha goes
            // from 0 up to 1 while the width shrinks from width to 0.
            t = Mathf.Clamp01(t + Time.deltaTime * 2f);
            Color lightningColor = Color.white;
            lightningColor.a = t;
            float newWidth = Mathf.Lerp(width, 0, t);
            line.startColor = lightningColor;
            line.endColor = lightningColor;
            line.startWidth = newWidth;
            line.endWidth = newWidth;
            yield return null;
        }

        // The object removes itself when the animation ends. Forks are separate objects and end
        // through their own coroutine.
        GameObject.Destroy(this.gameObject);
    }
}
