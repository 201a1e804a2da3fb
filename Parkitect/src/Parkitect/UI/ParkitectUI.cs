/*
 * UI components for tracked rides, trash bins and utility buildings. A dropdown picks which stat
 * visualizer a tracked ride shows and keeps track of the one visualizer object it created. Builder
 * list entries show an item's name, price, tooltip and a preview texture that arrives through a
 * render callback. A generic popup keeps one open window per derived type in a static field.
 * ConnectedShopsPanel, its row entries and a mouse picker tool let the player link shops to a
 * position, and DepotInfoTab turns those links into depot assignments. The remaining windows and
 * tabs display building data and refresh it from events they subscribe to on setup and unsubscribe
 * from on teardown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
	/// <summary>
	/// Fills a TMP_Dropdown with a leading "none" option followed by one option per visualization
	/// available for the current ride, and creates the matching visualizer when the selection
	/// changes.
	/// </summary>
	public class TrackedRideVisualizerSelectionDropdown : MonoBehaviour
	{
		/// <summary>
		/// Taken from the same GameObject in Awake, so setTrackedRide must not be called before
		/// Awake has run.
		/// </summary>
		private TMP_Dropdown dropdown;
		private TrackedRide trackedRide;

		/// <summary>
		/// Visualizer created by the last successful selection. Its GameObject is destroyed when
		/// another visualization is chosen, when the ride changes, or when this component is
		/// destroyed.
		/// </summary>
		private TrackedRideStatVisualizer activeStatVisualizer;

		void Awake()
		{
			this.dropdown = GetComponent<TMP_Dropdown>();
		}

		void OnDestroy()
		{
			if (this.activeStatVisualizer != null)
				GameObject.Destroy(this.activeStatVisualizer.gameObject);		
		}

		/// <summary>
		/// Positions in this list are the dropdown indices minus one, because option 0 is the "No
		/// visualization enabled" entry. With lateral Gs tracked, option 1 is vertical Gs, 2 is
		/// lateral Gs and 3 is longitudinal Gs.
		/// </summary>
		private List<RideVisualization> rideVisualizations;

		/// <summary>
		/// Rebuilds the visualization list and the dropdown options for a new ride, first
		/// destroying any visualizer left from the previous ride.
		/// </summary>
		public void setTrackedRide(TrackedRide trackedRide)
		{
			this.trackedRide = trackedRide;

			if (this.activeStatVisualizer != null)
				GameObject.Destroy(this.activeStatVisualizer.gameObject);

			this.rideVisualizations = new List<RideVisualization>();

			this.rideVisualizations.Add(new VerticalGRideVisualization(this.trackedRide));
			// The lateral entry is offered only when the ride tracks lateral G. The list then
			// holds seven visualizations instead of six, and every later option shifts by one
			// index.
			if (this.trackedRide.statsTrackLatG)
				this.rideVisualizations.Add(new LateralGRideVisualization(this.trackedRide));
			this.rideVisualizations.Add(new LongitudinalGRideVisualization(this.trackedRide));
			this.rideVisualizations.Add(new AirtimeRideVisualization(this.trackedRide));
			this.rideVisualizations.Add(new VelocityRideVisualization(this.trackedRide));
			this.rideVisualizations.Add(new DecoScoreRideVisualization(this.trackedRide));
			this.rideVisualizations.Add(new BlocksRideVisualization(this.trackedRide));

			// Options are cleared and the "none" entry is added before the visualizations, so
			// index 0 never maps to a visualization.
			this.dropdown.ClearOptions();
			this.dropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString("No visualization enabled")));
			foreach (RideVisualization vis in this.rideVisualizations)
			{
				this.dropdown.options.Add(new TMP_Dropdown.OptionData(vis.getVisualizationName()));
			}
			this.dropdown.RefreshShownValue();
			// Resets the selection to the "none" entry for the new ride.
			this.dropdown.value = 0;
		}

		/// <summary>
		/// Receives the selected dropdown index. Index 0 destroys the current visualizer. Index n
		/// above 0 enables rideVisualizations[n-1]; with lateral Gs tracked, index 2 enables
		/// VisualizeLateralGs.
		/// </summary>
		public void onSelectedVisualizerChanged(int index)
		{
			if (index > 0)
			{
				// The new visualizer is requested before the old one is destroyed. If the ride
				// returns null, the method returns early and the current visualizer stays in
				// place.
				TrackedRideStatVisualizer statVis = this.rideVisualizations[index-1].enableStatVisualizer();
				if(statVis == null)
					return;
				if (this.activeStatVisualizer != null)
					GameObject.Destroy(this.activeStatVisualizer.gameObject);
				this.activeStatVisualizer = statVis;
			}
			else {
				if (this.activeStatVisualizer != null)
					GameObject.Destroy(this.activeStatVisualizer.gameObject);
			}
		}

		/// <summary>
		/// Pairs a localized label with a call that asks the ride to enable one specific visualizer
		/// component type. Each subclass differs only in that type argument and its label.
		/// </summary>
		private abstract class RideVisualization
		{
			protected TrackedRide trackedRide;

			public RideVisualization(TrackedRide trackedRide)
			{
				this.trackedRide = trackedRide;
			}

			public abstract TrackedRideStatVisualizer enableStatVisualizer();
			public abstract string getVisualizationName();
		}

		/// <summary>
		/// The first option after "none"; it is always present regardless of ride settings.
		/// </summary>
		private class VerticalGRideVisualization : RideVisualization
		{
			public VerticalGRideVisualization(TrackedRide trackedRide) : base(trackedRide) {}

			public override TrackedRideStatVisualizer enableStatVisualizer()
			{
				return trackedRide.enableStatVisualizer<VisualizeVerticalGs>();
			}

			public override string getVisualizationName()
			{
				return I18N.GetString("Vertical G-Forces");
			}
		}

		private class LateralGRideVisualization : RideVisualization
		{
			public LateralGRideVisualization(TrackedRide trackedRide) : base(trackedRide) {}

			public override TrackedRideStatVisualizer enableStatVisualizer()
			{
				return trackedRide.enableStatVisualizer<VisualizeLateralGs>();
			}

			public override string getVisualizationName()
			{
				return I18N.GetString("Lateral G-Forces");
			}
		}

		private class LongitudinalGRideVisualization : RideVisualization
		{
			public LongitudinalGRideVisualization(TrackedRide trackedRide) : base(trackedRide) {}

			public override TrackedRideStatVisualizer enableStatVisualizer()
			{
				return trackedRide.enableStatVisualizer<VisualizeLongitudinalGs>();
			}

			public override string getVisualizationName()
			{
				return I18N.GetString("Longitudinal G-Forces");
			}
		}

		private class VelocityRideVisualization : RideVisualization
		{
			public VelocityRideVisualization(TrackedRide trackedRide) : base(trackedRide) {}

			public override TrackedRideStatVisualizer enableStatVisualizer()
			{
				return trackedRide.enableStatVisualizer<VisualizeVelocity>();
			}

			public override string getVisualizationName()
			{
				return I18N.GetString("Velocity");
			}
		}

		private class AirtimeRideVisualization : RideVisualization
		{
			public AirtimeRideVisualization(TrackedRide trackedRide) : base(trackedRide) {}

			public override TrackedRideStatVisualizer enableStatVisualizer()
			{
				return trackedRide.enableStatVisualizer<VisualizeAirtime>();
			}

			public override string getVisualizationName()
			{
				return I18N.GetString("Air time");
			}
		}

		private class DecoScoreRideVisualization : RideVisualization
		{
			public DecoScoreRideVisualization(TrackedRide trackedRide) : base(trackedRide) {}

			public override TrackedRideStatVisualizer enableStatVisualizer()
			{
				return trackedRide.enableStatVisualizer<VisualizeDecoScore>();
			}

			public override string getVisualizationName()
			{
				return I18N.GetString("Scenery Rating");
			}
		}

		/// <summary>
		/// Last entry in the list, so its option index is 6 without lateral tracking and 7 with it.
		/// </summary>
		private class BlocksRideVisualization : RideVisualization
		{
			public BlocksRideVisualization(TrackedRide trackedRide) : base(trackedRide) {}

			public override TrackedRideStatVisualizer enableStatVisualizer()
			{
				return trackedRide.enableStatVisualizer<VisualizeBlocks>();
			}

			public override string getVisualizationName()
			{
				return I18N.GetString("Blocks");
			}
		}
	}

	/// <summary>
	/// Shows a trash bin's fill level as a slider tinted by a gradient, plus how often the bin was
	/// emptied and the total volume it has collected. The display refreshes whenever the bin raises
	/// OnContentsChanged.
	/// </summary>
	public class TrashBinInfoWindow : ObjectInfoWindow<TrashBin>
	{
		[SerializeField] private PaletteGradient sliderColorPaletteGradient;
		[SerializeField] private Slider fillStateSlider;
		[SerializeField] private TextMeshProUGUI timesEmptiedText;
		[SerializeField] private TextMeshProUGUI totalVolumeText;

		protected override void onSetupWindow()
		{
			base.onSetupWindow();
			// Paired with the unsubscription in OnDestroy, so the bin does not keep invoking a
			// destroyed window.
			this.getObject().OnContentsChanged += this.onContentsChanged;
			this.updateUI();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			this.getObject().OnContentsChanged -= this.onContentsChanged;
		}

		private void onContentsChanged()
		{
			this.updateUI();
		}

		private void updateUI()
		{
			// Fill fraction is Contents divided by volume. Contents of 30 in a bin with volume 120
			// gives 0.25, which puts the slider at a quarter and takes the gradient colour at
			// 0.25.
			float normalizedFillState = this.getObject().Contents / this.getObject().volume;
			this.fillStateSlider.normalizedValue = normalizedFillState;
			this.fillStateSlider.fillRect.GetComponent<Image>().color = this.sliderColorPaletteGradient.gradient.Evaluate(normalizedFillState);
			this.timesEmptiedText.text = TextUtility.formatNumber(this.getObject().timesEmptied);
			this.totalVolumeText.text = TextUtility.formatNumber(this.getObject().totalCollectedVolume, 2);
		}
	}

	/// <summary>
	/// Base list entry for buildable items. When given an object it sets the tooltip, price and
	/// name, then requests a preview image whose texture arrives through onItemRendered.
	/// </summary>
	public abstract class UIItemEntry : UIListPanelEntry<SerializedMonoBehaviour>
	{
		public Button button { get; private set; }
		public SerializedMonoBehaviour item { get; private set; }

		public TextMeshProUGUI nameText;	
		public TextMeshProUGUI priceText;

		protected RawImage rawImage;

		/// <summary>
		/// Added in Awake; setObject skips tooltip text while it is null.
		/// </summary>
		private UITooltip uiTooltip;

		/// <summary>
		/// Item whose preview is currently displayed. renderItemEntry compares it with item to
		/// decide whether the loading texture must be shown.
		/// </summary>
		private SerializedMonoBehaviour lastRenderedItem;

		protected virtual void Awake() {
			this.button = GetComponent<Button>();
			this.rawImage = GetComponentInChildren<RawImage>();
			this.uiTooltip = this.gameObject.AddComponent<UITooltip>();
		}

		/// <summary>
		/// Texture from a non-cached render, owned by this entry. It is destroyed when replaced or
		/// on destroy; cached textures are never destroyed here.
		/// </summary>
		private Texture uncachedTexture;
		private bool isCachedTexture = true;
		protected override void OnDestroy() {
			base.OnDestroy();
			if (this.uncachedTexture != null)
				GameObject.Destroy(this.uncachedTexture);
		}

		/// <summary>
		/// Updates the item, the tooltip, the price and the name, then requests a cached render.
		/// </summary>
		public override void setObject(SerializedMonoBehaviour listObject)
		{
			base.setObject(listObject);

			this.item = listObject;

			if (this.uiTooltip != null)
			{
				if (!this.hasComplexTooltip())
					this.uiTooltip.text = this.getTooltip(this.item);
				else
					this.uiTooltip.text = null;
			}
			this.updatePrice();
			if(this.nameText != null )
				this.nameText.text = this.item.getName();

			this.renderItemEntry(true);
		}

		/// <summary>
		/// Render callback. An entry can be given a new item before an earlier render finishes, so
		/// the texture is applied only when the rendered prefab's reference name equals the current
		/// item's.
		/// </summary>
		protected void onItemRendered(GameObject prefab, Texture texture)
		{
			// isCachedTexture reflects the most recent renderItemEntry call, so only textures from
			// non-cached requests are taken into ownership.
			if (!this.isCachedTexture)
			{
				// destroy old texture
				if (this.uncachedTexture != null)
					GameObject.Destroy(this.uncachedTexture);
				this.uncachedTexture = texture;
			}

			if (this.rawImage != null && prefab.GetComponentInChildren<SerializedMonoBehaviour>().getReferenceName() == this.item.getReferenceName())
			{
				this.rawImage.texture = texture;
				this.lastRenderedItem = this.item;
			}
		}

		protected virtual void updatePrice()
		{
			if (this.item == null)
				return;
			// Price text is written only for items that carry a BuildableObject component and when
			// a priceText field is assigned.
			BuildableObject buildableObject = this.item.GetComponent<BuildableObject>();
			if (buildableObject != null && this.priceText != null)
				this.priceText.text = TextUtility.formatPrice(buildableObject.getBasePrice());
		}

		/// <summary>
		/// Shows the loading texture only when the item differs from the last displayed one, so
		/// re-rendering the same item keeps the old image until the new texture arrives.
		/// </summary>
		protected virtual void renderItemEntry(bool cache) {
			if (this.rawImage == null)
				return;

			if (this.lastRenderedItem != this.item)
				this.rawImage.texture = UIAssetManager.Instance.loadingTexture;
			
			this.isCachedTexture = cache;

			PreviewRenderer.Instance.render(this.item.gameObject, this.onItemRendered, cache, this.getDownscaleObjectRenderBelowSize());
		}

		/// <summary>
		/// Extra large objects can take a long time to process / render. <br />
		/// Return the size an object has to be smaller than to get rendered. A large size means the object gets rendered. <br />
		/// If 0, the object will be rendered no matter how large it is.
		/// </summary>
		protected virtual float getDownscaleObjectRenderBelowSize() { return 0; }

		protected virtual string getTooltip(SerializedMonoBehaviour item)
		{
			return item.getDescription();
		}

		/// <summary>
		/// If this entry has a complex tooltip, return true to prevent use of the default mouse-over tooltip.
		/// </summary>
		protected virtual bool hasComplexTooltip() { return false; }

		/// <summary>
		/// Return a tooltip instance (e.g, Instantiated with iEntry passed via constructor argument)
		/// </summary>
		protected virtual Transform instantiateTooltipComplex() { return null; }

		/// <summary>
		/// Passes the factory method itself to the tooltip controller rather than a created
		/// instance.
		/// </summary>
		public void triggerTooltipComplex()
		{
			if (this.hasComplexTooltip())
				UITooltipController.Instance.showTooltip(instantiateTooltipComplex, false, 4f);
		}
	}
	
	/// <summary>
	/// Popup window shared per derived type: the static field belongs to each closed generic type,
	/// so every T has its own slot. It is opened through getInstance, animates open, and closes on
	/// an outside click or through closeOpenInstance.
	/// </summary>
	public class UIItemEntrySettingsWindowSingleton<T> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
		where T : UIItemEntrySettingsWindowSingleton<T>, new()
	{
		public delegate void OnCloseHandler();

		public event OnCloseHandler onClose;

		protected static UIItemEntrySettingsWindowSingleton<T> instance;

		private bool hovered = false;

		private CanvasGroup canvasGroup;

		protected virtual void Awake()
		{
			// Added in Awake so the animations can fade the whole window through a single alpha
			// value.
			this.canvasGroup = this.gameObject.AddComponent<CanvasGroup>();

			this.StartCoroutine(this.animateOpen());
		}

		protected static T getInstance(T tGO)
		{
			// A new window is created only when none is open. Otherwise the existing one is
			// returned and the prefab argument is ignored.
			if(instance == null)
			{
				instance = Instantiate(tGO);
				// Parented under the windows controller with its local layout kept, then moved to
				// last sibling so it draws above the other windows.
				instance.transform.SetParent(UIWindowsController.Instance.transform, false);
				instance.transform.SetAsLastSibling();
			}

			return (T) instance;
		}

		public static void closeOpenInstance()
		{
			if(instance != null)
				instance.close();
		}

		public void close()
		{
			if (this.onClose != null)
				this.onClose();
			// The slot is cleared before the close animation runs, so getInstance can create a new
			// window while this one is still fading out.
			instance = null;
			this.StartCoroutine(this.animateClose());
		}

		private IEnumerator animateClose()
		{
			float t = 0;

			// t advances ten times unscaled delta per frame, so the close takes about 0.1 seconds
			// regardless of Time.timeScale. Alpha and vertical scale shrink toward 0 before the
			// object is destroyed.
			while (t < 1)
			{
				t += Time.unscaledDeltaTime * 10;
				this.canvasGroup.alpha = 1 - t;
				this.transform.localScale = new Vector3(1,1 - t,1);
				yield return null;
			}

			Destroy(this.gameObject);
		}

		private IEnumerator animateOpen() {
			this.canvasGroup.alpha = 0;
			// The window stays invisible until the end of the first frame, then its RectTransform
			// is clamped to the screen before it grows.
			yield return new WaitForEndOfFrame();

			this.GetComponent<RectTransform>().ClampToScreenBounds();

			float t = 0;
			while (t < 1)
			{
				t += Time.unscaledDeltaTime * 10;
				// Clamping keeps alpha and scale from passing 1; the final values are still set
				// explicitly after the loop.
				t = Mathf.Min(t, 1);
				this.canvasGroup.alpha = t;
				this.transform.localScale = new Vector3(1,t,1);
				yield return null;
			}

			this.canvasGroup.alpha = 1;
			this.transform.localScale = Vector3.one;
		}

		public void OnPointerEnter(PointerEventData eventData)	{
			this.hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData) {
			this.hovered = false;
		}

		private void Update() {
			// Any left-button press while the pointer is outside the window closes it. hovered is
			// maintained by the pointer enter and exit handlers.
			if (Input.GetMouseButtonDown(0) && !this.hovered)
				this.close();
		}
	}

	/// <summary>
	/// Builds a rich-text tooltip with the name in bold. Only UtilityBuilding items add their
	/// optional description and the monthly maintenance cost; any other item shows only its name.
	/// </summary>
	public class UtilityBuildingBuilderEntry : UIItemEntry
	{
		protected override string getTooltip(SerializedMonoBehaviour item)
		{
			string content = "<b>" + item.getName() + "</b>";
			if (item is UtilityBuilding)
			{
				UtilityBuilding utilityBuilding = item as UtilityBuilding;
				if(!String.IsNullOrEmpty(utilityBuilding.description))
					content = content + "\n\n" + I18N.GetString(utilityBuilding.description);
				content = content + "\n\n" + I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(utilityBuilding.getMaintenanceCost()));
			}

			return content;
		}
	}

	public class UtilityBuildingBuilderTab : BuilderTab
	{
		protected override void Awake()
		{
			base.Awake();
			this.minimizeWithActiveBuilder = true;
		}

		/// <summary>
		/// Lists every utility building from the asset manager. In the scenario editor the trash
		/// dump and deliveries pad objects are added as well.
		/// </summary>
		protected override void addItems() {
			
			foreach (UtilityBuilding building in AssetManager.Instance.getUtilityBuildingObjects())
			{
				this.addItem(building);
			}

			if (GameController.Instance.isInScenarioEditor)
			{
				addItem(AssetManager.Instance.trashDumpGO);
				addItem(AssetManager.Instance.deliveriesPadGo);
			}
		}
	}

	public class UtilityBuildingBuilderWindow : UIWindow {

		[SerializeField] private RectTransform transportSystemBuilderButton;

		protected override void Awake() {
			base.Awake();
			this.setTransportSystemBuilderEnabledState();
		}

		public void setTransportSystemBuilderEnabledState() {
			// The button is visible when the park has at least one deliveries building, or when
			// the scenario editor is active. Awake evaluates this once; it changes afterward only
			// if this method is called again.
			this.transportSystemBuilderButton.gameObject.SetActive(GameController.Instance.park.deliveriesBuildings.Count > 0 || GameController.Instance.isInScenarioEditor);
		}
	}

	/// <summary>
	/// One row in ConnectedShopsPanel. It shows the shop's customized name, can remove the
	/// connection, and can pan the camera to the shop.
	/// </summary>
	public class ConnectedShopEntry : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI shopNameText;
		[SerializeField] private Button deleteButton;

		private ProductShop shop;

		private ConnectedShopsPanel connectedShopsPanel;

		public void setShop(ProductShop shop, ConnectedShopsPanel connectedShopsPanel) {
			this.shop = shop;
			this.connectedShopsPanel = connectedShopsPanel;

			this.shopNameText.text = shop.getCustomizedName();
		}

		public void onDelete() {
			// Removing the shop and destroying the row both happen inside the delegate handed to
			// ConfirmationBubble, so neither runs unless that delegate is invoked.
			ConfirmationBubble.launch(this.deleteButton.GetComponent<RectTransform>(), delegate {
				this.connectedShopsPanel.removeShop(this.shop);
				Destroy(this.gameObject);
			});
		}

		public void onFocus() {
			GameController.Instance.cameraController.panTo(shop.transform.position, false);
		}
	}

	/// <summary>
	/// Keeps the list of shops connected to one position, with one row per shop and a line from the
	/// position to each shop. The user adds shops with ProductShopPickerTool. The OnShopAdded and
	/// OnShopRemoved events let the owner apply changes to game state.
	/// </summary>
	public class ConnectedShopsPanel : MonoBehaviour
	{
		public delegate void OnShopAddedHandler(ProductShop shop);

		public event OnShopAddedHandler OnShopAdded;

		public delegate void OnShopRemovedHandler(ProductShop shop);

		public event OnShopRemovedHandler OnShopRemoved;

		public Transform shopList;

		private Vector3 connectedToPosition;

		private List<ProductShop> shops;

		/// <summary>
		/// Copies the sequence into its own list, then enumerates the argument again to create the
		/// rows, so the sequence must be enumerable twice. Every row rebuilds the lines, so n shops
		/// cause n rebuilds.
		/// </summary>
		public void setShops(Vector3 connectedToPosition, IEnumerable<ProductShop> shops) {
			this.connectedToPosition = connectedToPosition;
			this.shops = new List<ProductShop>(shops);
			foreach (ProductShop shop in shops)
				this.addShopEntry(shop);
		}

		private void addShopEntry(ProductShop shop) {
			ConnectedShopEntry shopEntry = Instantiate(UIAssetManager.Instance.connectedShopEntryGO);
			shopEntry.setShop(shop, this);
			shopEntry.transform.SetParent(this.shopList, false);

			this.updateConnectionsVisualization();
		}

		private ProductShopPickerTool shopPickerTool;

		void Update() {
			// Ticks the picker only while it is the active mouse tool; tick repeats that check
			// itself.
			if (GameController.Instance.isActiveMouseTool(this.shopPickerTool))
				this.shopPickerTool.tick();
		}

		/// <summary>
		/// Toggle. The first call creates the tool and subscribes to it; later calls alternate
		/// between enabling and removing the same instance.
		/// </summary>
		public void onStartSelectingShop() {
			if (this.shopPickerTool == null) {
				this.shopPickerTool = new ProductShopPickerTool();
				this.shopPickerTool.OnShopPicked += this.onShopSelected;
			}

			if (!GameController.Instance.isActiveMouseTool(this.shopPickerTool)) {
				GameController.Instance.enableMouseTool(this.shopPickerTool);
			} else {
				GameController.Instance.removeMouseTool(this.shopPickerTool);
			}
		}

		private void onShopSelected(ProductShop shop) {
			// A shop already in the list is ignored, so picking a connected shop adds no duplicate
			// row or event.
			if (this.shops.Contains(shop))
				return;

			this.shops.Add(shop);
			this.addShopEntry(shop);

			if (this.OnShopAdded != null)
				this.OnShopAdded(shop);
		}

		public void removeShop(ProductShop shop) {
			// The event and the redraw both happen only when the shop was in the list and
			// OnShopRemoved has a subscriber.
			if (this.shops.Remove(shop) && this.OnShopRemoved != null) {
				this.OnShopRemoved(shop);	
				this.updateConnectionsVisualization();
			}
		}

		private ConnectionsVisualization connectionsVisualization;

		/// <summary>
		/// Creates the line object on first use; later calls clear it and add one connection per
		/// shop in the list.
		/// </summary>
		private void updateConnectionsVisualization() {
			if (this.connectionsVisualization == null) {
				this.connectionsVisualization = Instantiate(UIAssetManager.Instance.connectionsVisualizationGO);
			} else {
				this.connectionsVisualization.clear();
			}

			foreach (ProductShop shop in shops) {
				this.connectionsVisualization.addConnection(this.connectedToPosition, shop.centerPosition);
			}
		}

		/// <summary>
		/// Removes the picker and destroys the lines. The reference is set to null so the next
		/// update creates a fresh visualization.
		/// </summary>
		void OnDisable() {
			GameController.Instance.removeMouseTool(this.shopPickerTool);

			if (this.connectionsVisualization != null) {
				Destroy(this.connectionsVisualization.gameObject);
				this.connectionsVisualization = null;
			}
		}
	}

	/// <summary>
	/// While active and the pointer is not over UI, a left click looks up the ProductShop under the
	/// mouse and raises OnShopPicked. The cursor shows colour picking while the tool is enabled.
	/// </summary>
	class ProductShopPickerTool : AbstractMouseTool
	{
		public delegate void OnShopPickedHandler(ProductShop pickedShop);

		public event OnShopPickedHandler OnShopPicked;

		public void tick() {
			if (!GameController.Instance.isActiveMouseTool(this) || UIUtility.isMouseOverUIElement())
				return;

			if (Input.GetMouseButtonDown(0))
			{
				var mouseInfo = Utility.getObjectBelowMouse<ProductShop>();
				ProductShop shop = mouseInfo.hitObject as ProductShop;
				if (shop != null && this.OnShopPicked != null)
					this.OnShopPicked(shop);
			}
		}

		public override void onMouseToolEnable()
		{
			base.onMouseToolEnable();
			CursorManager.Instance.setCursorType(CursorType.COLOR_PICKING);
		}

		public override void onMouseToolDisable()
		{
			base.onMouseToolDisable();
			// The default cursor is restored only if the colour-picking cursor is still set, so a
			// cursor set by other code is left in place.
			if (CursorManager.Instance.cursorType == CursorType.COLOR_PICKING)
				CursorManager.Instance.setCursorType(CursorType.DEFAULT);
		}

		public override bool canEscapeMouseTool() { return true; }

		public override GameController.GameFeature getDisallowedFeatures() { return GameController.GameFeature.Picking; }
	}

	/// <summary>
	/// Connects ConnectedShopsPanel to a depot. Adding a shop in the panel assigns it to this
	/// depot, and removing a shop clears its depot. Lines start at the depot entrance centre.
	/// </summary>
	public class DepotInfoTab : ObjectInfoTab<UtilityBuilding>
	{
		[SerializeField] private ConnectedShopsPanel connectedShopsPanel;

		private Depot depot;

		public override void setObject(UtilityBuilding utilityBuilding)
		{
			base.setObject(utilityBuilding);

			// The tab expects a Depot. With any other building, `as` yields null and reading
			// depot.entrance throws.
			this.depot = utilityBuilding as Depot;

			this.connectedShopsPanel.OnShopAdded += this.onConnectedShopAdded;
			this.connectedShopsPanel.OnShopRemoved += this.onConnectedShopRemoved;

			this.connectedShopsPanel.setShops(this.depot.entrance.centerPosition, this.depot.getConnectedShops());
		}

		private void onConnectedShopAdded(ProductShop shop)
		{
			shop.setDepot(this.depot);
		}
		private void onConnectedShopRemoved(ProductShop shop)
		{
			shop.setDepot(null);
		}
	}

	/// <summary>
	/// Shows how many staff are inside a staff room and lists the employees whose current behaviour
	/// is a break in this room. The display is rebuilt on each count change raised through the
	/// room's mainThreadEvent.
	/// </summary>
	public class StaffRoomInfoTab : ObjectInfoTab<UtilityBuilding>
	{
		[SerializeField] private TextMeshProUGUI statusText;
		[SerializeField] private UIListPanel employeeListPanel;

		private StaffRoom staffRoom;

		void Awake() {
			this.employeeListPanel.setEntryUIGO(UIAssetManager.Instance.employeeEntryGO);
			this.employeeListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
		}

		public override void setObject(UtilityBuilding utilityBuilding)
		{
			base.setObject(utilityBuilding);
			this.staffRoom = utilityBuilding as StaffRoom;

			this.staffRoom.OnStaffInsideCountChanged.mainThreadEvent += this.updatedEmployees;

			this.updatedEmployees();
		}

		protected override void OnDestroy() {
			// Unsubscribes before base teardown, matching the subscription made in setObject.
			this.staffRoom.OnStaffInsideCountChanged.mainThreadEvent -= this.updatedEmployees;
			base.OnDestroy();
		}

		public void demolish(RectTransform buttonRectTransform)
		{
			// After confirmation, the building is destructed only if the player may remove it;
			// otherwise an error message is shown.
			ConfirmationBubble.launch(buttonRectTransform, delegate {
				if (this.getObject().canBeDestroyedByPlayer()) {
					this.getObject().destruct();
				} else {
					ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
				}
			});
		}

		public void focusCamera() {
			GameController.Instance.cameraController.panTo(this.getObject().transform.position, false);
		}

		/// <summary>
		/// Rebuilds the whole list by scanning every park employee for a TakeBreakBehaviour that
		/// references this room.
		/// </summary>
		private void updatedEmployees()
		{
			this.statusText.text = I18N.GetString("People inside: {0}", TextUtility.formatNumber(this.staffRoom.staffInsideCount));
			
			this.employeeListPanel.clear();
			foreach (Employee employee in GameController.Instance.park.getEmployees())
			{
				if(
					employee.currentBehaviour is TakeBreakBehaviour
					&& (employee.currentBehaviour as TakeBreakBehaviour).staffRoom == this.getObject()
					)
					this.employeeListPanel.addEntry(employee);
			}
		}
	}

	/// <summary>
	/// Shows staff in training. The list is fully rebuilt once in setObject, then updated one
	/// employee at a time from the global training-state event.
	/// </summary>
	public class TrainingRoomInfoTab : ObjectInfoTab<UtilityBuilding>
	{
		[SerializeField] private TextMeshProUGUI infoText;
		[SerializeField] private TextMeshProUGUI statusText;
		[SerializeField] private UIListPanel employeeListPanel;

		private TrainingRoom trainingRoom;

		void Awake() {
			this.employeeListPanel.setEntryUIGO(UIAssetManager.Instance.employeeEntryGO);
			this.employeeListPanel.setSortMethod(UIListPanelDelegates.SortPeople);
		}

		public override void setObject(UtilityBuilding utilityBuilding)
		{
			base.setObject(utilityBuilding);
			this.trainingRoom = utilityBuilding as TrainingRoom;

			EventManager.Instance.OnEmployeeTrainingStateChanged += this.onEmployeeTrainingStateChanged;

			this.updatedEmployees();
		}

		protected override void OnDestroy() {
			EventManager.Instance.OnEmployeeTrainingStateChanged -= this.onEmployeeTrainingStateChanged;
			base.OnDestroy();
		}

		public void demolish(RectTransform buttonRectTransform)
		{
			ConfirmationBubble.launch(buttonRectTransform, delegate {
				if (this.getObject().canBeDestroyedByPlayer()) {
					this.getObject().destruct();
				} else {
					ErrorMessageController.showErrorMessage(GlobalStrings.OBJECT_CANT_REMOVE);
				}
			});
		}

		public void focusCamera() {
			GameController.Instance.cameraController.panTo(this.getObject().transform.position, false);
		}

		private void updatedEmployees()
		{
			this.updateStatusTextUI();

			this.employeeListPanel.clear();
			foreach (Employee employee in GameController.Instance.park.getEmployees())
			{
				// Any employee with isTraining set is listed.
				if(employee.isTraining)
					this.employeeListPanel.addEntry(employee);
			}
		}

		private void updateStatusTextUI()
		{
			this.statusText.text = I18N.GetString("People inside: {0}", TextUtility.formatNumber(this.trainingRoom.getTrainingStaffCount()));
		}

		/// <summary>
		/// Refreshes the count and then adds or removes the single employee according to its new
		/// training state.
		/// </summary>
		private void onEmployeeTrainingStateChanged(Employee employee)
		{
			this.updateStatusTextUI();

			if(employee.isTraining)
				this.employeeListPanel.addEntry(employee);
			else
				this.employeeListPanel.removeEntry(employee);
		}
	}

	/// <summary>
	/// Shows a utility building's monthly maintenance cost. It refreshes in setObject, on every
	/// month change, and when re-enabled once an object is set. The month subscription is removed
	/// when the window closes.
	/// </summary>
	class UtilityBuildingFinancePanel : ObjectInfoTab<UtilityBuilding>
	{
		[SerializeField]
		private TextMeshProUGUI statsText;

		public override void setObject(UtilityBuilding shop)
		{
			base.setObject(shop);
			this.updateStats();
			EventManager.Instance.OnMonthChanged += this.updateStats;
		}

		protected override void OnEnable() {
			base.OnEnable();
			// OnEnable can run before setObject has assigned a building, so the refresh waits
			// until an object exists.
			if (this.getObject() != null)
			{
				this.updateStats();
			}
		}

		protected override void onWindowClose(UIWindowFrame window) {
			base.onWindowClose(window);
			EventManager.Instance.OnMonthChanged -= this.updateStats;
		}

		private void updateStats()
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine(I18N.GetString("<b>Maintenance cost per month:</b> {0}", TextUtility.formatMoney(getObject().getMaintenanceCost())));

			this.statsText.text = sb.ToString();
		}
	}

	/// <summary>
	/// Sets the window title to the building's customized name during setup; it is not refreshed
	/// later within this class.
	/// </summary>
	public class UtilityBuildingInfoWindow : ObjectInfoWindow<UtilityBuilding>
	{
		protected override void onSetupWindow()
		{
			base.onSetupWindow();
			this.updateWindowTitle();
		}

		private void updateWindowTitle()
		{
			this.windowFrame.setTitle(this.getObject().getCustomizedName());
		}
	}
}
