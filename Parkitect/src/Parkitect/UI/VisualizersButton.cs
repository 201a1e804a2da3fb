/*
 * Clicking opens a window spawned from the assigned prefab by the UI windows controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class VisualizersButton : MonoBehaviour
    {
        public UIWindow windowGO;

        public void onClick()
        {
            UIWindowsController.Instance.spawnWindowFromPrefab<UIWindow>(windowGO, null);
        }
    }
}
