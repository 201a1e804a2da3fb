/*
 * Shows one attraction as an entry in the build menu and supplies its label texts, tooltip and
 * preview image. setObject fills a footprint label for flat rides and a count of saved blueprints,
 * and updatePrice gives vehicle rides a base price followed by a plus sign. getTooltip builds rich
 * text in one shared static StringBuilder, with helper appendPopularityModifier writing into it.
 * renderItemEntry sends tracked rides and boat rides to builders that assemble an inactive preview
 * hierarchy and queue it with PreviewRenderer, with onItemRendered as the callback; a cached
 * texture skips that work.
 */
using Parkitect.UI;
using System.Text;

namespace Parkitect.UI
{
    public class AttractionBuilderEntry : UIItemEntry
    {
        /// <summary>
        /// Shared by every entry: getTooltip clears it on each call and returns a new string from
        /// ToString, so reuse between calls is fine, but appendPopularityModifier only makes sense
        /// while getTooltip is building.
        /// </summary>
        private static StringBuilder tooltipBuilder = new StringBuilder();
        
        /// <summary>
        /// Shows how many saved blueprints match this item's reference name; it is set at the end
        /// of setObject.
        /// </summary>
        [UnityEngine.SerializeField] private TMPro.TextMeshProUGUI blueprintCountText;
        
        
        /// <summary>
        /// Shows the footprint for flat rides and is hidden for every other item type.
        /// </summary>
        public TMPro.TextMeshProUGUI sizeText;

        public override void setObject(SerializedMonoBehaviour itemPrefab)
        {
            // An exception from the base setup is logged and not rethrown, so the size and
            // blueprint labels below are still filled in.
            try
            {
                base.setObject(itemPrefab);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.Log(string.Format("Could not set {0} as item in AttractionBuilderEntry", item.name));
                UnityEngine.Debug.LogError(e);
            }

            // Flat rides show the footprint as zSize "x" xSize, so zSize 3 and xSize 4 gives
            // "3x4"; the label is made visible even if the text was not set.
            if (itemPrefab is FlatRide)
            {
                FlatRide flatRide = itemPrefab as FlatRide;
                if (flatRide != null)
                {
                    this.sizeText.text = flatRide.zSize + "x" + flatRide.xSize;   
                }
                this.sizeText.gameObject.SetActive(true);
            }
            else
            {
                this.sizeText.gameObject.SetActive(false);
            }

            // Counts the blueprints whose reference name matches this item and formats that number
            // for the label.
            blueprintCountText.text = TextUtility.formatNumber(BlueprintManager.Instance.getBlueprintsFor(item.getReferenceName()).Count);
        }
        
        
        /// <summary>
        /// For vehicle rides, the label shows the BuildableObject base price followed by "+", and
        /// the base pricing is skipped. If the component or the label is missing, nothing is
        /// written at all.
        /// </summary>
        protected override void updatePrice()
        {
            if (item is VehicleRide)
            {
                var buildable = item.GetComponent<BuildableObject>();

                if (buildable != null && priceText != null)
                {
                    priceText.text = TextUtility.formatPrice(buildable.getBasePrice()) + "+";
                }

                // Returning here stops base.updatePrice from overwriting the "+" price.
                return;
            }

            base.updatePrice();
        }

