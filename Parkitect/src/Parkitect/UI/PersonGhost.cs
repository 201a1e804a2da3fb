/*
 * Short-lived effect that rises one unit from its spawn point over half a second of game time with
 * Hermite easing, swaying sideways and turned along the camera's line of sight, then destroys
 * itself.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class PersonGhost : MonoBehaviour
    {
        private Vector3 startPos;

        private float t;

        private void Start()
        {
            base.transform.parent = GameController.Instance.park.unclassifiedParent.transform;
            this.startPos = base.transform.position;
            this.updatePosition();
        }

        private void Update()
        {
            this.updatePosition();
            // Uses scaled deltaTime and Time.time, so the effect stops when the game clock stops.
            this.t = Mathf.Clamp01(this.t + Time.deltaTime * 2f);
            Vector3 position = base.transform.position;
            position.y = this.startPos.y + Mathfx.Hermite(0f, 1f, this.t);
            // x and z swing together by 0.1 units once per second of game time.
            position.x = this.startPos.x + Mathf.Sin(Time.time * 3.1415927f * 2f) * 0.1f;
            position.z = this.startPos.z + Mathf.Sin(Time.time * 3.1415927f * 2f) * 0.1f;
            base.transform.position = position;
            if (this.t >= 1f)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }

        private void updatePosition()
        {
            // Forward points from the camera to the ghost. This uses the position from before this
            // frame's move.
            base.transform.forward = base.transform.position - Camera.main.transform.position;
        }
    }
}
