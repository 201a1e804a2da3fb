using UnityEngine;

public class PostFX : MonoBehaviour
{
    public class TiltShift
    {
    }
}
