/*
 * Shop info tab that draws a line from each resource delivery bound for that shop to the shop
 * itself. It owns a ConnectionsVisualization, created in Awake, shown and hidden with the tab and
 * destroyed with it. Every Update clears and refills the connections, so the lines follow moving
 * deliveries and the mesh rebuilds each time.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ResourceDeliveriesVisualization : ObjectInfoTab<Shop>
    {
        private ConnectionsVisualization connectionsVisualization;

        private void Awake()
        {
            this.connectionsVisualization = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.connectionsVisualizationResourceDeliveriesGO);
        }

        protected override void OnEnable()
        {
            this.connectionsVisualization.gameObject.SetActive(true);
        }

        protected override void OnDisable()
        {
            this.connectionsVisualization.gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            UnityEngine.Object.Destroy(this.connectionsVisualization.gameObject);
        }

        private void Update()
        {
            this.connectionsVisualization.clear();

            foreach (ResourceDelivery current in GameController.Instance.park.getResourceDeliveries())
            {
                // Keeps only the deliveries headed to the shop that this tab shows.
                if (current.deliverTo == getObject())
                {
                    this.connectionsVisualization.addConnection(current.getCurrentWorldPosition(), base.getObject().transform.position);
                }
            }
        }
    }
}
