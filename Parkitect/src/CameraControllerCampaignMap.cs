/*
 * Moves a campaign-map camera sideways along world X within minPos..maxPos. Each frame Update
 * chooses one input source in priority order: middle-mouse drag, the left/right pan keys, then
 * screen-edge scrolling. The chosen source sets cameraSpeed, the shared per-frame X step, which
 * coasts down once input stops. Other code can also pan toward a target, jump to it, shake the
 * camera or zoom in through coroutines. Zooming sets locked, which stops Update from reading
 * input.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CameraControllerCampaignMap : MonoBehaviour
{
    /// <summary>
    /// Mouse position on the previous drag frame, reset when the middle button is first pressed so
    /// a drag starts with zero delta.
    /// </summary>
    private Vector3 previousMousePos = Vector3.zero;

    private const int edgeScrollDistance = 0;
    private string[] keysMoveLeftRight = new string[2] { "CameraMoveLeft", "CameraMoveRight" };

    /// <summary>
    /// Grows at 3 per second toward ±1 while a pan key is held, so key panning ramps up instead of
    /// jumping to full speed.
    /// </summary>
    private float panButtonAcceleration = 0f;
    private float edgeScrollAcceleration = 0f;
    private int previousPanDirection = 0;
    /// <summary>
    /// World units the camera moves along X this frame, kept between frames so motion can coast;
    /// input limits it to ±0.2.
    /// </summary>
    private float cameraSpeed = 0f;

    private Camera controlledCamera;
    private Coroutine animatePanToCoroutine;

    /// <summary>
    /// While true, Update ignores all input and does not apply cameraSpeed.
    /// </summary>
    public bool locked = false;

    public Scrollbar scrollbar;

    public float minPos;
    public float maxPos;

    /// <summary>
    /// Hooks this controller into CampaignMapController when one exists, so the map controller can
    /// reach the camera.
    /// </summary>
    private void Awake()
    {
        controlledCamera = GetComponent<Camera>();

        if (CampaignMapController.Instance != null)
        {
            CampaignMapController.Instance.cameraController = this;
        }
    }

    private void Update()
    {
        if (locked || CampaignMapController.Instance.splashMenu.visible)
        {
            return;
        }

        // Caps the step at 0.2 s so one long frame cannot cause a large jump.
        float deltaTime = Mathf.Min( Time.unscaledDeltaTime, 0.2f);

        if (Input.GetMouseButtonDown(2))
        {
            previousMousePos = Input.mousePosition;
        }

        bool moving = false;

        if (Input.GetMouseButton(2))
        {
            // Negated so the ground follows the cursor: dragging 10 pixels to the right gives -10
            // and moves the camera left.
            float deltaPos = -(Input.mousePosition.x - previousMousePos.x);
            previousMousePos = Input.mousePosition;

            // The ground points under screen pixels x=0 and x=1 lie one pixel apart, so their
            // distance gives world units per pixel and turns the pixel delta into a world
            // distance.
            Plane p = new Plane(Vector3.up, Vector3.zero);

            Ray r1 = controlledCamera.ScreenPointToRay(new Vector3(0, 0, 0));
            float enter;
            p.Raycast(r1, out enter);
            Vector3 p1 = r1.GetPoint(enter);

            Ray r2 = controlledCamera.ScreenPointToRay(new Vector3(1, 0, 0));
            p.Raycast(r2, out enter);
            Vector3 p2 = r2.GetPoint(enter);

            deltaPos *= (p1 - p2).magnitude;

            cameraSpeed = deltaPos;

            moving = true;
        }
        else if (!UIUtility.isInputFieldFocused() && InputManager.getKey(keysMoveLeftRight))
        {
            // Mathf.Sign returns 1 for zero, so pressing the opposite key drops both speed and
            // acceleration to zero for an immediate reversal.
            if (Mathf.Sign(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight")) != Mathf.Sign(panButtonAcceleration))
            {
                panButtonAcceleration = 0f;
                cameraSpeed = 0f;
            }

            panButtonAcceleration += InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight") * deltaTime * 3f;
            panButtonAcceleration = Mathf.Clamp(panButtonAcceleration, -1f, 1f);

            // Example at 60 fps with the right key held from rest: acceleration becomes 0.05, and
            // speed gains 0.05 × 0.025 × cameraPanSpeed this frame.
            float scrollMultiplier = deltaTime * 1.5f * Settings.Instance.cameraPanSpeed;
            cameraSpeed += Mathf.Abs(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight")) * panButtonAcceleration * scrollMultiplier;
            cameraSpeed = Mathf.Clamp(cameraSpeed, -0.2f, 0.2f);

            moving = true;
        }
        else if (Settings.Instance.controlsEdgeScrolling)
        {
            int panDirection = 0;
            int rightEdgeOffset = 0;
            int leftEdge = 0;

            rightEdgeOffset = -1;

            // The right edge counts the last pixel column; with a 1920-pixel screen, a mouse x of
            // 1919 or more pans right, and x of 0 or less pans left.
            if (Mathf.CeilToInt(Input.mousePosition.x) >= Screen.width + rightEdgeOffset)
            {
                panDirection = 1;
            }
            else if (Mathf.FloorToInt(Input.mousePosition.x) <= leftEdge)
            {
                panDirection = -1;
            }
            else
            {
                edgeScrollAcceleration = 0;
            }

            if (panDirection != 0)
            {
                // A change of direction resets both values, as the key branch does, so reversing
                // at the opposite edge starts from rest.
                if (Mathf.Sign(panDirection) != Mathf.Sign(previousPanDirection))
                {
                    edgeScrollAcceleration = 0;
                    cameraSpeed = 0;
                }

                previousPanDirection = panDirection;
                edgeScrollAcceleration += panDirection * deltaTime * 3;
                edgeScrollAcceleration = Mathf.Clamp(edgeScrollAcceleration, -1f, 1f);

                float scrollMultiplier = deltaTime * 1.5f;
                cameraSpeed += Mathf.Abs(panDirection) * edgeScrollAcceleration * scrollMultiplier;
                cameraSpeed = Mathf.Clamp(cameraSpeed, -0.2f, 0.2f);

                moving = true;
            }
        }

        // Without input, speed loses 4 × deltaTime of itself each frame (about 6.7% at 60 fps),
        // and values below 0.005 × deltaTime snap to zero so the camera stops.
        if (!moving)
        {
            if (Mathf.Abs(cameraSpeed) < 0.005f * deltaTime)
            {
                cameraSpeed = 0;
            }

            cameraSpeed -= cameraSpeed * Mathf.Clamp01(4f * deltaTime);
        }

        Vector3 pos = transform.position;
        pos.x += cameraSpeed;
        float oldPosX = pos.x;
        pos.x = Mathf.Clamp(pos.x, minPos, maxPos);

        // Hitting a bound zeroes the speed so no momentum is left pushing against the limit.
        if (pos.x != oldPosX)
        {
            cameraSpeed = 0f;
        }

        transform.position = pos;

        if (scrollbar != null)
        {
            // Shows the camera's position as 0..1 along the pan range.
            scrollbar.value = Mathf.InverseLerp(minPos, maxPos, transform.position.x);
        }
    }

    public void setPositionNormalized(float normalizedPosition)
    {
    }

    private void setPosition(float position)
    {
        Vector3 np = transform.position;
        np.x = position;
        transform.position = np;
    }

    public void panToIfOutsideScreenBounds(Vector3 targetLocation)
    {
        // Returns -1 when the target is already inside the margin, and only a positive result
        // starts a pan.
        float panToPosition = getScrollToPositionInsideScreenBounds(targetLocation);

        if (panToPosition > 0f)
        {
            // Stops any earlier pan so two coroutines never move the camera at once.
            stopLocksAndPans();

            animatePanToCoroutine = StartCoroutine(animatePanTo(panToPosition));
        }
    }

    /// <summary>
    /// Same check as panToIfOutsideScreenBounds, but the camera jumps at once and the margin can be
    /// set.
    /// </summary>
    public void setToIfOutsideScreenBounds(Vector3 targetLocation, float percentage = 0.2f)
    {
        float panToPosition = getScrollToPositionInsideScreenBounds(targetLocation, percentage);

        if (panToPosition > 0f)
        {
            setPosition(panToPosition);
        }
    }

    /// <summary>
    /// Gives the camera X that places the target at the nearest allowed viewport X, or -1 if no
    /// move is needed. Example with margin 0.2: a target at viewport x 0.9 is clamped to 0.8, and
    /// the camera moves by the world gap between the target and the point at 0.8.
    /// </summary>
    private float getScrollToPositionInsideScreenBounds(Vector3 targetLocation, float percentage = 0.2f)
    {
        Vector3 viewPortLocation = controlledCamera.WorldToViewportPoint(targetLocation);

        if (viewPortLocation.x < percentage || viewPortLocation.x > 1f-percentage)
        {
            viewPortLocation.x = Mathf.Clamp(viewPortLocation.x, percentage, 1f-percentage);
            // ViewportToWorldPoint reuses the target's own depth (z), so both points lie at the
            // same distance from the camera.
            Vector3 worldPointAtViewportLocation = controlledCamera.ViewportToWorldPoint(viewPortLocation);

            return controlledCamera.transform.position.x + (targetLocation.x - worldPointAtViewportLocation.x);
        }
        return -1f;
    }

    private void stopLocksAndPans()
    {
        if (animatePanToCoroutine != null)
        {
            StopCoroutine(animatePanToCoroutine);
        }
    }

    private IEnumerator animatePanTo(float targetLocation)
    {
        float t = 0f;

        while (t < 1f)
        {
            t += Time.unscaledDeltaTime;

            Vector3 pos = controlledCamera.transform.position;
            // Lerps from the current position rather than the start, which gives an ease-out. Once
            // t reaches 1 after about one second, Lerp clamps and the camera lands exactly on the
            // target.
            pos.x = Mathf.Lerp(pos.x, targetLocation, t);
            controlledCamera.transform.position = pos;

            yield return null;
        }

        animatePanToCoroutine = null;
        yield break;
    }

    public void shake(float duration, float magnitude)
    {
        StartCoroutine(animateShake(duration, magnitude));
    }

    private IEnumerator animateShake(float duration, float magnitude)
    {
        float elapsed = 0.0f;

        Vector3 lastMovementVector = Vector3.zero;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;

            float percentComplete = elapsed / duration;
            // Full strength for the first 75% of the duration, then it falls linearly to zero; at
            // 87.5% it is 4×0.875−3 = 0.5, giving 0.5.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

            // map value to [-1, 1]
            float x = UnityEngine.Random.value * 2.0f - 1.0f;
            float y = UnityEngine.Random.value * 2.0f - 1.0f;
            x *= magnitude * damper;
            y *= magnitude * damper;

            var movementVector = new Vector3(x, y, 0f);
            // Applies only the change from the previous offset, so movement made by other code
            // during the shake is kept. The last line after the loop then removes the final
            // offset.
            transform.position += movementVector - lastMovementVector;
            lastMovementVector = movementVector;

            yield return null;
        }

        transform.position -= lastMovementVector;
    }

    public void zoomIn()
    {
        StartCoroutine(animateZoomIn());
    }

    /// <summary>
    /// Sets locked, which is never cleared here, so input stays off after the zoom. Over about 0.2
    /// s the field of view halves while the camera orbits the ground point at the view centre,
    /// turning about world X at 100 degrees per second.
    /// </summary>
    public IEnumerator animateZoomIn()
    {
        locked = true;

        Plane p = new Plane(Vector3.up, Vector3.zero);

        // Casts the ray from the viewport centre onto the ground plane y=0 to find the orbit
        // point.
        Ray r = controlledCamera.ViewportPointToRay(Vector3.one / 2f);
        float enter;
        p.Raycast(r, out enter);
        Vector3 cameraFocusPoint = r.GetPoint(enter);

        float startFov = controlledCamera.fieldOfView;

        float t = 0;
        while (t < 1f)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5f);

            controlledCamera.fieldOfView = Mathf.Lerp(startFov, startFov / 2f, t);

            controlledCamera.transform.RotateAround(cameraFocusPoint, Vector3.right, -Time.unscaledDeltaTime * 5f * 20f);

            yield return null;
        }
    }

    /// <summary>
    /// In the Scene view, draws the allowed pan range at the camera's height and depth as a grey
    /// line with short ticks at minPos and maxPos.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 left = transform.position;
        left.x = minPos;
        Vector3 right = transform.position;
        right.x = maxPos;

        Debug.DrawLine(left, right, Color.grey);
        Debug.DrawLine(left - Vector3.forward, left + Vector3.forward, Color.grey);
        Debug.DrawLine(right - Vector3.forward, right + Vector3.forward, Color.grey);
    }
}
