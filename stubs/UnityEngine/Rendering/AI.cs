// Part of the stand-in for the Unity engine (see README.md): navigation in its plainest working form. A navigation mesh is
// the top faces of the Box sources it is built from, within its bounds (across the ground), less the not-walkable
// modifier boxes and less where a not-walkable collider that CollectSources found (render meshes are not read) reaches
// up through them within the agent's height. Paths are straight lines on it; agents move along them at their speed in
// the loop's time and turn towards where they go.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathInvalid = 2
    }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; }

        public NavMeshPath()
        {
            status = NavMeshPathStatus.PathInvalid;
        }
    }

    public enum NavMeshCollectGeometry
    {
        RenderMeshes = 0,
        PhysicsColliders = 1
    }

    public enum NavMeshBuildSourceShape
    {
        Mesh = 0,
        Box = 2,
        ModifierBox = 5
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform;
        public Vector3 size;
        public NavMeshBuildSourceShape shape;
        public int area;

        // the collider a collected source stands for
        internal Collider collider;
    }

    public struct NavMeshBuildMarkup
    {
        public bool overrideArea;
        public int area;
        public Transform root;
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID;
        public float agentRadius;
        public float agentHeight;
        public bool overrideVoxelSize;
        public float voxelSize;
        public bool overrideTileSize;
        public int tileSize;
    }

    public sealed class NavMeshData : Object
    {
        private Vector3 position;
        private Quaternion rotation;
        private Bounds localBounds;
        private float agentHeight;
        private readonly List<NavMeshBuildSource> walkable = new List<NavMeshBuildSource>();
        private readonly List<NavMeshBuildSource> notWalkable = new List<NavMeshBuildSource>();

        internal NavMeshData(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        internal void Build(NavMeshBuildSettings settings, List<NavMeshBuildSource> sources, Bounds bounds)
        {
            agentHeight = settings.agentHeight;
            localBounds = bounds;
            walkable.Clear();
            notWalkable.Clear();
            foreach (NavMeshBuildSource source in sources)
            {
                // A collected collider never becomes walkable here, unlike Unity, which builds
                // walkable surface from collected geometry unless its area is Not Walkable.
                if (source.shape == NavMeshBuildSourceShape.Box && source.collider == null && source.area != NavMesh.NotWalkable)
                {
                    walkable.Add(source);
                }
                else if ((source.shape == NavMeshBuildSourceShape.ModifierBox || source.collider != null) && source.area == NavMesh.NotWalkable)
                {
                    notWalkable.Add(source);
                }
            }
        }

        // the point of this mesh nearest to point, out of each walkable face's point nearest to it (none from a face where
        // that point is taken away)
        internal bool Nearest(Vector3 point, ref Vector3 nearest, ref float nearestDistance)
        {
            bool found = false;
            foreach (NavMeshBuildSource source in walkable)
            {
                Vector3 candidate = OntoFace(source, point);
                float distance = Vector3.Distance(point, candidate);
                if (distance <= nearestDistance && !notWalkable.Exists(box => Excludes(box, candidate)))
                {
                    nearest = candidate;
                    nearestDistance = distance;
                    found = true;
                }
            }
            return found;
        }

        // the nearest point of the box's top face within the bounds
        private Vector3 OntoFace(NavMeshBuildSource box, Vector3 point)
        {
            Vector3 local = box.transform.inverse.MultiplyPoint3x4(point);
            Vector3 half = box.size * 0.5f;
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), half.y, Mathf.Clamp(local.z, -half.z, half.z));
            Vector3 inBounds = Quaternion.Inverse(rotation) * (box.transform.MultiplyPoint3x4(local) - position);
            inBounds.x = Mathf.Clamp(inBounds.x, localBounds.min.x, localBounds.max.x);
            inBounds.z = Mathf.Clamp(inBounds.z, localBounds.min.z, localBounds.max.z);
            return position + rotation * inBounds;
        }

        // in a not-walkable box, or under a not-walkable collider that reaches above the point within the agent's height
        private bool Excludes(NavMeshBuildSource box, Vector3 point)
        {
            RaycastHit hit;
            if (box.collider != null)
            {
                return box.collider.Raycast(new Ray(point + Vector3.up * agentHeight, Vector3.down), agentHeight, out hit);
            }
            Vector3 local = box.transform.inverse.MultiplyPoint3x4(point);
            Vector3 half = box.size * 0.5f;
            return Mathf.Abs(local.x) < half.x && Mathf.Abs(local.y) < half.y && Mathf.Abs(local.z) < half.z;
        }
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshData data;

        public Object owner { get; set; }

        public void Remove()
        {
            NavMesh.s_Added.Remove(data);
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal const int NotWalkable = 1;

        // a point this close to the mesh lies on it
        private const float OnMeshDistance = 0.01f;

        // the steps at which a straight way is checked
        private const float PathStep = 0.05f;

        private static int lastId;

        internal static readonly List<NavMeshData> s_Added = new List<NavMeshData>();

        // the point of the added meshes nearest to point within maxDistance
        internal static bool Nearest(Vector3 point, float maxDistance, out Vector3 nearest)
        {
            nearest = point;
            float nearestDistance = maxDistance;
            bool found = false;
            foreach (NavMeshData data in s_Added)
            {
                found |= data.Nearest(point, ref nearest, ref nearestDistance);
            }
            return found;
        }

        internal static bool StraightWayOnMesh(Vector3 from, Vector3 to)
        {
            Vector3 onMesh;
            int steps = Mathf.CeilToInt(Vector3.Distance(from, to) / PathStep);
            for (int i = 0; i <= steps; i++)
            {
                if (!Nearest(Vector3.Lerp(from, to, steps == 0 ? 0f : (float)i / steps), OnMeshDistance, out onMesh))
                {
                    return false;
                }
            }
            return true;
        }

        // the mask is not looked at: the project asks for all areas
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default(NavMeshHit);
            if (Nearest(sourcePosition, maxDistance, out hit.position))
            {
                return true;
            }
            hit.position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.status = StraightWayOnMesh(sourcePosition, targetPosition) ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return path.status == NavMeshPathStatus.PathComplete;
        }

        // Unity's built-in areas; the project's own areas come from its settings, which the stand-in has not.
        public static int GetAreaFromName(string areaName)
        {
            switch (areaName)
            {
                case "Walkable": return 0;
                case "Not Walkable": return NotWalkable;
                case "Jump": return 2;
                default: return -1;
            }
        }

        public static NavMeshBuildSettings CreateSettings()
        {
            NavMeshBuildSettings settings = new NavMeshBuildSettings
            {
                agentTypeID = ++lastId,
                agentRadius = 0.5f,
                agentHeight = 2f,
                voxelSize = 1f / 6f,
                tileSize = 256
            };
            return settings;
        }

        /// <summary>
        /// Does nothing in this stub; Unity removes the settings with this agent type id.
        /// </summary>
        public static void RemoveSettings(int agentTypeID)
        {
        }

        // the data is placed where it was built
        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData, Vector3 position, Quaternion rotation)
        {
            s_Added.Add(navMeshData);
            return new NavMeshDataInstance { data = navMeshData };
        }
    }

    public static class NavMeshBuilder
    {
        // the colliders of active objects on the mask's layers that reach into the bounds, each with the area of the
        // overriding markup whose root holds it, else the default area
        public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results.Clear();
            // RenderMeshes collects nothing here, unlike Unity, which gathers the render meshes.
            if (geometry != NavMeshCollectGeometry.PhysicsColliders)
            {
                return;
            }
            foreach (Collider collider in Physics.Colliders())
            {
                if ((includedLayerMask & (1 << collider.gameObject.layer)) == 0 || !collider.bounds.Intersects(includedWorldBounds))
                {
                    continue;
                }
                // Every collider becomes a Mesh source here, while Unity gives a box collider the
                // Box shape.
                NavMeshBuildSource source = new NavMeshBuildSource { transform = collider.transform.localToWorldMatrix, size = collider.bounds.size, shape = NavMeshBuildSourceShape.Mesh, area = defaultArea, collider = collider };
                foreach (NavMeshBuildMarkup markup in markups)
                {
                    if (markup.overrideArea && collider.transform.IsChildOf(markup.root))
                    {
                        source.area = markup.area;
                    }
                }
                results.Add(source);
            }
        }

        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            NavMeshData data = new NavMeshData(position, rotation);
            data.Build(buildSettings, sources, localBounds);
            return data;
        }

        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.Build(buildSettings, sources, localBounds);
            return true;
        }

        // built at once
        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            data.Build(buildSettings, sources, localBounds);
            return AsyncOperation.Done();
        }
    }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 agentDestination;
        private Vector3 meshPosition;
        private bool placed;
        private bool hasPath;

        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float height = 2f;
        public int agentTypeID;
        public bool autoTraverseOffMeshLink = true;
        public bool autoRepath = true;
        public Vector3 velocity;

        // placed on the mesh (its point nearest the transform, within the agent's height) when it was enabled
        public bool isOnNavMesh { get { return placed && isActiveAndEnabled; } }

        // along the straight way; nothing while it has no destination
        public float remainingDistance { get { return hasPath ? Vector3.Distance(meshPosition, agentDestination) : 0f; } }

        // its simulated position on the mesh
        public Vector3 nextPosition
        {
            get { return meshPosition; }
            set { Place(value); }
        }

        /// <summary>
        /// Read-only in this stub; in Unity, setting it asks for a path as SetDestination does.
        /// </summary>
        public Vector3 destination
        {
            get { return agentDestination; }
        }

        private void Place(Vector3 position)
        {
            placed = NavMesh.Nearest(position, height, out meshPosition);
        }

        private void OnEnable()
        {
            Place(transform.position);
            hasPath = false;
        }

        // the destination is the mesh's point nearest the target
        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            hasPath = NavMesh.Nearest(target, height, out agentDestination);
            return hasPath;
        }

        // goes its speed towards the destination and turns towards it; it stops where the straight way leaves the mesh
        private void Update()
        {
            velocity = Vector3.zero;
            if (!placed || !hasPath)
            {
                return;
            }
            // Goes at full speed at once: acceleration is not used here, unlike Unity.
            Vector3 next = Vector3.MoveTowards(meshPosition, agentDestination, speed * Time.deltaTime);
            if (next == meshPosition || !NavMesh.StraightWayOnMesh(meshPosition, next))
            {
                return;
            }
            velocity = (next - meshPosition) / Time.deltaTime;
            Vector3 heading = new Vector3(velocity.x, 0f, velocity.z);
            if (heading != Vector3.zero)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(heading), angularSpeed * Time.deltaTime);
            }
            meshPosition = next;
            transform.position = next;
        }
    }
}
