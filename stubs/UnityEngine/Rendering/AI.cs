// Part of the stand-in for the Unity engine (see PLAN.md): navigation is plain. No navigation mesh is ever baked, so no position lies on one, no path is found and agents stand still.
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
    }

    public struct NavMeshDataInstance
    {
        public Object owner { get; set; }

        public void Remove()
        {
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static int lastId;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default(NavMeshHit);
            hit.position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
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
            return settings;
        }

        public static void RemoveSettings(int agentTypeID)
        {
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData, Vector3 position, Quaternion rotation)
        {
            return new NavMeshDataInstance();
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
            return new NavMeshData();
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
        }

        public bool SetDestination(Vector3 target)
        {
            agentDestination = target;
            return false;
        }
    }
}
