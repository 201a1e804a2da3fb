/*
 * Image effect that copies each frame through unchanged and keeps its source texture in
 * originalSource, or null when the frame goes straight to the screen.
 */
using UnityEngine;

public class SaveDepthImageEffect : MonoBehaviour
{
    // 保存元の描画結果を取得するために使用.
    public RenderTexture originalSource { get; private set; }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (destination == null)
        {
            originalSource = null;
            Graphics.Blit(source, destination);
            return;
        }

        // 通常通りの描画
        originalSource = source;
        Graphics.Blit(source, destination);
    }
}
