/*
 * Drives the campaign setup panel. The player picks a campaign type, a runtime and a medium from
 * dropdowns and, for shop or attraction campaigns, a target through a mouse picker tool. Each
 * choice is written into selectedCampaign, and the cost label, target label and start button
 * reflect it. Running and ended campaigns are rebuilt as CampaignEntry rows whenever the campaign
 * runner reports a start or an end. AdvertisablePickerTool turns a left click on a world object
 * into an IAdvertisable, and AttractionPickerTool extends that to paths and exits belonging to
 * attractions.
 */
using System;
using TMPro;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class CampaignTab : UnityEngine.MonoBehaviour {
        public TMP_Dropdown campaignDropdown;

        public TMP_Dropdown runtimeDropdown;

        public TMP_Dropdown mediaDropdown;

        public TMPro.TextMeshProUGUI costsLabel;

        public Button shopSelectButton;

        public Button attractionSelectButton;

        public Button startButton;

        public TMPro.TextMeshProUGUI advertisingForLabel;

        public UITooltip tooltip;

        public RectTransform runningCampaignsHolder;

        public RectTransform endedCampaignsHolder;

        /// <summary>
        /// New instance of the chosen campaign type being configured; it is null only until Awake
        /// selects the first type.
        /// </summary>
        private AdvertisingCampaign selectedCampaign;

        /// <summary>
        /// Picker tools are created on the first press of their select button and stay null until
        /// then, which Update and OnDisable allow for.
        /// </summary>
        private AdvertisablePickerTool<Shop> shopPickerTool;

        private AttractionPickerTool attractionPickerTool;

        void Awake () {
            mediaDropdown.AddOptions(AdvertisingCampaign.humanReadableMedia.Select(a => a.Key).ToList());
            // selectedCampaign is still null here, so this only sets both labels to "-";
            // onCampaignSelected below applies the medium once an instance exists.
            onMediumSelected(0);

            campaignDropdown.AddOptions(GameController.Instance.park.campaignRunner.advertisingCampaigns.Select(a => a.getName()).ToList());
            onCampaignSelected(0);

            // onCampaignSelected has just set the tooltip state, so this leaves it hidden until
            // the next selection or money change recomputes it.
            tooltip.enabled = false;

            refreshCampaignLists();
        }

        /// <summary>
        /// Listeners are attached only while the tab is active, and OnDisable detaches the same
        /// three handlers.
        /// </summary>
        private void OnEnable() {
            GameController.Instance.park.campaignRunner.OnCampaignStart += refreshCampaignLists;
            GameController.Instance.park.campaignRunner.OnCampaignEnd += refreshCampaignLists;
            EventManager.Instance.OnMoneyChanged += updateStartButtonAndTooltip;
        }

        void OnDisable() {
            GameController.Instance.park.campaignRunner.OnCampaignStart -= refreshCampaignLists;
            GameController.Instance.park.campaignRunner.OnCampaignEnd -= refreshCampaignLists;
            EventManager.Instance.OnMoneyChanged -= updateStartButtonAndTooltip;

            // Hiding the tab also ends any picking in progress; either tool field may still be
            // null here.
            GameController.Instance.removeMouseTool(shopPickerTool);
            GameController.Instance.removeMouseTool(attractionPickerTool);
        }

        /// <summary>
        /// Rebuilds both lists from scratch by destroying every existing row, then adding a
        /// CampaignEntry for each fully set-up advertising campaign. The parameter exists only to
        /// match the runner's event signature and is not read.
        /// </summary>
        private void refreshCampaignLists(AbstractCampaign c = null) {
            foreach (Transform child in runningCampaignsHolder.transform) {
                Destroy(child.gameObject);
            }

            foreach (Transform child in endedCampaignsHolder.transform) {
                Destroy(child.gameObject);
            }

            foreach (AdvertisingCampaign campaign in GameController.Instance.park.campaignRunner.runningCampaigns.OfType<AdvertisingCampaign>()) {
                // CampaignEntry reads the target and medium, so campaigns that are not fully set
                // up are left out of the list.
                if (!campaign.isFullySetUp()) {
                    continue;
                }

                CampaignEntry ce = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.campaignEntryGO);

                ce.setCampaign(campaign);

                // Passing false for worldPositionStays lets the row take the holder's layout
                // instead of keeping the prefab's world position.
                ce.transform.SetParent(runningCampaignsHolder.transform, false);
            }

            foreach (AdvertisingCampaign campaign in GameController.Instance.park.campaignRunner.endedCampaigns.OfType<AdvertisingCampaign>()) {
                if (!campaign.isFullySetUp()) {
                    continue;
                }

                CampaignEntry ce = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.campaignEntryGO);

                ce.setCampaign(campaign);

                ce.transform.SetParent(endedCampaignsHolder.transform, false);
            }
        }

        /// <summary>
        /// Picker tools poll input here; tick itself ignores frames in which the tool is not the
        /// active mouse tool.
        /// </summary>
        private void Update() {
            if (shopPickerTool != null) {
                shopPickerTool.tick();
            }

            if (attractionPickerTool != null) {
                attractionPickerTool.tick();
            }
        }

        /// <summary>
        /// Handler for the campaign dropdown. It cancels picking, hides both target buttons, and
        /// builds a new instance of the chosen type, which drops the previous target. It then
        /// reapplies the medium and runtime from the dropdowns.
        /// </summary>
        public void onCampaignSelected(Int32 index) {
            GameController.Instance.removeMouseTool(shopPickerTool);
            GameController.Instance.removeMouseTool(attractionPickerTool);

            attractionSelectButton.gameObject.SetActive(false);
            shopSelectButton.gameObject.SetActive(false);

            // Relies on each campaign type having a parameterless constructor. The index maps into
            // advertisingCampaigns because Awake filled the dropdown in that order.
            selectedCampaign = (AdvertisingCampaign)Activator.CreateInstance(GameController.Instance.park.campaignRunner.advertisingCampaigns[index].GetType());

            updateSelectedMedium();

            // Each type has its own runtimes, so the options are rebuilt. Setting value to 0 gives
            // no notification when it already was 0, so onRuntimeSelected is called directly.
            runtimeDropdown.ClearOptions();
            runtimeDropdown.AddOptions(selectedCampaign.getRuntimes().Select(r => TextUtility.formatTimespan(r)).ToList());
            runtimeDropdown.value = 0;
            onRuntimeSelected(0);

            // Park campaigns get the park as target right away. Attraction and shop campaigns show
            // their picker button and get a target only through onAdvertisableSelected.
            switch (selectedCampaign.getAdvertisableType()) {
                case AdvertisingCampaign.Advertisable.PARK: {
                    selectedCampaign.setAdvertisable(GameController.Instance.park);
                    break;
                }
                case AdvertisingCampaign.Advertisable.ATTRACTION: {
                    attractionSelectButton.gameObject.SetActive(true);
                    break;
                }
                case AdvertisingCampaign.Advertisable.SHOP: {
                    shopSelectButton.gameObject.SetActive(true);
                    break;
                }
            }

            updateLabels();
        }

        public void onRuntimeSelected(Int32 index) {
            updateSelectedRuntime();

            updateLabels();
        }

        private void updateSelectedRuntime() {
            if (selectedCampaign == null) {
                return;
            }

            // The runtime dropdown index maps straight into getRuntimes, which holds because the
            // options were built from that same list.
            selectedCampaign.setRunTime(selectedCampaign.getRuntimes()[runtimeDropdown.value]);
        }

        public void onMediumSelected(Int32 index) {
            updateSelectedMedium();

            updateLabels();
        }

        private void updateSelectedMedium() {
            if (selectedCampaign == null) {
                return;
            }

            // humanReadableMedia is indexed by position, pairing a label (Key) with a medium
            // (Value), in the order Awake gave the dropdown.
            selectedCampaign.setMedium(AdvertisingCampaign.humanReadableMedia[mediaDropdown.value].Value);
        }

        public void updateLabels() {
            if (selectedCampaign == null) {
                costsLabel.text = "-";
                advertisingForLabel.text = "-";
                return;
            }

            // A cost is shown only once the campaign is fully set up, so a shop campaign without a
            // picked shop shows "-".
            if (selectedCampaign.isFullySetUp()) {
                costsLabel.text = TextUtility.formatMoney(selectedCampaign.getCost());
            } else {
                costsLabel.text = "-";
            }

            if (selectedCampaign.advertisable != null) {
                advertisingForLabel.text = selectedCampaign.advertisable.getAdvertisingName();
            } else {
                advertisingForLabel.text = "-";
            }

            updateStartButtonAndTooltip();
        }

        /// <summary>
        /// Start is allowed only if the campaign is fully set up, no running campaign advertises
        /// the same target, and the park may afford the cost. The money check runs second, so its
        /// message replaces the duplicate message when both apply. The float parameter only matches
        /// OnMoneyChanged and is not read.
        /// </summary>
        private void updateStartButtonAndTooltip(float newmoney = 0f) {
            Boolean canStart = selectedCampaign.isFullySetUp();

            Boolean somethingStoppingStart = false;

            if (campaignForAdvertisableExists(selectedCampaign)) {
                somethingStoppingStart = true;
                tooltip.text = I18N.GetString("You already have a campaign for {0}",selectedCampaign.advertisable.getAdvertisingName());
            }

            if (!GameController.Instance.park.parkInfo.mayDoPurchase(selectedCampaign.getCost())) {
                somethingStoppingStart = true;
                tooltip.text = GlobalStrings.NOT_ENOUGH_MONEY;
            }

            startButton.interactable = canStart && !somethingStoppingStart;
            tooltip.enabled = !canStart || somethingStoppingStart;
        }

        /// <summary>
        /// Scans the running campaigns, skips those that are not advertising campaigns through the
        /// as-cast, and leaves the match against each target to isAdvertisementFor.
        /// </summary>
        private Boolean campaignForAdvertisableExists(AdvertisingCampaign campaign) {
            foreach(var iCampaign in GameController.Instance.park.campaignRunner.runningCampaigns) {
                var c = iCampaign as AdvertisingCampaign;
                if(c != null && campaign.isAdvertisementFor(c.advertisable)) {
                    return true;
                }
            }

            return false;
        }

        public void onStart() {
            // On success, a new instance of the same type replaces selectedCampaign, so later
            // edits do not touch the started campaign. The dropdown medium and runtime are not
            // written into the new instance here.
            if (GameController.Instance.park.campaignRunner.startCampaign(selectedCampaign)) {
                this.selectedCampaign =
                    (AdvertisingCampaign)Activator.CreateInstance(this.selectedCampaign.GetType());
            }

            updateStartButtonAndTooltip();
            updateLabels();
        }

        /// <summary>
        /// The button toggles picking. The first press creates the tool and subscribes to its
        /// picks, and later presses enable the tool or, if it is already active, remove it.
        /// </summary>
        public void onStartSelectingShop() {
            if (shopPickerTool == null) {
                shopPickerTool = new AdvertisablePickerTool<Shop>();
                shopPickerTool.OnAdvertisablePicked += onAdvertisableSelected;
            }

            if (!GameController.Instance.isActiveMouseTool(shopPickerTool)) {
                GameController.Instance.enableMouseTool(shopPickerTool);
            } else {
                GameController.Instance.removeMouseTool(shopPickerTool);
            }
        }

        public void onStartSelectingAttraction() {
            if(attractionPickerTool == null) {
                attractionPickerTool = new AttractionPickerTool();
                attractionPickerTool.OnAdvertisablePicked += onAdvertisableSelected;
            }

            if(!GameController.Instance.isActiveMouseTool(attractionPickerTool)) {
                GameController.Instance.enableMouseTool(attractionPickerTool);
            } else {
                GameController.Instance.removeMouseTool(attractionPickerTool);
            }
        }

        /// <summary>
        /// Applies the picked target and writes the dropdown medium and runtime again before
        /// refreshing the labels. It then removes both picker tools, so one click selects one
        /// target.
        /// </summary>
        private void onAdvertisableSelected(IAdvertisable advertisable) {
            if(selectedCampaign == null) {
                return;
            }

            selectedCampaign.setAdvertisable(advertisable);

            updateSelectedMedium();
            updateSelectedRuntime();

            updateLabels();

            GameController.Instance.removeMouseTool(shopPickerTool);
            GameController.Instance.removeMouseTool(attractionPickerTool);
        }
    }

    /// <summary>
    /// Mouse tool that reacts to a left click that is not over UI. It finds the serialized object
    /// below the mouse, looks up a T on it or its parents, and raises OnAdvertisablePicked if
    /// extractAdvertisable yields an IAdvertisable.
    /// </summary>
    class AdvertisablePickerTool<T> : AbstractMouseTool {
        public delegate void OnAdvertisablePickedHandler(IAdvertisable pickedShop);

        public event OnAdvertisablePickedHandler OnAdvertisablePicked;

        public void tick() {
            if (!GameController.Instance.isActiveMouseTool(this) || UIUtility.isMouseOverUIElement()) {
                return;
            }

            if (Input.GetMouseButtonDown(0)) {
                Utility.ObjectBelowMouseInfo hit = Utility.getObjectBelowMouse<SerializedMonoBehaviour>();

                if (hit.hitObject != null) {
                    // With T as Shop, the parent lookup finds the shop even when a child part of
                    // it was clicked.
                    IAdvertisable pickedAdvertisable = extractAdvertisable(hit.hitObject.gameObject.GetComponentInParent<T>());

                    if (pickedAdvertisable != null) {
                        if (OnAdvertisablePicked != null) {
                            OnAdvertisablePicked.Invoke(pickedAdvertisable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base conversion: the found component counts only if it implements IAdvertisable itself,
        /// otherwise the result is null.
        /// </summary>
        protected virtual IAdvertisable extractAdvertisable(T pickedObject) {
            return pickedObject as IAdvertisable;
        }

        public override void onMouseToolEnable() {
            base.onMouseToolEnable();
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
        }

        public override void onMouseToolDisable() {
            base.onMouseToolDisable();
            // Resets the cursor only while it is still the picking cursor, so a cursor set by a
            // tool enabled in the meantime is kept.
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING) {
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
            }
        }

        public override bool canEscapeMouseTool() {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures() {
            return GameController.GameFeature.Picking;
        }
    }

    /// <summary>
    /// Accepts any serialized object and maps it to an attraction, checking in order for an
    /// Attraction on a parent, a path leading to a station, or an exit; anything else yields null.
    /// </summary>
    class AttractionPickerTool : AdvertisablePickerTool<SerializedMonoBehaviour> {
        protected override IAdvertisable extractAdvertisable(SerializedMonoBehaviour pickedObject) {
            var attraction = pickedObject.gameObject.GetComponentInParent<Attraction>();
            if (attraction != null) {
                return attraction;
            }

            if (pickedObject is PathToAttraction) {
                // Yields null when the path has no station controller.
                return (pickedObject as PathToAttraction).getStationController()?.getAttraction();
            }

            if (pickedObject is Exit) {
                return (pickedObject as Exit).attraction;
            }

            return null;
        }
    }
}
