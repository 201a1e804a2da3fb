// Part of the stand-in for the Unity engine (see README.md): renderers, lights and projectors hold their values and draw nothing; materials, property blocks and bounds behave as in Unity.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materialArray = new Material[0];

        // Runtime state that Instantiate does not copy, as in Unity: the material copies this renderer made
        // for itself and the property block set on it.
        [System.NonSerialized] private readonly HashSet<Material> ownedMaterials = new HashSet<Material>();
        [System.NonSerialized] private MaterialPropertyBlock propertyBlock;

        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public int sortingOrder;

        // Nothing is ever drawn, so no renderer is seen by a camera.
        public bool isVisible { get { return false; } }

        public Material sharedMaterial
        {
            get { return materialArray.Length > 0 ? materialArray[0] : null; }
            set
            {
                if (materialArray.Length == 0) materialArray = new Material[1];
                materialArray[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materialArray.Clone(); }
            set { materialArray = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // The first use gives the renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (materialArray.Length == 0) return null;
                materialArray[0] = Own(materialArray[0]);
                return materialArray[0];
            }
            set
            {
                sharedMaterial = value;
                if (value != null) ownedMaterials.Add(value);
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < materialArray.Length; i++) materialArray[i] = Own(materialArray[i]);
                return (Material[])materialArray.Clone();
            }
        }

        private Material Own(Material shared)
        {
            if (shared == null || ownedMaterials.Contains(shared)) return shared;
            Material instance = new Material(shared);
            instance.name = shared.name + " (Instance)";
            ownedMaterials.Add(instance);
            return instance;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                propertyBlock = null;
                return;
            }
            if (propertyBlock == null) propertyBlock = new MaterialPropertyBlock();
            propertyBlock.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (propertyBlock != null) dest.CopyFrom(propertyBlock);
            else dest.Clear();
        }

        public bool HasPropertyBlock()
        {
            return propertyBlock != null && !propertyBlock.isEmpty;
        }

        // The renderer's extent in its own space; a renderer without geometry is a point at its origin.
        internal virtual Bounds LocalExtent()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }

        internal virtual bool ExtentInWorldSpace { get { return false; } }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalExtent();
                return ExtentInWorldSpace ? local : TransformBounds(transform.localToWorldMatrix, local);
            }
        }

        // The axis-aligned box around the eight moved corners of a box.
        internal static Bounds TransformBounds(Matrix4x4 matrix, Bounds local)
        {
            Vector3 center = matrix.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 extents = new Vector3(
                Mathf.Abs(matrix.m00) * e.x + Mathf.Abs(matrix.m01) * e.y + Mathf.Abs(matrix.m02) * e.z,
                Mathf.Abs(matrix.m10) * e.x + Mathf.Abs(matrix.m11) * e.y + Mathf.Abs(matrix.m12) * e.z,
                Mathf.Abs(matrix.m20) * e.x + Mathf.Abs(matrix.m21) * e.y + Mathf.Abs(matrix.m22) * e.z);
            return new Bounds(center, extents * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalExtent()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.LocalExtent();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Bounds? explicitLocalBounds;

        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;

        public Bounds localBounds
        {
            get { return explicitLocalBounds ?? (sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero)); }
            set { explicitLocalBounds = value; }
        }

        /// <summary>
        /// Uses localBounds in the renderer's own space, so bounds go through this renderer's
        /// transform even when rootBone is set; Unity takes the local bounds relative to the root
        /// bone.
        /// </summary>
        internal override Bounds LocalExtent()
        {
            return localBounds;
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public float startWidth = 1f;
        public float endWidth = 1f;
        public float widthMultiplier = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool useWorldSpace = true;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, Mathf.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            // An index outside positionCount throws IndexOutOfRangeException here; Unity logs an
            // error and leaves the positions as they are.
            positions[index] = position;
        }

        public void SetPositions(Vector3[] newPositions)
        {
            for (int i = 0; i < newPositions.Length && i < positions.Length; i++) positions[i] = newPositions[i];
        }

        internal override bool ExtentInWorldSpace { get { return useWorldSpace; } }

        internal override Bounds LocalExtent()
        {
            if (positions.Length == 0) return base.LocalExtent();
            Bounds b = new Bounds(positions[0], Vector3.zero);
            foreach (Vector3 p in positions) b.Encapsulate(p);
            float width = Mathf.Max(startWidth, endWidth) * widthMultiplier;
            b.Expand(width);
            return b;
        }
    }

    /// <summary>
    /// No trail points are kept, so bounds is a zero-size box at the transform's position rather
    /// than the box around the trail that Unity gives.
    /// </summary>
    public class TrailRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        internal override Bounds LocalExtent()
        {
            return sprite != null ? sprite.bounds : base.LocalExtent();
        }
    }

    /// <summary>
    /// As with the trail, no particles exist, so bounds is a zero-size box at the transform's
    /// position.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;

        // Gives the filter its mesh; nothing reads it back, so Unity's copy on first read is left out.
        public Mesh mesh
        {
            set { sharedMesh = value; }
        }
    }

    public enum LightShadows
    {
        None = 0,
        Soft = 2
    }

    public enum LightType
    {
        Directional = 1,
        Point = 2
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float intensity = 1f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
    }

    public sealed class Projector : Behaviour
    {
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 100f;
        public float aspectRatio = 1f;
        public float orthographicSize = 10f;
        public Material material;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}
