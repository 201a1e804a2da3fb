// Part of the stand-in for the Unity engine (see README.md): Material, MaterialPropertyBlock and Shader keep their properties for real; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    // Property values by Shader.PropertyToID id, shared by Material, MaterialPropertyBlock and the Shader globals.
    internal sealed class PropertySheet
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public int Count { get { return values.Count; } }

        public void Set(int id, object value) { values[id] = value; }

        public bool Has(int id) { return values.ContainsKey(id); }

        public T Get<T>(int id, T fallback)
        {
            object value;
            if (values.TryGetValue(id, out value) && value is T) return (T)value;
            return fallback;
        }

        public void Clear() { values.Clear(); }

        public void CopyFrom(PropertySheet other)
        {
            values.Clear();
            foreach (KeyValuePair<int, object> pair in other.values)
            {
                values[pair.Key] = CopyValue(pair.Value);
            }
        }

        private static object CopyValue(object value)
        {
            System.Array array = value as System.Array;
            return array != null ? array.Clone() : value;
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        private static readonly PropertySheet globals = new PropertySheet();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        // No shader files exist: every name finds a shader of that name, the same one each time.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader shader;
            if (!found.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                found[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name ?? string.Empty, out id))
            {
                id = ids.Count + 1;
                ids[name ?? string.Empty] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(string name, float value) { globals.Set(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { globals.Set(nameID, value); }
        public static float GetGlobalFloat(string name) { return globals.Get(PropertyToID(name), 0f); }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals.Set(nameID, value); }
        public static void SetGlobalTexture(string name, Texture value) { globals.Set(PropertyToID(name), value); }
    }

    /// <summary>
    /// Empty in this stub; Unity's ShaderVariantCollection has members such as Add, Contains, Clear
    /// and WarmUp.
    /// </summary>
    public sealed class ShaderVariantCollection : Object
    {
    }

    public class Material : Object
    {
        private static readonly int colorID = Shader.PropertyToID("_Color");
        private static readonly int mainTexID = Shader.PropertyToID("_MainTex");

        private readonly PropertySheet properties = new PropertySheet();
        private readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();
        /// <summary>
        /// Unity's Material has EnableKeyword, DisableKeyword, IsKeywordEnabled, renderQueue and
        /// GetTag; this stub has none of them, so keywords, tags and customRenderQueue change only
        /// when a material is copied from another.
        /// </summary>
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        private int customRenderQueue = -1;

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            customRenderQueue = source.customRenderQueue;
            foreach (KeyValuePair<string, string> tag in source.tags) tags[tag.Key] = tag.Value;
        }

        public Color color
        {
            get { return GetColor(colorID); }
            set { SetColor(colorID, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(mainTexID); }
            set { SetTexture(mainTexID, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(mainTexID); }
            set { SetTextureOffset(mainTexID, value); }
        }

        // The shader's property list is not known: a material has the properties it was given.
        public bool HasProperty(int nameID) { return properties.Has(nameID); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { properties.Set(nameID, value); }
        public Color GetColor(int nameID) { return properties.Get(nameID, default(Color)); }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { properties.Set(nameID, value); }
        public float GetFloat(int nameID) { return properties.Get(nameID, 0f); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { properties.Set(nameID, value); }

        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { properties.Set(nameID, value); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return properties.Get<Texture>(nameID, null); }

        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public void SetTextureOffset(int nameID, Vector2 value) { textureOffsets[nameID] = value; }
        public Vector2 GetTextureOffset(int nameID) { Vector2 v; return textureOffsets.TryGetValue(nameID, out v) ? v : Vector2.zero; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties.CopyFrom(mat.properties);
            textureOffsets.Clear();
            foreach (KeyValuePair<int, Vector2> pair in mat.textureOffsets) textureOffsets[pair.Key] = pair.Value;
            keywords.Clear();
            foreach (string keyword in mat.keywords) keywords.Add(keyword);
        }

        // Nothing is drawn: a material made without a shader file has its one pass only.
        public bool SetPass(int pass) { return pass == 0; }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly PropertySheet properties = new PropertySheet();

        public bool isEmpty { get { return properties.Count == 0; } }

        public void Clear() { properties.Clear(); }

        internal void CopyFrom(MaterialPropertyBlock other) { properties.CopyFrom(other.properties); }

        public void SetColor(string name, Color value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { properties.Set(nameID, value); }
        public Color GetColor(string name) { return properties.Get(Shader.PropertyToID(name), default(Color)); }

        public void SetFloat(string name, float value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { properties.Set(nameID, value); }

        public void SetVector(string name, Vector4 value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { properties.Set(nameID, value); }
        public Vector4 GetVector(int nameID) { return properties.Get(nameID, default(Vector4)); }

        public void SetTexture(string name, Texture value) { properties.Set(Shader.PropertyToID(name), value); }

        public void SetFloatArray(int nameID, float[] values) { properties.Set(nameID, (float[])values.Clone()); }
        public void SetVectorArray(int nameID, Vector4[] values) { properties.Set(nameID, (Vector4[])values.Clone()); }
    }
}
