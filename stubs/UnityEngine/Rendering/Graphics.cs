// Part of the stand-in for the Unity engine (see PLAN.md): Graphics, GL, Gizmos, command buffers and culling groups are plain (nothing is drawn); QualitySettings store their values and SystemInfo answers from the host.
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

    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public int currentDistance { get; internal set; }
    }

    // Unity's culling runs while a camera renders; the stand-in renders nothing, so no event is ever
    // raised and no sphere is visible. Distance bands are worked out from the reference point for real.
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        private BoundingSphere[] spheres = new BoundingSphere[0];
        private int sphereCount;
        private float[] distances = new float[0];
        private Transform referenceTransform;
        private Vector3 referencePoint;

        public Camera targetCamera;
        public StateChanged onStateChanged;
        public bool enabled = true;

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            spheres = array;
        }

        public void SetBoundingSphereCount(int count)
        {
            if (count < 0 || count > spheres.Length)
            {
                throw new ArgumentOutOfRangeException("count", "CullingGroup.SetBoundingSphereCount: more spheres than the array holds");
            }
            sphereCount = count;
        }

        // Moves the last sphere into the erased place, as Unity does.
        public void EraseSwapBack(int index)
        {
            if (index < 0 || index >= sphereCount) return;
            spheres[index] = spheres[sphereCount - 1];
            sphereCount--;
        }

        public void SetBoundingDistances(float[] distances)
        {
            this.distances = (float[])distances.Clone();
        }

        public void SetDistanceReferencePoint(Transform transform)
        {
            referenceTransform = transform;
        }

        public void SetDistanceReferencePoint(Vector3 point)
        {
            referenceTransform = null;
            referencePoint = point;
        }

        public bool IsVisible(int index)
        {
            return false;
        }

        // The band the sphere's surface lies in: 0 before the first distance, distances.Length past the last.
        public int GetDistance(int index)
        {
            Vector3 reference = referenceTransform != null ? referenceTransform.position : referencePoint;
            BoundingSphere sphere = spheres[index];
            float d = Vector3.Distance(reference, sphere.position) - sphere.radius;
            int band = 0;
            while (band < distances.Length && d > distances[band]) band++;
            return band;
        }

        public void Dispose()
        {
            spheres = new BoundingSphere[0];
            sphereCount = 0;
            onStateChanged = null;
            targetCamera = null;
        }
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    // Unity's default quality levels; the chosen level and the settings are stored.
    public static class QualitySettings
    {
        private static int level = 5;

        public static string[] names
        {
            get { return new string[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
        }

        public static float shadowDistance = 150f;
        public static float lodBias = 2f;
        public static int vSyncCount = 1;

        public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index)
        {
            level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }

    namespace Rendering
    {
        public enum GraphicsDeviceType
        {
            Direct3D11 = 2,
            Null = 4,
            OpenGLCore = 17,
            Direct3D12 = 18,
            Vulkan = 21
        }
    }

    // Answers from the host machine; the graphics device is the stand-in's own, which draws nothing.
    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }

        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
                    return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }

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
        AfterDepthTexture = 1,
        BeforeDepthNormalsTexture = 2,
        AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4,
        AfterGBuffer = 5,
        BeforeLighting = 6,
        AfterLighting = 7,
        BeforeFinalPass = 8,
        AfterFinalPass = 9,
        BeforeForwardOpaque = 10,
        AfterForwardOpaque = 11,
        BeforeImageEffectsOpaque = 12,
        AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14,
        AfterSkybox = 15,
        BeforeForwardAlpha = 16,
        AfterForwardAlpha = 17,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20,
        BeforeReflections = 21,
        AfterReflections = 22
    }

    public enum BuiltinRenderTextureType
    {
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2,
        Depth = 3,
        DepthNormals = 4
    }

    public struct RenderTargetIdentifier
    {
        private readonly BuiltinRenderTextureType type;
        private readonly int nameID;
        private readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            this.type = type;
            nameID = -1;
            texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            type = BuiltinRenderTextureType.None;
            this.nameID = nameID;
            texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            type = BuiltinRenderTextureType.None;
            nameID = -1;
            texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier(type);
        }

        public static implicit operator RenderTargetIdentifier(int nameID)
        {
            return new RenderTargetIdentifier(nameID);
        }

        public static implicit operator RenderTargetIdentifier(Texture tex)
        {
            return new RenderTargetIdentifier(tex);
        }
    }

    // Commands are accepted and never run: no camera renders.
    public class CommandBuffer : IDisposable
    {
        public string name = string.Empty;

        public void Clear()
        {
        }

        public void Dispose()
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
