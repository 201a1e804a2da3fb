/*
 * Puts a world-space handle on the top of a tower ride, turns it each frame to face the camera
 * horizontally and makes its icon pulse. setTowerRide must come first: it stores the ride, moves
 * the handle under the world-space UI root and registers it there, and OnDestroy unregisters it. A
 * left press starts a drag and a left release ends it. While dragging, each Update turns the mouse
 * height on the tower's axis into a new ride height and plays a build or destroy sound when the
 * height really changed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// The handle on top of a tower ride while it is edited: dragging it up or down raises or lowers the tower by
    /// whole height steps.
    /// </summary>
    public class TowerRideHeightHandle : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IEventSystemHandler
    {
        [SerializeField]
        private Image icon;

        [SerializeField]
        private float animationAdditionalHeight = 5f;

        private const float defaultHeight = 45f;

        private RectTransform rectTransform;

        private TowerRide towerRide;

        private bool isDragging;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if (towerRide == null)
            {
                return;
            }

            if (icon != null)
            {
                Vector2 sizeDelta = icon.rectTransform.sizeDelta;
                // With the default 5, the icon pulses between 45 and 50 units tall; |sin(4t)|
                // repeats every pi/4 seconds, and real time keeps it moving while the game is
                // paused.
                sizeDelta.y = defaultHeight + animationAdditionalHeight * Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 4f));
                icon.rectTransform.sizeDelta = sizeDelta;
            }

            if (isDragging)
            {
                onDrag();
            }

            updatePosition();
        }

        private void OnDestroy()
        {
            // Without a GameController, or while quitting, no unregistering happens; otherwise
            // this balances the onAddWorldSpaceUI call in setTowerRide.
            if (GameController.Instance == null || GameController.Instance.isQuittingGame)
            {
                return;
            }

            UIWorldSpaceController.Instance.onRemoveWorldSpaceUI();
        }

        public void setTowerRide(TowerRide towerRide)
        {
            this.towerRide = towerRide;
            rectTransform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);
            UIWorldSpaceController.Instance.onAddWorldSpaceUI();
            updatePosition();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isDragging = true;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isDragging = false;
            }
        }

        private void updatePosition()
        {
            rectTransform.position = towerRide.getTop();
            // Without a main camera the handle faces as if the camera lay along negative z.
            // Zeroing y makes it turn only about the vertical axis, and a near-zero vector (camera
            // straight above) keeps the old rotation, since LookRotation needs a direction.
            Vector3 toCamera = Camera.main != null ? Camera.main.transform.position - rectTransform.position : Vector3.back;
            toCamera.y = 0f;
            if (toCamera.sqrMagnitude > 0.0001f)
            {
                rectTransform.rotation = Quaternion.LookRotation(-toCamera, Vector3.up);
            }
        }

        // the height where the mouse ray passes the tower's vertical axis
        private void onDrag()
        {
            if (Camera.main == null)
            {
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Vector3 towerPosition = towerRide.transform.position;
            // This is the vertical plane through the tower's position, facing the ray's horizontal
            // direction; a ray pointing straight down has no horizontal part and is ignored.
            Vector3 planeNormal = ray.direction;
            planeNormal.y = 0f;
            if (planeNormal.sqrMagnitude < 0.0001f)
            {
                return;
            }

            Plane plane = new Plane(planeNormal.normalized, towerPosition);
            float enter;
            if (!plane.Raycast(ray, out enter))
            {
                return;
            }

            float height = ray.GetPoint(enter).y - towerPosition.y;
            float stepSize = towerRide.getHeightStepSize();
            // Example: step size 1 and height 4; a mouse height of 4.4 changes nothing, but 4.6
            // calls setHeight(4.6), and the height the ride ends up with picks the sound.
            if (Mathf.Abs(height - towerRide.getHeight()) < stepSize / 2f)
            {
                return;
            }

            float previousHeight = towerRide.getHeight();
            towerRide.setHeight(height);
            if (towerRide.getHeight() > previousHeight)
            {
                towerRide.buildSection.play2D(-1f);
            }
            else if (towerRide.getHeight() < previousHeight)
            {
                towerRide.destroySection.play2D(-1f);
            }
        }
    }
}
