/*
 * Queued action that applies a material property block to a renderer; a destroyed renderer
 * compares equal to null and is skipped, and both references are cleared afterwards.
 */
using UnityEngine;

public class ActionSetPropertyBlock : IQueuedAction
{
    public Renderer renderer;
    public MaterialPropertyBlock materialPropertyBlock;

    public void trigger()
    {
        if (renderer != null)
        {
            renderer.SetPropertyBlock(materialPropertyBlock);
        }

        renderer = null;
        materialPropertyBlock = null;
    }

    public void set(Renderer renderer, MaterialPropertyBlock materialPropertyBlock)
    {
        this.renderer = renderer;
        this.materialPropertyBlock = materialPropertyBlock;
    }
}
