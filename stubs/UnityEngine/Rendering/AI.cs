// Part of the stand-in for the Unity engine (see PLAN.md): navigation is plain. No navigation mesh is ever baked, so no position lies on one, no path is found and agents stand still.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public Vector3 normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; }
        public Vector3[] corners { get; internal set; }

        public NavMeshPath()
        {
            status = NavMeshPathStatus.PathInvalid;
            corners = new Vector3[0];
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
        Terrain = 1,
        Box = 2,
        Sphere = 3,
        Capsule = 4,
        ModifierBox = 5
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform;
        public Vector3 size;
        public NavMeshBuildSourceShape shape;
        public int area;
        public Object sourceObject;
        public Component component;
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
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public struct NavMeshDataInstance
    {
        internal int id;

        public bool valid { get { return id != 0 && NavMesh.instances.Contains(id); } }
        public Object owner { get; set; }

        public void Remove()
        {
            NavMesh.instances.Remove(id);
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        internal static readonly HashSet<int> instances = new HashSet<int>();
        private static readonly HashSet<int> settingsIds = new HashSet<int>();
        private static int lastId;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default(NavMeshHit);
            hit.position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            hit.distance = float.PositiveInfinity;
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new Vector3[0];
            path.status = NavMeshPathStatus.PathInvalid;
            return false;
        }

        // Unity's built-in areas; the project's own areas come from its settings, which the stand-in has not.
        public static int GetAreaFromName(string areaName)
        {
            switch (areaName)
            {
                case "Walkable": return 0;
                case "Not Walkable": return 1;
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
            settingsIds.Add(settings.agentTypeID);
            return settings;
        }

        public static void RemoveSettings(int agentTypeID)
        {
            settingsIds.Remove(agentTypeID);
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData, Vector3 position, Quaternion rotation)
        {
            NavMeshDataInstance instance = new NavMeshDataInstance();
            instance.id = ++lastId;
            instances.Add(instance.id);
            navMeshData.position = position;
            navMeshData.rotation = rotation;
            return instance;
        }

    }

    // Collects nothing and bakes nothing: there are no physics or render meshes to read geometry from.
    public static class NavMeshBuilder
    {
        public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results.Clear();
        }

        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            NavMeshData data = new NavMeshData();
            data.position = position;
            data.rotation = rotation;
            return data;
        }

        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            return true;
        }

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            return AsyncOperation.Done();
        }
    }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 agentDestination;

        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float radius = 0.5f;
        public float height = 2f;
        public int agentTypeID;
        public bool autoTraverseOffMeshLink = true;
        public bool autoRepath = true;
        public Vector3 velocity;

        // Never on a navigation mesh: none is ever baked, so there is no path and nothing left to go.
        public bool isOnNavMesh { get { return false; } }
        public float remainingDistance { get { return 0f; } }

        // The agent does not move by itself, so its simulated position is where its transform is.
        public Vector3 nextPosition
        {
            get { return transform.position; }
            set { }
        }

        public Vector3 destination
        {
            get { return agentDestination; }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            agentDestination = target;
            return false;
        }
    }
}
