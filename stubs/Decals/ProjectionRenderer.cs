// Stand-in for Dynamic Decals' ProjectionRenderer (namespace LlockhamIndustries.Decals): the component that
// projects a decal within its transform's box. Plain: it keeps the colour overrides it is given and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace LlockhamIndustries.Decals
{
    public class ProjectionRenderer : MonoBehaviour
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        // Overrides the colour property at index of this decal's projection.
        public void SetColor(int index, Color color)
        {
            colors[index] = color;
        }

        // Hands the overridden properties to the renderer; nothing is drawn here.
        public void UpdateProperties()
        {
        }
    }
}