        /// <summary>
        /// Builds sections in a fixed order: name, number already built, description, flat-ride
        /// ratings, then popularity modifiers. Each section is separated from the one before by an
        /// empty line, made with two AppendLine calls.
        /// </summary>
        protected override string getTooltip(SerializedMonoBehaviour item)
        {
            tooltipBuilder.Clear();

            Attraction attraction = item as Attraction;
            tooltipBuilder.Append("<b>" + attraction.getName() + "</b>");

            // Counts the park's attractions that share this reference name. For example, two built
            // copies give count 2 and add an "existing in park" line; a count of zero leaves the
            // line out.
            int count = 0;
            foreach (Attraction existingAttraction in GameController.Instance.park.getAttractions())
            {
                if (existingAttraction.getReferenceName() == attraction.getReferenceName())
                {
                    count++;
                }
            }
            if (count != 0)
            {
                tooltipBuilder.AppendLine().AppendLine().Append(GlobalStrings.getExistingCountInParkString(count));
            }

            if (!string.IsNullOrEmpty(attraction.description))
            {
                // The description is passed through I18N.GetString, so it is used as a
                // localization key and not shown verbatim.
                tooltipBuilder.AppendLine().AppendLine().Append(I18N.GetString(attraction.description));
            }

            if (attraction.isScenicRide)
            {
                // Only a single line break is added here, so the scenic explanation stays in the
                // same paragraph as the description.
                tooltipBuilder.AppendLine().Append(GlobalStrings.SCENIC_RIDE_EXPLANATION);
            }
            
            // Flat rides get a block of excitement, intensity and nausea ratings; the last rating
            // uses Append so the tooltip does not end with a line break.
            if (attraction is FlatRide)
            {
                FlatRide flatRide = attraction as FlatRide;

                tooltipBuilder.AppendLine().AppendLine();
                tooltipBuilder.AppendLine(I18N.GetString("<b>Excitement:</b> {0}", TextUtility.formatExcitementRating(flatRide.excitementRating)));
                tooltipBuilder.AppendLine(I18N.GetString("<b>Intensity:</b> {0}", TextUtility.formatIntensityRating(flatRide.intensityRating, false)));
                tooltipBuilder.Append(I18N.GetString("<b>Nausea:</b> {0}", TextUtility.formatNauseaRating(flatRide.nauseaRating, false)));
            }

            // Tracks whether the modifier block has started. The first modifier is set off by an
            // empty line, and each later one follows with a single break.
            bool hasAppendedPopularityModifier = false;
            // Only rain protection strictly above 0.5 counts, so 0.5 itself adds no rain line.
            if (attraction.rainProtection > 0.5f)
            {
                appendPopularityModifier(GlobalStrings.POPULARITY_ICON_RAIN + " " + GlobalStrings.POPULARITY_INCREASE_RAIN, hasAppendedPopularityModifier);
                hasAppendedPopularityModifier = true;
            }
            // HOT and COLD exclude each other, so at most two modifier lines appear: rain and one
            // temperature.
            if (attraction.temperaturePreference == TemperaturePreference.HOT)
            {
                appendPopularityModifier(GlobalStrings.POPULARITY_ICON_HIGH_TEMPERATURE + " " + GlobalStrings.POPULARITY_INCREASE_HIGH_TEMPERATURES, hasAppendedPopularityModifier);
                hasAppendedPopularityModifier = true;
            }
            else if (attraction.temperaturePreference == TemperaturePreference.COLD)
            {
                appendPopularityModifier(GlobalStrings.POPULARITY_ICON_LOW_TEMPERATURE + " " + GlobalStrings.POPULARITY_INCREASE_LOW_TEMPERATURES, hasAppendedPopularityModifier);
                hasAppendedPopularityModifier = true;
            }

            return tooltipBuilder.ToString();
        }

        /// <summary>
        /// Starts the modifier block with an empty line when nothing has been written yet,
        /// otherwise continues with a single line break, and then appends the text.
        /// </summary>
        private void appendPopularityModifier(string text, bool hasAppendedPopularityModifiers)
        {
            if (!hasAppendedPopularityModifiers)
            {
                tooltipBuilder.AppendLine().AppendLine();
            }
            else
            {
                tooltipBuilder.AppendLine();
            }

            tooltipBuilder.Append(text);
        }

        /// <summary>
        /// Opens a blueprint window filtered by a category path: "Flat Rides/" for flat rides and
        /// "Tracked Rides/" for every other attraction, followed by the unlocalized name.
        /// </summary>
        public void buildBlueprint()
        {
            BlueprintWindow blueprintWindow = UIWindowsController.Instance.spawnWindowFromPrefab<BlueprintWindow>(ScriptableSingleton<UIAssetManager>.Instance.blueprintWindowGO);
                
            Attraction attraction = item as Attraction;
            if (attraction is FlatRide)
            {
                blueprintWindow.loadFilteredBy("Flat Rides/" + attraction.getUnlocalizedName());    
            }
            else
            {
                blueprintWindow.loadFilteredBy("Tracked Rides/" + attraction.getUnlocalizedName());
            }
        }

        /// <summary>
        /// TrackedRide is tested before BoatRide; any other item uses the base rendering.
        /// </summary>
        protected override void renderItemEntry(bool cache)
        {
            if (item is TrackedRide)
            {
                renderItemEntryTrackedRide(cache);
            }
            else if (item is BoatRide)
            {
                renderItemEntryBoatRide(cache);
            }
            else
            {
                base.renderItemEntry(cache);
            }
        }

