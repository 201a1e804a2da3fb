/*
 * Frees the MeshFilter's shared mesh when the tunnel is destroyed.
 */
using UnityEngine;

public class TrackTunnel : MonoBehaviour
{
    private void OnDestroy()
    {
        MeshFilter filter = GetComponent<MeshFilter>();
        Destroy(filter.sharedMesh);
    }
}
