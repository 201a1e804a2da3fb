using UnityEngine;

namespace Caldavo.Assets
{
    /// <summary>Base class for all Caldavo assets</summary>
    [System.Serializable]
    public class AssetBase : ScriptableObject
    {
    }
}
