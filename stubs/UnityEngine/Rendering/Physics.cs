// Part of the stand-in for the Unity engine (see README.md): physics. Rays hit the box, sphere and mesh colliders of active
// objects, triggers are told each fixed step which colliders they start and stop overlapping, and the object under the
// mouse gets the mouse messages before Update; rigid bodies hold their values and nothing is simulated (no forces, no
// collisions).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Collide = 2
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];
    }

    public class Collider : Component
    {
        // every collider made, for the queries (destroyed ones are dropped as they are met)
        internal static readonly List<Collider> all = new List<Collider>();

        public bool isTrigger;

        public Collider()
        {
            all.Add(this);
        }

        // the box the collider takes up in the world
        public Bounds bounds
        {
            get { return Renderer.TransformBounds(transform.localToWorldMatrix, LocalBounds()); }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        // where the ray enters this collider within maxDistance
        internal bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            float distance;
            Vector3 point, normal;
            bool entered = IntersectLocalRay(toLocal.MultiplyPoint3x4(ray.origin), toLocal.MultiplyVector(ray.direction), out distance, out point, out normal) && distance <= maxDistance;
            hit = entered ? new RaycastHit { point = transform.localToWorldMatrix.MultiplyPoint3x4(point), normal = toLocal.transpose.MultiplyVector(normal).normalized, distance = distance, collider = this } : default(RaycastHit);
            return entered;
        }

        // the distance along the ray (origin and direction in the collider's local space) to where it enters its box (a ray
        // that starts inside does not enter it), and the local point and the normal of the face there
        internal virtual bool IntersectLocalRay(Vector3 origin, Vector3 direction, out float distance, out Vector3 point, out Vector3 normal)
        {
            Bounds box = LocalBounds();
            bool entered = box.IntersectRay(new Ray(origin, direction), out distance) && distance >= 0f;
            distance /= direction.magnitude;
            point = origin + direction * distance;
            normal = Vector3.zero;
            float nearest = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float offFace = Mathf.Abs(point[i] - (direction[i] > 0f ? box.min[i] : box.max[i]));
                if (direction[i] != 0f && offFace < nearest)
                {
                    nearest = offFace;
                    normal = (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward) * -Mathf.Sign(direction[i]);
                }
            }
            return entered;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, size);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, Vector3.one * (2f * radius));
        }

        internal override bool IntersectLocalRay(Vector3 origin, Vector3 direction, out float distance, out Vector3 point, out Vector3 normal)
        {
            Vector3 offset = origin - center;
            float a = Vector3.Dot(direction, direction), b = Vector3.Dot(offset, direction), c = Vector3.Dot(offset, offset) - radius * radius;
            float discriminant = b * b - a * c;
            distance = (-b - Mathf.Sqrt(Mathf.Max(discriminant, 0f))) / a;
            normal = offset + direction * distance;
            point = center + normal;
            return discriminant >= 0f && c > 0f && distance >= 0f;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Bounds LocalBounds()
        {
            return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
        }

        private const float EdgeTolerance = 1E-5f;

        // the nearest front face of the mesh's triangles that the ray meets; the point is on the face itself
        internal override bool IntersectLocalRay(Vector3 origin, Vector3 direction, out float distance, out Vector3 point, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            point = normal = Vector3.zero;
            float boxDistance;
            if (sharedMesh == null || !LocalBounds().IntersectRay(new Ray(origin, direction), out boxDistance))
            {
                return false;
            }
            Vector3[] vertices = sharedMesh.m_Vertices;
            foreach (int[] triangles in sharedMesh.TriangleLists())
            {
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    Vector3 a = vertices[triangles[t]], edge1 = vertices[triangles[t + 1]] - a, edge2 = vertices[triangles[t + 2]] - a;
                    // Möller-Trumbore; a positive determinant is a face turned towards the ray (clockwise seen from it)
                    Vector3 p = Vector3.Cross(direction, edge2);
                    float determinant = Vector3.Dot(edge1, p);
                    if (determinant <= 1E-12f)
                    {
                        continue;
                    }
                    Vector3 toOrigin = origin - a, q = Vector3.Cross(toOrigin, edge1);
                    float u = Vector3.Dot(toOrigin, p) / determinant, v = Vector3.Dot(direction, q) / determinant, hit = Vector3.Dot(edge2, q) / determinant;
                    // a ray through an edge or corner that triangles share hits one of them, whatever the rounding
                    if (hit >= 0f && hit < distance && u >= -EdgeTolerance && v >= -EdgeTolerance && u + v <= 1f + EdgeTolerance)
                    {
                        distance = hit;
                        point = a + edge1 * u + edge2 * v;
                        normal = Vector3.Cross(edge1, edge2);
                    }
                }
            }
            return distance < float.PositiveInfinity;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7f;
        public bool isKinematic;
        public bool detectCollisions = true;

        // Nothing is simulated, so forces change nothing.
        public void AddTorque(Vector3 torque)
        {
        }
    }

    public class ConstantForce : Behaviour
    {
        public Vector3 force;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        public bool enableCollision;
    }

    public class SpringJoint : Joint
    {
        public float spring = 10f;
        public float maxDistance;
    }

    public static class Physics
    {
        // pairs of a trigger and a collider that overlapped at the last fixed step
        private static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        // the object that was under the mouse in the frame before
        private static GameObject mouseOver;

        // nothing collides, so there is nothing to ignore
        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
        }

        // triggers are hit too, as Unity's default has it
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return RaycastAll(ray, maxDistance, layerMask).Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        // every collider the ray enters within maxDistance, of an active object on one of the mask's layers, nearest first
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Colliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                RaycastHit hit;
                if (collider.Raycast(ray, maxDistance, out hit))
                {
                    hits.Add(hit);
                }
            }
            // sorted nearest first, where Unity's RaycastAll gives the hits in no set order
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        internal static List<Collider> Colliders()
        {
            Collider.all.RemoveAll(collider => collider == null);
            return Collider.all.FindAll(collider => collider.gameObject.activeInHierarchy);
        }

        // one fixed step: a trigger and a collider (one of them on a rigid body) that start to overlap are each sent
        // OnTriggerEnter with the other, those that stop OnTriggerExit
        internal static void SendTriggerMessages()
        {
            List<Collider> colliders = Colliders();
            HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider trigger in colliders)
            {
                if (!trigger.isTrigger)
                {
                    continue;
                }
                foreach (Collider other in colliders)
                {
                    if (other != trigger && (!other.isTrigger || trigger.GetInstanceID() < other.GetInstanceID())
                        && (trigger.GetComponentInParent<Rigidbody>() != null || other.GetComponentInParent<Rigidbody>() != null) && Overlap(trigger, other))
                    {
                        now.Add(new KeyValuePair<Collider, Collider>(trigger, other));
                    }
                }
            }
            // OnTriggerStay is never sent, unlike Unity, which sends it every step while a pair
            // overlaps.
            foreach (KeyValuePair<Collider, Collider> pair in now)
            {
                if (!touching.Contains(pair))
                {
                    Send(pair, "OnTriggerEnter");
                }
            }
            foreach (KeyValuePair<Collider, Collider> pair in touching)
            {
                if (!now.Contains(pair) && pair.Key != null && pair.Value != null)
                {
                    Send(pair, "OnTriggerExit");
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        // spheres by their distance, a sphere and a box by the box's point nearest the sphere's centre, anything else by
        // the boxes the two take up in the world
        private static bool Overlap(Collider a, Collider b)
        {
            SphereCollider sphere = a as SphereCollider ?? b as SphereCollider;
            Collider other = sphere == a ? b : a;
            if (sphere == null || other is MeshCollider)
            {
                // boxes and meshes are tested by their world-aligned boxes, so rotated colliders
                // can overlap here where Unity's exact shapes would not
                return a.bounds.Intersects(b.bounds);
            }
            Vector3 centre = sphere.transform.TransformPoint(sphere.center);
            Vector3 scale = sphere.transform.lossyScale;
            float radius = sphere.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            Vector3 nearest = other.transform.TransformPoint(Vector3.Max(other.LocalBounds().min, Vector3.Min(other.LocalBounds().max, other.transform.InverseTransformPoint(centre))));
            return (other is SphereCollider ? Vector3.Distance(centre, other.transform.TransformPoint(((SphereCollider)other).center)) - other.bounds.extents.x : Vector3.Distance(centre, nearest)) <= radius;
        }

        // each frame before Update, as Unity does: the object of the nearest collider under the mouse along the main camera's
        // ray (not on the Ignore Raycast layer) is sent OnMouseDown when the left button is pressed over it and OnMouseEnter
        // when the mouse comes over it, and the one before it OnMouseExit when the mouse leaves it (the messages the game defines)
        internal static void SendMouseMessages()
        {
            // only the main camera's ray is tried, where Unity tries every camera
            Camera camera = Camera.main;
            RaycastHit hit;
            GameObject over = camera != null && Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit, camera.farClipPlane, camera.cullingMask & ~(1 << 2)) ? hit.collider.gameObject : null;
            if (Input.GetMouseButtonDown(0))
            {
                SendTo(over, null, "OnMouseDown");
            }
            if (over != mouseOver)
            {
                SendTo(mouseOver, null, "OnMouseExit");
                SendTo(over, null, "OnMouseEnter");
                mouseOver = over;
            }
        }

        private static void Send(KeyValuePair<Collider, Collider> pair, string message)
        {
            SendTo(pair.Key.gameObject, pair.Value, message);
            SendTo(pair.Value.gameObject, pair.Key, message);
        }

        // a message to the scripts of an object (none when it is gone), with the other collider if the method takes it
        private static void SendTo(GameObject receiver, Collider other, string message)
        {
            if (receiver == null)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in receiver.GetComponents<MonoBehaviour>())
            {
                System.Reflection.MethodInfo method = Messages.FindByName(behaviour.GetType(), message, other, true);
                if (method != null)
                {
                    Runtime.Call(behaviour, method, method.GetParameters().Length == 1 ? new object[] { other } : new object[0]);
                }
            }
        }

        internal static void Reset()
        {
            Collider.all.Clear();
            touching.Clear();
            mouseOver = null;
        }
    }
}
