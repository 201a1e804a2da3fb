// Part of the stand-in for the Unity engine (UnityEngine.LayerMask): layer bit masks and Unity's built-in layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers; the project asks only for these by name
        static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < layerNames.Length; i++) if (layerNames[i] != null && layerNames[i] == layerName) return i;
            return -1;
        }
    }
}
