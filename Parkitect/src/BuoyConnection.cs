using UnityEngine;

public class BuoyConnection : MonoBehaviour
{
    private LineRenderer lineRenderer;
    private bool isPreview;
    private Vector3[] positions;
    private Vector3 distance;

    public Buoy buoy1 { get; private set; }
    public Buoy buoy2 { get; private set; }

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
    }

    void Start()
    {
        // Starts disabled; only becoming visible turns updates on.
        OnBecameInvisible();
    }

    public void setBuoys(Buoy buoy1, Buoy buoy2, bool isPreview)
    {
        this.buoy1 = buoy1;
        this.buoy2 = buoy2;
        this.isPreview = isPreview;

        onBuoyDistanceChanged();
    }

    // only relevant when at least one of the buoys is a preview buoy
    private void onBuoyDistanceChanged()
    {
        distance = buoy2.hook.position - buoy1.hook.position;
        // Height is dropped so point count and sag depend on horizontal span only; hook heights
        // are blended separately.
        distance.y = 0;
        // One point per 0.1 of horizontal span, at least two so tDelta never divides by zero; a
        // span of 1.05 gives 11 points.
        positions = new Vector3[Mathf.Max(2, Mathf.CeilToInt(distance.magnitude / 0.1f))];

        lineRenderer.positionCount = positions.Length;

        updateLine();
    }

    private void updateLine()
    {
        for (int i = 0; i < positions.Length; i++)
        {
            float tDelta = (float)i / (positions.Length - 1);

            Vector3 pos = buoy1.hook.position + distance * tDelta;

            float groundDistance = distance.magnitude;
            float tWeighted = Mathf.Lerp(-groundDistance, groundDistance, tDelta);
            // Sag is (g² - tWeighted²) * 0.12: zero at both hooks, deepest midway; a span of 2
            // sags 0.48.
            pos.y = Mathf.Lerp(buoy1.hook.position.y, buoy2.hook.position.y, tDelta) - (-Mathf.Pow(tWeighted, 2) + Mathf.Pow(groundDistance, 2)) * 0.12f;

            positions[i] = pos;
        }
        lineRenderer.SetPositions(positions);
    }

    void LateUpdate()
    {
        if (buoy1 == null || buoy2 == null)
        {
            // if DestroyPart wasn't used, this would mean the specific buoys are being removed/destroyed
            // this means that the connection is also removed/destroyed at the same time, 
            // but just in case, we only have to return here
            return;
        }

        // Point count is sized once in setBuoys for placed buoys; only previews can move, so only
        // they resize.
        if (isPreview)
        {
            onBuoyDistanceChanged();
        }

        updateLine();
    }

    void OnBecameVisible()
    {
        this.enabled = true;
    }

    void OnBecameInvisible()
    {
        this.enabled = false;
    }
}
