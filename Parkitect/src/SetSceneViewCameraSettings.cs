/*
 * Runs in edit mode too; on Start it makes the main camera render depth and normals and binds one
 * texture to both terrain-clip mask shader globals.
 */
using UnityEngine;

[ExecuteInEditMode] 
public class SetSceneViewCameraSettings : MonoBehaviour
{
    public Texture2D terrainClipsDefaultTexture;

    // Use this for initialization
    void Start () {
        Camera.main.depthTextureMode |= DepthTextureMode.DepthNormals;

        Shader.SetGlobalTexture("TerrainClipsMaskTexture", terrainClipsDefaultTexture);
        Shader.SetGlobalTexture("TerrainClipsMaskTextureColor", terrainClipsDefaultTexture);
    }
}
