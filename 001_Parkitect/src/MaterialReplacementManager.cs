using UnityEngine;

public class MaterialReplacementManager : MonoBehaviour
{
    public class ReplacementEntry
    {
    }
}
