// Part of the stand-in for the Unity engine (see README.md): Graphics, GL, Gizmos and command buffers are plain (nothing is drawn); culling groups tell what the camera's view holds; QualitySettings store their values and SystemInfo answers from the host.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // Every draw call returns without drawing: the stand-in has no graphics device.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows)
        {
        }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties)
        {
        }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties, ShadowCastingMode castShadows)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }
    }

    /// <summary>
    /// Each call returns at once and no matrix or vertex is kept, whereas Unity's GL draws the
    /// vertices given between Begin and End with the loaded matrices.
    /// </summary>
    public static class GL
    {
        public const int QUADS = 7;

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void TexCoord(Vector3 v)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad)
        {
            position = pos;
            radius = rad;
        }
    }

    /// <summary>
    /// Only the index, the visibility and the current band are carried; Unity's event also tells
    /// the previous state, such as wasVisible, previousDistance and whether the sphere has just
    /// become visible or invisible.
    /// </summary>
    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public int currentDistance { get; internal set; }
    }

    // Unity culls the spheres while the target camera renders, after LateUpdate; the stand-in does it at that point of
    // each frame (PlayerLoopHost): a sphere is visible while it lies (partly) within the camera's view, its distance
    // band is the first of the bounding distances beyond its nearest point to the reference point, and onStateChanged
    // hears of the spheres whose visibility or band changed.
    public class CullingGroup : IDisposable
    {
        private static readonly List<CullingGroup> groups = new List<CullingGroup>();

        private BoundingSphere[] spheres = new BoundingSphere[0];
        private int sphereCount;
        private bool[] visible = new bool[0];
        private int[] bands = new int[0];
        private float[] distances = new float[0];
        private Transform distanceReference;

        public Camera targetCamera;
        public StateChanged onStateChanged;

        public delegate void StateChanged(CullingGroupEvent sphere);

        public CullingGroup()
        {
            groups.Add(this);
        }

        // the states stay with the spheres that the new array holds at the same places
        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array;
            Array.Resize(ref visible, array.Length);
            Array.Resize(ref bands, array.Length);
        }

        public void SetBoundingSphereCount(int count)
        {
            if (count < 0 || count > spheres.Length)
            {
                throw new ArgumentOutOfRangeException("count", "CullingGroup.SetBoundingSphereCount: more spheres than the array holds");
            }
            sphereCount = count;
        }

        // Moves the last sphere (and its state) into the erased place, as Unity does.
        public void EraseSwapBack(int index)
        {
            if (index < 0 || index >= sphereCount) return;
            sphereCount--;
            spheres[index] = spheres[sphereCount];
            visible[index] = visible[sphereCount];
            bands[index] = bands[sphereCount];
            visible[sphereCount] = false;
            bands[sphereCount] = 0;
        }

        public void SetBoundingDistances(float[] distances)
        {
            this.distances = distances;
        }

        public void SetDistanceReferencePoint(Transform transform)
        {
            distanceReference = transform;
        }

        public bool IsVisible(int index)
        {
            return visible[index];
        }

        public void Dispose()
        {
            groups.Remove(this);
            spheres = new BoundingSphere[0];
            visible = new bool[0];
            bands = new int[0];
            sphereCount = 0;
            onStateChanged = null;
            targetCamera = null;
        }

        // the cameras render: each group learns what its camera sees
        internal static void CullAll()
        {
            foreach (CullingGroup group in groups.ToArray())
            {
                group.Cull();
            }
        }

        internal static void Clear()
        {
            groups.Clear();
        }

        private void Cull()
        {
            if (targetCamera == null || !targetCamera.isActiveAndEnabled)
            {
                return;
            }
            for (int i = 0; i < sphereCount; i++)
            {
                bool isVisible = targetCamera.Sees(spheres[i].position, spheres[i].radius);
                int band = DistanceBand(spheres[i]);
                if (isVisible == visible[i] && band == bands[i])
                {
                    continue;
                }
                visible[i] = isVisible;
                bands[i] = band;
                if (onStateChanged != null)
                {
                    onStateChanged(new CullingGroupEvent { index = i, isVisible = isVisible, currentDistance = band });
                }
            }
        }

        private int DistanceBand(BoundingSphere sphere)
        {
            if (distanceReference == null)
            {
                return 0;
            }
            float distance = Vector3.Distance(distanceReference.position, sphere.position) - sphere.radius;
            int band = 0;
            while (band < distances.Length && distance >= distances[band])
            {
                band++;
            }
            return band;
        }
    }

    public enum ColorSpace
    {
        Gamma = 0,
        Linear = 1
    }

    // Unity's default quality levels; the settings are stored.
    public static class QualitySettings
    {
        public static string[] names
        {
            get { return new string[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
        }

        public static float shadowDistance = 150f;
        public static float lodBias = 2f;
        public static int vSyncCount = 1;

        /// <summary>
        /// Always Gamma, where Unity reports the color space set for the project.
        /// </summary>
        public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }

        /// <summary>
        /// Switching level changes nothing here, and shadowDistance, lodBias and vSyncCount keep
        /// their values, whereas Unity applies the settings of the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index)
        {
        }
    }

    namespace Rendering
    {
        public enum GraphicsDeviceType
        {
            Null = 4
        }
    }

    // Answers from the host machine; the graphics device is the stand-in's own, which draws nothing.
    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }

        public static int processorCount { get { return Environment.ProcessorCount; } }

        public static string graphicsDeviceName { get { return "Stand-in"; } }
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supports2DArrayTextures { get { return false; } }
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterLighting = 7,
        AfterSkybox = 15,
        AfterEverything = 20
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CurrentActive = 1
    }

    /// <summary>
    /// Every conversion gives the same default value, so an identifier does not remember which
    /// built-in target, name ID or texture it came from, unlike Unity's.
    /// </summary>
    public struct RenderTargetIdentifier
    {
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return default(RenderTargetIdentifier);
        }

        public static implicit operator RenderTargetIdentifier(int nameID)
        {
            return default(RenderTargetIdentifier);
        }

        public static implicit operator RenderTargetIdentifier(Texture tex)
        {
            return default(RenderTargetIdentifier);
        }
    }

    // Commands are accepted and never run: no camera renders.
    public class CommandBuffer
    {
        public string name = string.Empty;

        public void Clear()
        {
        }

        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value)
        {
        }

        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex)
        {
        }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass)
        {
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter)
        {
        }

        public void ReleaseTemporaryRT(int nameID)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
        }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }
    }
}
