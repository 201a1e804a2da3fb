/*
 * A builder tool for placing transport-system track. While enabled, it asks the park for
 * underground view and for hidden paths, scenery and attractions. It also draws the transport
 * connector pieces of depots, deliveries buildings and trash chutes through two camera command
 * buffers. Disabling returns the view requests and removes the buffers. Only existing transport
 * blocks count as build collision surfaces, and hits on their side faces move to the neighbouring
 * tile so new pieces snap alongside.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Rendering;

public class TransportSystemBuilder : ConnectedBlockBuilder
{

    public Material transportSystemHighlightMaterial;

    private Park.ViewOptionToken undergroundModeViewOptionToken;
    private Park.ViewOptionToken hidePathsViewOptionToken;
    private Park.ViewOptionToken hideSceneryViewOptionToken;
    private Park.ViewOptionToken hideAttractionsViewOptionToken;

    private CommandBuffer commandBufferStencil;
    private CommandBuffer commandBuffer;

    protected override void Awake()
    {
        base.Awake();
        objectPrefab = Prefabs.TransportSystem;
        setBuiltObject(AssetManager.Instance.getPrefab(objectPrefab) as BuildableObject);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        blockDrawer.useTilePositions = false;   // always snap to actual position - don't interpolate

        // enabled a second time as the mouse tool it makes itself (Builder.onMouseToolEnable), it keeps the view it asked for
        if (undergroundModeViewOptionToken == null)
        {
            undergroundModeViewOptionToken = gameController.park.gameRequestEnableUndergroundMode();
            hidePathsViewOptionToken = gameController.park.gameRequestHidePaths();
            hideSceneryViewOptionToken = gameController.park.gameRequestHideScenery();
            hideAttractionsViewOptionToken = gameController.park.gameRequestHideAttractions();
        }

        highlightConnectors();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // While quitting, the view requests and the command buffers are left in place.
        if (GameController.Instance.isQuittingGame) return;

        gameController.park.gameReturnRequestEnableUndergroundMode(undergroundModeViewOptionToken);
        gameController.park.gameReturnRequestHidePaths(hidePathsViewOptionToken);
        gameController.park.gameReturnRequestHideScenery(hideSceneryViewOptionToken);
        gameController.park.gameReturnRequestHideAttractions(hideAttractionsViewOptionToken);
        // Clearing only the underground token is enough, because OnEnable checks that token alone
        // before requesting all four again.
        undergroundModeViewOptionToken = null;

        if (commandBufferStencil != null)
        {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, commandBufferStencil);
            commandBufferStencil = null;
        }
        if (commandBuffer != null)
        {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, commandBuffer);
            commandBuffer = null;
        }
    }

    protected override BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        BuilderMousePositionInfo info = base.getHitInfo(mousePosition);

        if (info.hitObject != null)
        {
            Block block = info.hitObject.GetComponentInParent<Block>();

            if (block != null && isBlockCorrectTypeForThisBuilder(block)) // hit another transport system?
            {
                // The test passes when the hit normal is nearly horizontal: its dot product with
                // down is under 0.2 in size, which is about 78 degrees or more from vertical. In
                // practice that means the block's side faces.
                bool hitHorizontalSurface = Mathf.Abs(Vector3.Dot(info.hitNormal, Vector3.down)) < 0.2f;

                if (hitHorizontalSurface)
                {
                    // Example: hitting the +x face of a block at (4, 1, 6), with normal (1, 0, 0),
                    // gives (5, 1, 6), the neighbouring tile.
                    info.hitPosition = block.tilePosition + info.hitNormal; // block the ray-cast hit so we can snap to it
                }
            }
        }

        return info;
    }

    protected override bool isValidBuildCollisionSurface(RaycastHit hitInfo)
    {
        // A hit with no transform is rejected before any Block lookup.
        if (hitInfo.transform == null) return false;

        Block block = hitInfo.transform.GetComponentInParent<Block>();

        return isBlockCorrectTypeForThisBuilder(block);
    }

    private void highlightConnectors()
    {
        // Both buffers are created and attached together, keyed on commandBuffer. The stencil
        // buffer is added first, so it runs before the highlight buffer at the same camera event.
        if (commandBuffer == null)
        {
            commandBufferStencil = new CommandBuffer();
            commandBufferStencil.name = "Transport Connectors Stencil";
            Camera.main.AddCommandBuffer(CameraEvent.AfterSkybox, commandBufferStencil);
            commandBuffer = new CommandBuffer();
            commandBuffer.name = "Transport Connectors";
            Camera.main.AddCommandBuffer(CameraEvent.AfterSkybox, commandBuffer);
        }

        // Draw calls are recorded for the utility buildings that exist at this moment.
        foreach (UtilityBuilding building in gameController.park.getUtilityBuildings())
        {
            GameObject gameObject = null;
            if (building is Depot)
            {
                gameObject = (building as Depot).transportSystemConnectorPiece;
            }
            else if (building is DeliveriesBuilding)
            {
                gameObject = (building as DeliveriesBuilding).transportSystemConnectorPiece;
            }
            else if (building is TrashChute)
            {
                gameObject = (building as TrashChute).transportSystemConnectorPiece;
            }
            else
            {
                continue;
            }

            foreach (Renderer renderer in gameObject.transform.GetComponentsInChildren<Renderer>())
            {
                // Objects on the transparent-effects layer, particles and trails are skipped, so
                // only the connector's meshes are drawn.
                if (renderer.gameObject.layer == LayerMasks.ID_TRANSPARENTFX || renderer is ParticleSystemRenderer || renderer is TrailRenderer)
                {
                    continue;
                }

                Material[] materials = renderer.sharedMaterials;

                for (int matIndex = 0, l = materials.Length; matIndex < l; matIndex++)
                {
                    // The slot's main texture is set globally before each draw, or null when its
                    // material lacks the property, so both passes use that slot's texture.
                    Texture texture = null;
                    if (materials[matIndex].HasProperty(mainTexturePropertyID))
                    {
                        texture = materials[matIndex].GetTexture(mainTexturePropertyID);
                    }
                    commandBufferStencil.SetGlobalTexture(mainTexturePropertyID, texture);
                    commandBuffer.SetGlobalTexture(mainTexturePropertyID, texture);

                    // The stencil pass draws each material slot with ghostStencilMaterial, and the
                    // second buffer draws the same slot again with the highlight material.
                    commandBufferStencil.DrawRenderer(renderer, ghostStencilMaterial, matIndex);
                    commandBuffer.DrawRenderer(renderer, transportSystemHighlightMaterial, matIndex);
                }
            }
        }
    }

    protected override bool isBlockCorrectTypeForThisBuilder(Block block)
    {
        return base.isBlockCorrectTypeForThisBuilder(block) && block is TransportSystem;
    }
}
