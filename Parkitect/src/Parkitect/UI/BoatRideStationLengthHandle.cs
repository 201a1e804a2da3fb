/*
 * World-space handle that the player drags with the left mouse button to lengthen or shorten a
 * boat ride's station. setBoatRide must come first: it parents the handle to the world-space UI
 * canvas and registers it there, and until it runs Update does nothing. While the button is held,
 * each Update projects the mouse onto the ride's horizontal plane. It turns the distance past the
 * station end into a whole-tile length change, limited by water, a minimum length of one and the
 * navigation radius, and applies it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class BoatRideStationLengthHandle : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IEventSystemHandler
    {
        private const int dragHeight = 1;

        [SerializeField]
        private Image icon;

        private RectTransform rectTransform;

        private BoatRide boatRide;

        private float dragAmount;
        private bool isDragging;

        [SerializeField]
        private float animationAdditionalHeight = 5f;

        private float defaultHeight;

        private void Awake()
        {
            this.rectTransform = base.GetComponent<RectTransform>();
            this.defaultHeight = 45f;
        }

        private void Update()
        {
            if (this.boatRide == null)
            {
                return;
            }
            Vector2 sizeDelta = this.icon.rectTransform.sizeDelta;
            // The height is defaultHeight plus animationAdditionalHeight times the absolute value
            // of sin(4t). With the defaults it runs from 45 to 50 and back every pi/4 seconds of
            // real time.
            sizeDelta.y = this.defaultHeight + this.animationAdditionalHeight * Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 4f));
            this.icon.rectTransform.sizeDelta = sizeDelta;
            if (this.isDragging)
            {
                this.OnDrag();
            }
            this.updatePosition();
        }

        private void OnDestroy()
        {
            // Unregistering is skipped while the game quits; otherwise it balances the
            // onAddWorldSpaceUI call in setBoatRide.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }
            UIWorldSpaceController.Instance.onRemoveWorldSpaceUI();
        }

        private void updatePosition()
        {
            // Places the handle stationLength plus dragAmount units behind the ride along its
            // forward axis. OnDrag leaves dragAmount at zero on every path, so in practice the
            // handle follows the whole-tile length.
            this.rectTransform.position = this.boatRide.transform.position - this.boatRide.transform.forward * (this.boatRide.stationLength + this.dragAmount);
        }

        public void setBoatRide(BoatRide boatRide)
        {
            this.boatRide = boatRide;
            this.rectTransform.SetParent(UIWorldSpaceController.Instance.rectTransform, false);
            UIWorldSpaceController.Instance.onAddWorldSpaceUI();
            // Forward points down so the handle lies flat, with its up direction along the ride's
            // forward.
            this.rectTransform.rotation = Quaternion.LookRotation(Vector3.down, boatRide.transform.forward);
            this.updatePosition();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            this.isDragging = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // Releasing stops dragging; changes that OnDrag already applied remain.
            this.dragAmount = 0f;
            this.isDragging = false;
        }

        public void OnDrag()
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(Vector3.up, this.boatRide.transform.position);
            plane.Raycast(ray, out float enter);
            Vector3 point = ray.GetPoint(enter);
            Vector3 stationEnd = this.boatRide.transform.position - this.boatRide.transform.forward * (float)this.boatRide.stationLength;
            // A positive value means the pointer is beyond the station end, away from the ride, so
            // the station should grow; a negative value means it should shrink.
            this.dragAmount = -Vector3.Dot(point - stationEnd, this.boatRide.transform.forward);
            // A station of length one cannot shrink further, so a shrinking drag does nothing
            // here.
            if (this.dragAmount < 0f && this.boatRide.stationLength <= 1)
            {
                this.dragAmount = 0f;
                return;
            }
            if (this.dragAmount > 0f)
            {
                int waterTiles = 0;
                int tileOffset = 0;
                // Checks one tile per unit of drag, rounded up, starting two units past the
                // station end. A tile counts when there is no terrain, or when it has water and
                // its highest height is at most 0.1 above the ride. The first tile that fails
                // stops the count.
                while ((float)tileOffset < Mathf.CeilToInt(this.dragAmount))
                {
                    LandPatch terrain = GameController.Instance.park.getTerrain(stationEnd - this.boatRide.transform.forward * (float)(tileOffset + 2));
                    if (terrain != null && !(terrain.hasWater() && terrain.getHighestHeight() <= this.boatRide.transform.position.y + 0.1f))
                    {
                        break;
                    }
                    waterTiles++;
                    tileOffset++;
                }
                // Example: a drag of 2.4 with only two water tiles ahead is cut to 2.
                this.dragAmount = Mathf.Min(this.dragAmount, (float)waterTiles);
            }
            // Rounding makes the change whole tiles. Example: length 3 and a drag of -2.6 give -3,
            // which would leave 0, so the check below lowers the change to -2 and the length ends
            // at 1.
            int lengthChange = Mathf.RoundToInt(this.dragAmount);
            if (this.boatRide.stationLength + lengthChange < 1)
            {
                lengthChange = -this.boatRide.stationLength + 1;
            }
            // Growth also stops at navigationRadius.
            if (this.boatRide.stationLength + lengthChange > this.boatRide.navigationRadius)
            {
                lengthChange = Mathf.RoundToInt(this.boatRide.navigationRadius - this.boatRide.stationLength);
            }
            if (lengthChange == 0)
            {
                this.dragAmount = 0f;
                return;
            }
            int stationLength = this.boatRide.stationLength;
            this.boatRide.setStationLength(this.boatRide.stationLength + lengthChange);
            this.dragAmount = 0f;
            // setStationLength may apply a different length than asked, so the sound is chosen by
            // the change that actually happened.
            int appliedLengthChange = this.boatRide.stationLength - stationLength;
            if (appliedLengthChange > 0)
            {
                this.boatRide.buildSection.play2D(-1f);
                return;
            }
            if (appliedLengthChange < 0)
            {
                this.boatRide.destroySection.play2D(-1f);
                return;
            }
        }
    }
}
