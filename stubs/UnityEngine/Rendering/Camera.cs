// Part of the stand-in for the Unity engine (see README.md): cameras render nothing, but their projections (WorldToScreenPoint, ScreenPointToRay and kin) are computed for real from the transform; the screen is a fixed 1920x1080.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        private float explicitAspect = -1f;
        [System.NonSerialized] private readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture;
        public DepthTextureMode depthTextureMode;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public Camera()
        {
            cameras.Add(this);
        }

        // The enabled, active camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in allCameras)
                {
                    if (camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>();
                cameras.RemoveAll(c => c == null);
                foreach (Camera camera in cameras)
                {
                    if (camera.isActiveAndEnabled) result.Add(camera);
                }
                result.Sort((a, b) => a.depth.CompareTo(b.depth));
                return result.ToArray();
            }
        }

        public float aspect
        {
            get { return explicitAspect > 0f ? explicitAspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { explicitAspect = value; }
        }

        private float targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private float targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * targetWidth, rect.y * targetHeight, rect.width * targetWidth, rect.height * targetHeight); }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        // Camera space of Unity's transform: x right, y up, z forward (distance in front of the camera).
        private Vector3 ToLocal(Vector3 world)
        {
            return Quaternion.Inverse(transform.rotation) * (world - transform.position);
        }

        private Vector3 ToWorld(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        private Vector2 HalfExtents(float distance)
        {
            if (orthographic) return new Vector2(orthographicSize * aspect, orthographicSize);
            float halfHeight = distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        // whether a sphere lies (partly) within the view: between the clip planes and inside the side planes
        internal bool Sees(Vector3 center, float radius)
        {
            Vector3 local = ToLocal(center);
            if (local.z + radius < nearClipPlane || local.z - radius > farClipPlane) return false;
            Vector2 half = HalfExtents(local.z);
            Vector2 slope = HalfExtents(1f);
            return Mathf.Abs(local.x) <= half.x + radius * Mathf.Sqrt(1f + slope.x * slope.x)
                && Mathf.Abs(local.y) <= half.y + radius * Mathf.Sqrt(1f + slope.y * slope.y);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = ToLocal(position);
            Vector2 half = HalfExtents(local.z);
            if (half.x == 0f || half.y == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            return ToWorld(new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        // The ray starts on the near plane, as Unity's does.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        // Nothing is drawn.
        public void Render()
        {
        }

        /// <summary>
        /// Buffers are only collected in a list per event, and nothing ever runs them; Unity
        /// executes each attached buffer at that point of the camera's rendering.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!commandBuffers.TryGetValue(evt, out list))
            {
                list = new List<CommandBuffer>();
                commandBuffers[evt] = list;
            }
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (commandBuffers.TryGetValue(evt, out list)) list.Remove(buffer);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
    }

    // The one screen of the stand-in player: 1920x1080 at 60 Hz until SetResolution asks for another size.
    public static class Screen
    {
        private static int screenWidth = 1920;
        private static int screenHeight = 1080;

        public static int width { get { return screenWidth; } }
        public static int height { get { return screenHeight; } }
        /// <summary>
        /// Always 96 here; Unity reports the display's real density, or 0 when it cannot be found.
        /// </summary>
        public static float dpi { get { return 96f; } }
        public static bool fullScreen = true;

        public static Resolution currentResolution
        {
            get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[] { currentResolution };
            }
        }

        /// <summary>
        /// The new size shows in width and height at once, whereas Unity applies a resolution
        /// change only after the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            screenWidth = width;
            screenHeight = height;
            fullScreen = fullscreen;
        }
    }

    // The one monitor of the stand-in player.
    public sealed class Display
    {
        public static Display[] displays = new Display[] { new Display() };

        public int systemWidth { get { return 1920; } }
        public int systemHeight { get { return 1080; } }
    }
}