        protected void renderItemEntryBoatRide(bool cache)
        {
            // With no image target, nothing is rendered and nothing is queued.
            if (rawImage == null)
            {
                return;
            }
            
            // The loading texture stays visible until onItemRendered supplies the finished
            // preview.
            rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;

            BoatRide boatRide = (BoatRide) item;

            // On a cache hit, the stored texture goes straight to onItemRendered and no preview
            // instance is built.
            if (cache)
            {
                UnityEngine.Texture cachedTexture = PreviewRenderer.Instance.fetchFromCache(item.gameObject);
                if (cachedTexture != null)
                {
                    onItemRendered(item.gameObject, cachedTexture);
                    return;
                }
            }

            // Empty container that becomes the render-queue item; the ride clone is parented under
            // it further down.
            UnityEngine.GameObject parentGO = new UnityEngine.GameObject("BoatRidePreview");

            // The flags are set before Initialize so that initialization already sees a preview
            // that cannot be refunded and is not serialized.
            BoatRide previewInstance = UnityEngine.Object.Instantiate(boatRide);
            previewInstance.canBeRefunded = false;
            previewInstance.dontSerialize = true;
            previewInstance.isPreview = true;
            previewInstance.Initialize();

            UnityEngine.GameObject previewInstanceGO = previewInstance.gameObject;
            previewInstanceGO.layer = LayerMasks.ID_DEFAULT;

            // The platform clone also skips block registration and rendering on start, and is
            // parented under the ride clone before it is initialized.
            BoatRidePlatform previewInstancePlatform = UnityEngine.Object.Instantiate(boatRide.boatRidePlatformGO);
            previewInstancePlatform.canBeRefunded = false;
            previewInstancePlatform.dontSerialize = true;
            previewInstancePlatform.isPreview = true;
            previewInstancePlatform.dontRegisterBlock = true;
            previewInstancePlatform.dontRenderOnStart = true;
            previewInstancePlatform.transform.parent = previewInstance.transform;

            previewInstancePlatform.Initialize();

            System.Collections.Generic.List<Boat> boats = new System.Collections.Generic.List<Boat>();
            // Runs exactly once, so the preview shows one boat, created as vehicle 0 of 1.
            for (int i = 0; i < 1; i++)
            {
                Boat boat = boatRide.getVehicleInstantiator().instantiateVehicle(i, 1) as Boat;
                
                boat.dontSerialize = true;
                boat.isPreview = true;
                boat.Initialize();

                boat.setRestraintsClosed();
                boats.Add(boat);
            }

            for (int i = 0; i < boats.Count; i++)
            {
                Boat boat = boats[i];
                // Each boat sits at the platform's origin with no rotation of its own.
                boat.transform.parent = previewInstancePlatform.transform;

                boat.transform.localPosition = UnityEngine.Vector3.zero;
                boat.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            previewInstance.transform.parent = parentGO.transform;
            
            // Points the ride clone along world +X inside the container.
            previewInstance.transform.forward = UnityEngine.Vector3.right;

            // The hierarchy is deactivated before queueing and is marked as a manually prepared
            // instance rather than a prefab.
            parentGO.SetActive(false);

            RenderQueueEntry renderQueueEntry = new RenderQueueEntry();
            renderQueueEntry.itemPrefab = parentGO;
            renderQueueEntry.isManuallyPreparedInstance = true;
            renderQueueEntry.onRenderedHandler = onItemRendered;
            renderQueueEntry.cache = cache;

            PreviewRenderer.Instance.render(renderQueueEntry);
        }

        protected void renderItemEntryTrackedRide(bool cache)
        {
            if (rawImage == null)
            {
                return;
            }
            
            // Same placeholder and cache shortcut as the boat-ride path.
            rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;

            TrackedRide ride = (TrackedRide) item;

            if (cache)
            {
                UnityEngine.Texture cachedTexture = PreviewRenderer.Instance.fetchFromCache(item.gameObject);
                if (cachedTexture != null)
                {
                    onItemRendered(item.gameObject, cachedTexture);
                    return;
                }
            }

            UnityEngine.GameObject parentGO = new UnityEngine.GameObject("TrackedRidePreview");

            TrackedRide previewInstance = UnityEngine.Object.Instantiate(ride);
            previewInstance.canBeRefunded = false;
            previewInstance.dontSerialize = true;
            previewInstance.isPreview = true;
            previewInstance.Initialize();

            UnityEngine.GameObject previewInstanceGO = previewInstance.gameObject;
            previewInstanceGO.layer = LayerMasks.ID_DEFAULT;

            // A separate Track4 instance is given to the ride clone as its track; the cars and the
            // straight segment below are attached to it.
            Track4 previewInstanceTrack = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
            previewInstance.Track = previewInstanceTrack;
            
            previewInstanceTrack.dontSerialize = true;
            previewInstanceTrack.isPreview = true;
            previewInstanceTrack.Initialize();

            float carTotalLength = 0f;

            System.Collections.Generic.List<Car> cars = new System.Collections.Generic.List<Car>();
            // Car count n is min(min(minTrainLength + 2, defaultTrainLength), maxTrainLength). For
            // example, min 1, default 6 and max 8 give min(3, 6) = 3 and then min(3, 8) = 3 cars.
            for (int i = 0, n = UnityEngine.Mathf.Min(UnityEngine.Mathf.Min(ride.getVehicleInstantiator().minTrainLength + 2, ride.getVehicleInstantiator().defaultTrainLength), ride.getVehicleInstantiator().maxTrainLength); i < n; i++)
            {
                // Cars come from the clone's vehicle instantiator as car i of n, and each is bound
                // to the preview track before Initialize.
                Car c = previewInstance.getVehicleInstantiator().instantiateVehicle(i, n) as Car;
                c.track = previewInstanceTrack;

                c.dontSerialize = true;
                c.isPreview = true;
                c.Initialize();

                c.setRestraintsClosed();

                // Adds up the full length of every car including both offsets; three cars of 2 +
                // 0.25 + 0.25 total 7.5.
                carTotalLength += c.lengthAxis + c.offsetFront + c.offsetBack;
                cars.Add(c);
            }

            // The straight is one unit longer than the train, so 7.5 gives 8.5, leaving 0.5 free
            // at each end.
            float straightLength = carTotalLength + 1f;

            // The curve is built around x = -100, and the ride clone is later placed at local +100
            // in the container, the opposite offset.
            UnityEngine.Vector3 offset = new UnityEngine.Vector3(-100f, 0f, 0f);
            
            Straight4 previewInstanceStraight = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Straight4>(Prefabs.Straight);
            CubicBezier curve = new CubicBezier();
            // The control points sit at -L/2, -L/4, L/4 and L/2 on one axis, so the Bezier is a
            // straight line. With L = 8.5 they are -4.25, -2.125, 2.125 and 4.25, each shifted by
            // the offset.
            curve.p0 = offset + new UnityEngine.Vector3(-straightLength / 2f, 0, 0);
            curve.p1 = offset + new UnityEngine.Vector3(-straightLength / 4f, 0, 0);
            curve.p2 = offset + new UnityEngine.Vector3(straightLength / 4f, 0, 0);
            curve.p3 = offset + new UnityEngine.Vector3(straightLength / 2f, 0, 0);
            // The curve is added to the segment and the segment to the track before the segment is
            // initialized.
            previewInstanceStraight.addCurve(curve);
            previewInstanceTrack.addSegment(previewInstanceStraight);

            previewInstanceStraight.canBeRefunded = false;
            previewInstanceStraight.dontSerialize = true;
            previewInstanceStraight.isPreview = true;
            previewInstanceStraight.Initialize();

            float carOffset = 0f;

            for (int i = 0; i < cars.Count; ++i)
            {
                Car c = cars[i];
                
                c.transform.parent = previewInstanceStraight.transform;

                // Distance for each car is -(slack / 2) - carOffset - offsetFront, where slack is
                // straightLength - carTotalLength. With slack 1, the first car starts at -0.5 -
                // offsetFront; it is converted to a track parameter for reposition.
                c.reposition(0, previewInstanceTrack.getTForDistance(1, -(straightLength - carTotalLength) / 2f - carOffset - c.offsetFront), 0);

                // Accumulates full car lengths so that each following car is placed directly
                // behind the previous one.
                carOffset += c.lengthAxis + c.offsetBack + c.offsetFront;
            }

            previewInstance.transform.parent = parentGO.transform;
            previewInstance.transform.localPosition = -offset;

            parentGO.SetActive(false);

            RenderQueueEntry renderQueueEntry = new RenderQueueEntry();
            renderQueueEntry.itemPrefab = parentGO;
            renderQueueEntry.isManuallyPreparedInstance = true;
            renderQueueEntry.onRenderedHandler = onItemRendered;
            renderQueueEntry.cache = cache;

            PreviewRenderer.Instance.render(renderQueueEntry);
        }
    }
}
