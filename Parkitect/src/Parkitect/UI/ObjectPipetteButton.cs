/*
 * Runs a pipette tool, backed by a toggle, that picks an existing buildable object and starts
 * building a copy of it. The toggle and the tool follow each other through the tool's enable and
 * disable events. When an object is picked, the tab builders are stopped and the tool is removed.
 * A fresh instance of the same prefab then gets the picked object's colors, size and particle
 * settings, is parked under a hidden holder, and its builder becomes the ghost. Finally the
 * matching builder tab is opened on that object. Disabling or destroying the component removes the
 * tool and destroys any ghost builder.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ObjectPipetteButton : MonoBehaviour
    {
        public UITabGroup tabGroup;

        public PathAttachmentBuilder pathAttachmentBuilder;

        private Builder builder;

        /// <summary>
        /// This holder is created inactive, so copies parented under it stay inactive in the
        /// hierarchy; only the builder made from a copy is used in the scene.
        /// </summary>
        private GameObject hider;

        private ObjectPipetteTool objectPipetteTool;

        private Toggle toggle;

        private UIWindowFrame parentWindow;

        /* UI tabs */
        private DecoBuilderTab decoBuilderTab;

        private PathAttachmentsBuilderTab pathAttachmentsBuilderTab;

        private void Awake()
        {
            toggle = GetComponent<Toggle>();

            objectPipetteTool = new ObjectPipetteTool();
            hider = new GameObject("ObjectPipetteHider");
            hider.SetActive(false);

            // These handlers keep the toggle's visual state in step when the tool is enabled or
            // disabled through the game controller.
            objectPipetteTool.OnDisabled += () => { toggle.isOn = false; };
            objectPipetteTool.OnEnabled += () => { toggle.isOn = true; };
            objectPipetteTool.OnObjectSelected += (selectedObject) =>
            {
                // Any builder already running in either tab is stopped before the pipette's own
                // builder is created.
                pathAttachmentsBuilderTab.stopBuilder();
                decoBuilderTab.stopBuilder();

                GameController.Instance.removeMouseTool(objectPipetteTool);

                // Copy object properties
                var copy = copyBuildableObject(selectedObject,
                    AssetManager.Instance.instantiatePrefab<BuildableObject>(selectedObject.getReferenceName()));
                // The copy is kept only as the source for the builder, so it is put under the
                // inactive holder.
                copy.transform.parent = hider.transform;

                // Disable refunding when deleting ghost / edited object
                copy.canBeRefunded = false;
                // dont serialize the builder version of an deco object
                copy.dontSerialize = true;

                builder = copy.instantiateBuilder();
                // The ghost takes the picked object's facing, snapped by the builder.
                builder.snapRotation(selectedObject.transform.forward);
                // If the object is raised, make sure that the ghost is also raised
                builder.setFixedGhostHeightIfRaised(selectedObject.transform.position);

                // Path attachments open the path attachments tab; every other buildable object
                // opens the deco tab.
                if (selectedObject is PathAttachment)
                {
                    tabGroup.openTab(pathAttachmentsBuilderTab.transform);
                    pathAttachmentsBuilderTab.navigateTo(selectedObject);
                }
                else
                {
                    tabGroup.openTab(decoBuilderTab.transform);
                    decoBuilderTab.navigateTo(selectedObject);
                }
            };
        }

        private void Start()
        {
            parentWindow = GetComponentInParent<UIWindowFrame>();
            parentWindow.OnClose += delegate { GameController.Instance.removeMouseTool(objectPipetteTool); };

            // Passing true also searches inactive children, so tabs that are not currently shown
            // are still found.
            pathAttachmentsBuilderTab = parentWindow.GetComponentInChildren<PathAttachmentsBuilderTab>(true);
            decoBuilderTab = parentWindow.GetComponentInChildren<DecoBuilderTab>(true);
        }

        private void Update()
        {
            // The hotkey flips the toggle only when no text field has focus and this window is the
            // foremost one.
            if(InputManager.getKeyDown("PipetteTool") && !UIUtility.isInputFieldFocused() && UIWindowsController.Instance.isForemost(parentWindow))
                toggle.isOn = !toggle.isOn;

            // The tool is ticked only while it is the active mouse tool, so it does no work after
            // another tool takes over.
            if (GameController.Instance.isActiveMouseTool(objectPipetteTool))
                objectPipetteTool.tick();
        }

        private void OnDisable()
        {
            if (builder != null)
                Destroy(builder.gameObject);

            GameController.Instance.removeMouseTool(objectPipetteTool);
        }

        private void OnDestroy()
        {
            Destroy(hider);

            if (builder != null)
                Destroy(builder.gameObject);

            GameController.Instance.removeMouseTool(objectPipetteTool);
        }

        /// <summary>
        /// Copies each customization only when both objects carry that component; anything missing
        /// on either side is left as the target prefab has it, and the target is returned for
        /// chaining.
        /// </summary>
        BuildableObject copyBuildableObject(BuildableObject from, BuildableObject to)
        {
            var fromColors = from.GetComponent<CustomColors>();
            var toColors = to.GetComponent<CustomColors>();

            var fromColorsPaletted = from.GetComponent<CustomColorsPaletted>();
            var toColorsPaletted = to.GetComponent<CustomColorsPaletted>();

            var fromSize = from.GetComponent<CustomSize>();
            var toSize = to.GetComponent<CustomSize>();

            var fromParticleContainer = from.GetComponent<CustomParticleSystemSettings>();
            var toParticleContainer = to.GetComponent<CustomParticleSystemSettings>();

            if (fromColors != null && toColors != null)
            {
                // Copy colors, but do not sent to remote, since we want to keep the current palette colors
                toColors.setColors(fromColors.getColors(), false);
            }

            if (fromColorsPaletted != null && toColorsPaletted != null)
            {
                // The index array is cloned so the copy does not share the same array with the
                // picked object.
                toColorsPaletted.customColorIndizes = (int[]) fromColorsPaletted.customColorIndizes.Clone();
            }

            if (fromSize != null && toSize != null)
                toSize.setValue(fromSize.getValue());

            if (fromParticleContainer != null && toParticleContainer != null)
                toParticleContainer.setValue(fromParticleContainer.getValue());

            return to;
        }

        /// <summary>
        /// Any ghost from an earlier pick is destroyed first. The tool is then enabled or removed
        /// according to the toggle's current state.
        /// </summary>
        public void objectPipetteButtonClick()
        {
            // remove ghost
            if (builder != null)
            {
                Destroy(builder.gameObject);
                builder = null;
            }

            if (toggle.isOn)
                GameController.Instance.enableMouseTool(objectPipetteTool);
            else
                GameController.Instance.removeMouseTool(objectPipetteTool);
        }

        /// <summary>
        /// Reports use while either the picking tool or the ghost builder made from a pick is the
        /// active mouse tool.
        /// </summary>
        public bool isInUse()
        {
            return GameController.Instance.isActiveMouseTool(objectPipetteTool) ||
                   GameController.Instance.isActiveMouseTool(builder);
        }
    }
}
