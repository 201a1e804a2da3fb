/*
 * Draws a smooth ribbon mesh, with direction arrows, through points added by addPoint. draw
 * rebuilds everything. It destroys the old arrows, computes two control points for each interior
 * point, and feeds sampled positions and tangents to a PlaneExtruder, whose mesh is converted into
 * this object's local space. With more than two points, the first and last spans are quadratic
 * curves and the inner spans cubic Segments, with an arrow at the start of every span and at the
 * path's end. clear only empties the point list, so draw must run again before the visuals change.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class BezierPath : MonoBehaviour
    {
        public GameObject arrowSpriteGO;
        public Material material;
        public Color color;

        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;

        public float smoothing = 0.5f;
        public float lineWidth = 0.1f;

        public Material materialInstance { get; private set; }

        private System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
        private System.Collections.Generic.List<GameObject> arrows = new System.Collections.Generic.List<GameObject>();

        private void Awake()
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshFilter = gameObject.AddComponent<MeshFilter>();

            // A material copy, so the colour set in draw doesn't change the shared asset.
            materialInstance = Object.Instantiate(material);
        }

        public void addPoint(Vector3 point)
        {
            points.Add(point);
        }

        public void clear()
        {
            points.Clear();
        }

        public void draw()
        {
            materialInstance.color = color;

            //destroy old arrows
            for (int i = arrows.Count - 1; i >= 0; i--)
                Destroy(arrows[i]);
            arrows.Clear();

            // Fewer than two points can't form a span, so no new mesh is built.
            if (points.Count < 2)
                return;

            var extruder = new PlaneExtruder(lineWidth);
            extruder.setUVRange(0, 1, 1, 1);

            // Exactly two points give a straight strip in which both ends use the direction p1−p0,
            // with an arrow at each end.
            if (points.Count <= 2)
            {
                extruder.extrude(points[0], points[1]-points[0] ,Vector3.down);
                extruder.extrude(points[1], points[1] - points[0], Vector3.down);

                addArrow(points[0], points[1] - points[0] ,Vector3.down);
                addArrow(points[1], points[1] - points[0], Vector3.down);
            }
            else
            {
                System.Collections.Generic.List<Vector3> calculatedPoints = new System.Collections.Generic.List<Vector3>();

                // For each interior point P[i+1], the chord from P[i] to P[i+2] gives the tangent.
                // Two control points are placed along it, split in proportion to the neighbouring
                // span lengths, so calculatedPoints ends with 2·(n−2) entries. Example: smoothing
                // 0.5 with spans 1 and 3 gives f1 = 0.125 toward the previous point and f2 = 0.375
                // toward the next.
                for (int i = 0; i < points.Count - 2; i++)
                {
                    float an = Vector3.Distance(points[i], points[i + 1]);
                    float an1 = Vector3.Distance(points[i + 1], points[i + 2]);

                    float f1 = smoothing*an/(an + an1);
                    float f2 = smoothing - f1;

                    calculatedPoints.Add(points[i + 1] + f1 * (points[i] - points[i + 2]));
                    calculatedPoints.Add(points[i + 1] - f2 * (points[i] - points[i + 2]));
                }

                System.Collections.Generic.List<Segment> segments = new System.Collections.Generic.List<Segment>();

                // Segment i runs from P[i] to P[i+1]. It uses P[i]'s outgoing control (index 2i−1)
                // and P[i+1]'s incoming control (index 2i). The first and last spans are left out
                // because their outer ends have no control point. With three points, this loop
                // doesn't run at all.
                for (int i = 1; i < points.Count - 2; i++)
                {
                    var segment = new Segment();
                    segment.p0 = points[i];
                    segment.p1 = calculatedPoints[2 * i - 1];
                    segment.p2 = calculatedPoints[2 * i];
                    segment.p3 = points[i + 1];

                    segments.Add(segment);
                }

                int divisions = 10;

                //start segment
                for (int i = 0; i < divisions; i++)
                {
                    float t = i / (float)divisions;
                    float t2 = 1-t;

                    Vector3 p0 = points[0];
                    Vector3 p1 = calculatedPoints[0];
                    Vector3 p2 = points[1];

                    // Quadratic Bézier position and its derivative, used as the extrusion
                    // direction.
                    Vector3 position = t2 * t2 * p0 + 2 * t2 * t * p1 + t * t * p2;
                    Vector3 tangent = 2*t2*(p1-p0) + 2*t*(p2-p1);

                    extruder.extrude(position, tangent, Vector3.down);

                    if (i == 0)
                        addArrow(position, tangent, Vector3.down);
                }

                foreach (Segment segment in segments)
                {
                    for (int i = 0; i < divisions; i++)
                    {
                        // t goes from 0 to 0.9 so a shared end point is not extruded twice.
                        float t = i / (float) divisions;

                        Vector3 position = segment.getPoint(t);
                        Vector3 tangent = segment.getTangentPoint(t);

                        extruder.extrude(position, tangent, Vector3.down);

                        if (i == 0)
                            addArrow(position , tangent ,Vector3.down);
                    }
                }

                //end segment
                for (int i = 0; i <= divisions; i++)
                {
                    float t = i / (float)divisions;
                    float t2 = 1 - t;

                    Vector3 p0 = points[points.Count - 2];
                    Vector3 p1 = calculatedPoints[calculatedPoints.Count - 1];
                    Vector3 p2 = points[points.Count - 1];

                    Vector3 position = t2 * t2 * p0 + 2 * t2 * t * p1 + t * t * p2;
                    Vector3 tangent = 2 * t2 * (p1 - p0) + 2 * t * (p2 - p1);

                    extruder.extrude(position, tangent, Vector3.down);

                    if (i == 0 || i == divisions)
                        addArrow(position, tangent, Vector3.down);
                }
            }

            meshRenderer.sharedMaterial = materialInstance;

            Matrix4x4 transform = this.transform.worldToLocalMatrix;//only needed to convert world space to local space

            meshFilter.mesh = extruder.getMesh(transform);
        }

        private void addArrow(Vector3 position, Vector3 tangent, Vector3 normal)
        {
            // Without an arrow prefab the ribbon is still drawn, just with no arrows.
            if (arrowSpriteGO == null) 
                return;

            GameObject arrow = Instantiate(arrowSpriteGO) as GameObject;
            arrow.transform.parent = transform;
            arrow.transform.position = position;
            // The arrow faces along the tangent with Vector3.down as its up direction.
            arrow.transform.rotation = Quaternion.LookRotation(tangent , normal);

            SpriteRenderer spriteRenderer = arrow.GetComponentInChildren<SpriteRenderer>();
            spriteRenderer.color = color;

            this.arrows.Add(arrow);
        }
    }

    /// <summary>
    /// A cubic Bézier span with end points p0 and p3 and control points p1 and p2.
    /// </summary>
    struct Segment
    {
        public Vector3 p0;
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 p3;

        public Vector3 getPoint(float t)
        {
            float t2 = 1 - t;

            return t2*t2*t2*p0 + 3*t2*t2*t*p1 + 3*t2*t*t*p2 + t*t*t*p3;
        }

        public Vector3 getTangentPoint(float t)
        {
            Vector3 a = (p1 - p0)*3;
            Vector3 b = (p2 - p1)*3;
            Vector3 c = (p3 - p2)*3;

            float t2 = 1 - t;

            // Returns the normalised derivative, so the result is a direction rather than a point.
            // At t = 0 it points from p0 toward p1, and a zero derivative normalises to the zero
            // vector.
            return (t2*t2*a + 2*t2*t*b + t*t*c).normalized;
        }
    }
}
