/*
 * Lets the player buy for-sale land tiles by dragging a rectangle over the terrain. When the tool
 * is enabled it creates two terrain overlays: one marks every for-sale tile in the park, and one
 * follows the dragged rectangle. Each frame, Update raycasts the mouse onto the terrain, records
 * the drag's start and current points, and redraws the selection together with a price tag showing
 * what the for-sale tiles inside it cost. On release the purchase goes through only if it is
 * affordable, the tiles become owned, the money is charged, and the for-sale overlay is rebuilt.
 */
using Parkitect.UI;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class LandOwnershipTools : TabbedBuilderBase
    {
        [SerializeField] private TextMeshProUGUI additionalInfoText;
        public Material forSaleMaterial;
        private Material forSaleMaterialInstance;
        /// <summary>
        /// Created lazily on the first dragging frame and kept until release or escape; on a
        /// successful purchase it is released to float away, otherwise it is destroyed.
        /// </summary>
        private MoneyLabel priceTag;
        private TerrainAreaHighlightRectangle landSelectionHighlight;
        private TerrainAreaHighlight availableLandHighlight;
        /// <summary>
        /// Latest terrain point under the cursor while dragging; paired with mouseDownWorldPosition
        /// to span the selection rectangle.
        /// </summary>
        private Vector3 currentMouseWorldPosition;

        protected override void Awake()
        {
            base.Awake();

            // The info line shows either that nothing is for sale or the price of one tile.
            if (!GameController.Instance.park.isAnyLandAvailableForPurchase())
            {
                additionalInfoText.text = I18N.GetString("There is no land available for purchase.");
            }
            else
            {
                additionalInfoText.text = I18N.GetString("Land price per tile: {0}", 
                    TextUtility.formatMoney(gameController.park.parkInfo.landTilePrice));
            }
        }

        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();

            // Instantiating the material gives this tool its own copy, so setting the faint 0.2
            // alpha does not change the shared forSaleMaterial asset.
            forSaleMaterialInstance = Instantiate(forSaleMaterial);
            forSaleMaterialInstance.color = new Color(1, 1, 1, 0.2f);

            landSelectionHighlight = Instantiate(AssetManager.Instance.terrainAreaHighlightRectangleGO);
            landSelectionHighlight.setMaterial(ghostMaterial);

            availableLandHighlight = Instantiate(AssetManager.Instance.terrainAreaHighlightGO);
            availableLandHighlight.setMaterial(forSaleMaterialInstance);

            // Needs availableLandHighlight, created just above, to exist.
            drawAvailableLand();
        }

        protected void Update()
        {
            if (!gameController.isActiveMouseTool(this))
                return;

            // A press over a UI element, or one that misses the terrain, does not start a drag.
            if (Input.GetMouseButtonDown(0) && !UIUtility.isMouseOverUIElement())
            {
                var hitInfo = getHitInfo();

                if (hitInfo.hitSomething)
                {
                    // when you are on the edge of a tile you want to include the next one
                    // (but i don't like how this breaks the ability to deselect tiles you just selected).
                    mouseDownWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);
                    setMouseDown(true);
                }
            }

            // Only the current corner is tracked while dragging; if the ray misses, the last valid
            // point is kept.
            if (mouseDown)
            {
                var hitInfo = getHitInfo();

                if (hitInfo.hitSomething)
                {
                    // when you are on the edge of a tile you want to include the next one
                    // (but i don't like how this breaks the ability to deselect tiles you just selected).
                    currentMouseWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);
                }
            }

            // Runs every frame, so the rectangle is cleared again once no drag is active.
            drawSelectionHighlight();

            if (Input.GetMouseButtonUp(0))
            {
                // A release that never began a terrain drag buys nothing.
                if (!mouseDown)
                    return;

                setMouseDown(false);

                /*
                 Mouse process this frame done, now do things that has to do with the entire selection.
             */

                var x1 = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                // Floor of the min and max gives inclusive tile bounds: a start at (3.2, 5.9) and
                // an end at (1.7, 6.4) give x 1..3 and z 5..6, six tiles.
                var x2 = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));

                var z1 = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                var z2 = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

                // First pass only counts for-sale tiles; missing patches and tiles that are owned
                // or otherwise not for sale cost nothing. Three for-sale tiles cost 3 ×
                // landTilePrice.
                var tilesPurchased = 0;
                for (var x = x1; x <= x2; x++)
                for (var z = z1; z <= z2; z++)
                {
                    LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);

                    if (landPatch == null)
                        continue;

                    if (landPatch.Ownership == LandPatch.OwnershipState.FOR_SALE)
                        tilesPurchased += 1;
                }

                var landTilePrice = gameController.park.parkInfo.landTilePrice;

                var price = tilesPurchased * landTilePrice;

                // Nothing changes unless at least one tile is for sale and the park may spend the
                // whole price; there is no partial purchase.
                if (tilesPurchased > 0 &&
                    gameController.park.parkInfo.mayDoPurchase(price))
                {
                    // Second pass over the same rectangle flips the tiles it counted from FOR_SALE
                    // to OWNED.
                    for (var x = x1; x <= x2; x++)
                    for (var z = z1; z <= z2; z++)
                    {
                        LandPatch landPatch = GameController.Instance.park.getTerrain(x, z);

                        if (landPatch == null)
                            continue;

                        if (landPatch.Ownership == LandPatch.OwnershipState.FOR_SALE)
                            landPatch.Ownership = LandPatch.OwnershipState.OWNED;
                    }

                    // Charged once for the whole rectangle and recorded as a land transaction.
                    gameController.park.parkInfo.moneyTransaction(-price, MonthlyTransactions.Transaction.LAND);
                    if (priceTag != null)
                        priceTag.floatAwayFast();
                    priceTag = null;
                }
                else
                {
                    // Covers both an empty selection and a failed affordability check; the error
                    // only appears when there was something to buy.
                    destroyPriceTag();

                    if (tilesPurchased > 0)
                        ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
                }

                // Rebuilt after every release so bought tiles drop out of the for-sale overlay.
                drawAvailableLand();
            }
        }
        
        protected override void onEscapeBuilding()
        {
            base.onEscapeBuilding();
            
            // Escaping mid-drag also removes the floating price label.
            destroyPriceTag();
        }

        private void destroyPriceTag()
        {
            if (priceTag != null)
            {
                Destroy(priceTag.gameObject);
                priceTag = null;
            }
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            // Unregisters the escape handler so it no longer fires after the tool is switched off.
            EscapeHierarchy.Instance.remove(onEscapeBuilding);

            // During shutdown the overlays are left alone rather than destroyed.
            if (GameController.Instance.isQuittingGame)
                return;

            Destroy(availableLandHighlight.gameObject);
            Destroy(landSelectionHighlight.gameObject);
        }

        private BuilderMousePositionInfo getHitInfo()
        {
            var mouseInfo = new BuilderMousePositionInfo();

            var mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hitInfo;
            // The mask limits hits to the terrain layer, so other scene objects never block the
            // ray.
            if (Physics.Raycast(mouseRay, out hitInfo, float.PositiveInfinity, 1 << LayerMasks.ID_TERRAIN))
            {
                mouseInfo.hitPosition = hitInfo.point;
                mouseInfo.hitSomething = true;
                mouseInfo.hitObject = hitInfo.collider.gameObject;
                mouseInfo.hitLayerMask = 1 << hitInfo.collider.gameObject.layer;
            }

            return mouseInfo;
        }
        
        private void drawAvailableLand()
        {
            // Clears and rescans the whole park, xSize × zSize patches, adding each for-sale one
            // before a single render.
            availableLandHighlight.clear();
            
            for (var x = 0; x < gameController.park.xSize; x++)
            for (var z = 0; z < gameController.park.zSize; z++)
            {
                LandPatch landPatch = gameController.park.getTerrain(x, z);

                if (landPatch == null)
                    continue;

                if (landPatch.Ownership == LandPatch.OwnershipState.FOR_SALE)
                    availableLandHighlight.addLandPatch(landPatch);
            }

            availableLandHighlight.render();
        }

        private void drawSelectionHighlight()
        {
            // While dragging, the rectangle and the price are recomputed from scratch each frame
            // with the same inclusive flooring as the purchase.
            if (mouseDown)
            {
                var x1 = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                var x2 = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));

                var z1 = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                var z2 = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

                landSelectionHighlight.setRectangle(x1, z1, x2, z2);

                var tilesPurchased = 0;
                for (var x = x1; x <= x2; x++)
                for (var z = z1; z <= z2; z++)
                {
                    LandPatch landPatch = gameController.park.getTerrain(x, z);

                    if (landPatch == null)
                        continue;

                    if (landPatch.Ownership == LandPatch.OwnershipState.FOR_SALE)
                        tilesPurchased += 1;
                }

                var price = tilesPurchased * gameController.park.parkInfo.landTilePrice;
                // No price tag is created in the scenario editor, so only the rectangle shows
                // there.
                if (priceTag == null && !GameController.Instance.isInScenarioEditor)
                {
                    priceTag = Instantiate(UIAssetManager.Instance.moneyLabelGO);
                    priceTag.screenOffset = new Vector3(50, -30, 0);
                    priceTag.useWorldPosition = false;
                }

                if (priceTag != null)
                {
                    // Shown as a negative amount and drawn at the cursor in screen space, using
                    // the 50, -30 offset set at creation.
                    priceTag.setMoney(-price);
                    priceTag.screenPosition = Input.mousePosition;
                }
            }
            else
                landSelectionHighlight.clear();

            landSelectionHighlight.render();
        }
    }
}
