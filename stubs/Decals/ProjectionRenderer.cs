// Stand-in for Dynamic Decals' ProjectionRenderer (namespace LlockhamIndustries.Decals): the component that
// projects a decal within its transform's box. Plain: it draws nothing.
using UnityEngine;

namespace LlockhamIndustries.Decals
{
    public class ProjectionRenderer : MonoBehaviour
    {
        // Overrides the colour property at index of this decal's projection.
        public void SetColor(int index, Color color)
        {
        }

        // Hands the overridden properties to the renderer; nothing is drawn here.
        public void UpdateProperties()
        {
        }
    }
}
