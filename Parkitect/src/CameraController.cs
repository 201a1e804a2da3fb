/*
 * Drives a Unity camera over the park. Each unscaled update turns mouse drag, rotation keys, pan
 * keys, edge scrolling and touch into one pan velocity for the frame, applies rotation and tilt
 * around a lazily cached focus point, and nudges the camera back toward the park area. It then
 * eases zoom toward a target through updateZoom, which moves the camera along the ray under
 * zoomToPosition and resizes the clip planes, shadow distance, audio mix and tilt shift.
 * Coroutines handle snapped rotation, map-view transitions, animated pans and shake, and a
 * locked-onto object is followed each fixed update. Animated pans and rotations can push a
 * GameController camera-control lock and must pop it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Timeline;
using Random = System.Random;

public class CameraController : MonoBehaviour, IUpdateEvent, IFixedUpdateEvent, IStartEvent, IEventedObject
{
    public const float defaultSnapAngle = 26.57f;
    public ParticleSystem confettiParticles;

    /// <summary>
    /// Zoom values are camera-to-ground distances before scaling by getZoomMultiplicator, so the
    /// effective range depends on screen height and field of view.
    /// </summary>
    [NonSerialized] public float baseZoom = 300f;
    [NonSerialized] public float baseZoomMapView = 500f;
    [NonSerialized] public float minZoom = 75f;
    [NonSerialized] public float maxZoom = 700f;
    [NonSerialized] public float highMaxZoom = 2000f;
    /// <summary>
    /// Set in Awake to tan(1°) / tan(fov / 2); see getZoomMultiplicator.
    /// </summary>
    private float fovMultiplier;

    /// <summary>
    /// When true, the next getCameraFocusPoint call recomputes the focus point by raycast. It
    /// starts true so the first query computes a point.
    /// </summary>
    private bool cameraFocusPointDirty = true;
    /// <summary>
    /// Serves two roles: the fraction of an out-of-bounds offset corrected per frame at 60 fps, and
    /// the zoom gap below which updateZoom is no longer called.
    /// </summary>
    private const float cameraBoundsElasticity = 0.1f;
    private const int edgeScrollDistance = 0;
    private const float edgeScrollAccelerationPerSec = 2f;
    private const float edgeScrollSpeedPerSec = 20f;
    /// <summary>
    /// updateZoom eases currentZoom toward targetZoom. Input only moves targetZoom.
    /// </summary>
    private float currentZoom;
    private float targetZoom;
    /// <summary>
    /// Drag momentum left over from mouse panning. It decays each frame while not dragging and is
    /// cleared by stopLocksAndPans.
    /// </summary>
    private Vector2 cameraSpeed;
    private Vector3 previousMousePos = Vector3.zero;
    /// <summary>
    /// Screen point that stays over the same ground point while zooming. It is the cursor for wheel
    /// zoom and the screen center otherwise.
    /// </summary>
    private Vector3 zoomToPosition;
    private Vector3 cameraFocusPoint;

    private float cameraRotationSpeed = 0.0f;
    private float cameraTiltSpeed = 0.0f;
    /// <summary>
    /// Signed degrees still to turn in a running rotation coroutine, so a new snap press can start
    /// from where the current one is heading.
    /// </summary>
    private float remainingRotation = 0.0f;

    /// <summary>
    /// Yaw of the regular view and of the map view, each stored when that view is left and restored
    /// when it is entered again.
    /// </summary>
    private float mapViewRegularCameraYRotation = 0.0f;
    private float mapViewMapCameraYRotation = 0.0f;
    private bool mapViewTransitionIsRunning;
    private bool mapView;

    public GameObject lockedOnto { get; private set; }
    /// <summary>
    /// Kept apart from lockedOnto so that followObject can tell a lock whose object has since
    /// become null, and release it.
    /// </summary>
    private bool isLockedOntoSomething;

    private AudioListener audioListener;
    private PostFX.TiltShift tiltShift;

    private Coroutine animatePanToCoroutine;
    /// <summary>
    /// True while the animated pan owns a pushed camera-control lock, so stopLocksAndPans pops it
    /// exactly once if the pan is cut short.
    /// </summary>
    private bool animatePanToHoldsLock;
    /// <summary>
    /// Ramp factors in [-1, 1] that ease key and edge panning up to full speed.
    /// </summary>
    private Vector2 panButtonAcceleration;
    private Vector2 edgeScrollAcceleration;

    private Camera controlledCamera;

    public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
    public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

    /// <summary>
    /// Terrain height range under the visible ground area, refreshed every 30th frame and used by
    /// the bounds check in eventUpdate.
    /// </summary>
    private float minOutOfBoundsTerrainHeight;
    private float maxOutOfBoundsTerrainHeight;

    private bool useHighMaxZoom;
    /// <summary>
    /// Far clip saved in Awake. The far clip is shrunk until eventStart restores it.
    /// </summary>
    private float orgFarClip;

    /// <summary>
    /// Binding names passed as arrays to InputManager.getKey/getKeyDown to test several bindings in
    /// one call.
    /// </summary>
    private string[] keysMoveLeftRightUpDown = new[]
        {"CameraMoveLeft", "CameraMoveRight", "CameraMoveUp", "CameraMoveDown"};

    private string[] keysRotateLeftRight = new[] {"CameraRotateLeft", "CameraRotateRight"};
    private string[] keysMoveLeftRight = new[] {"CameraMoveLeft", "CameraMoveRight"};
    private string[] keysMoveUpDown = new[] {"CameraMoveUp", "CameraMoveDown"};

    /// <summary>
    /// Registers with GameController and the object event manager, caches the camera, listener and
    /// tilt-shift components, and computes the field-of-view factor used in all zoom math.
    /// </summary>
    private void Awake()
    {
        if (GameController.Instance != null)
            GameController.Instance.cameraController = this;

        audioListener = GetComponentInChildren<AudioListener>();
        controlledCamera = GetComponent<Camera>();
        tiltShift = Camera.main.GetComponent<PostFX.TiltShift>();

        ObjectEventManager.add(this);

        orgFarClip = controlledCamera.farClipPlane;
        // The far clip stays at near + 1 until eventStart puts back the saved value.
        controlledCamera.farClipPlane = controlledCamera.nearClipPlane + 1;

        // Example: with a 60° field of view, tan(1°) ≈ 0.01746 and tan(30°) ≈ 0.5774, so the
        // factor is about 0.0302.
        fovMultiplier = Mathf.Tan(Mathf.Deg2Rad) / Mathf.Tan(controlledCamera.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Snaps yaw to the configured snap angle, sets both zooms to baseZoom at the current screen
    /// scale, and places the camera with a centered zoom.
    /// </summary>
    public void eventStart()
    {
        Vector3 euler = transform.eulerAngles;
        euler.y = Settings.Instance.cameraRotationSnapAngle;
        transform.eulerAngles = euler;
        currentZoom = baseZoom * getZoomMultiplicator();
        targetZoom = currentZoom;
        zoomToPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        updateZoom();

        // This runs after updateZoom, so the saved far clip replaces the one updateZoom computed
        // until the next updateZoom call.
        controlledCamera.farClipPlane = orgFarClip;
    }

    private void OnEnable()
    {
        // Announces that the controller is active, listens for snap-angle setting changes and
        // makes this camera the culling target before per-frame events resume.
        InternalEventManager.Instance.RaiseOnDefaultCameraControllerEnabledChanged(true);
        InternalEventManager.Instance.OnCameraSnapAngledChanged += onCameraRotationSnapAngleSettingChanged;
        CullingGroupManager.Instance.setTargetCamera(controlledCamera);
        ObjectEventManager.enable(this);
    }

    private void OnDisable()
    {
        // While the game is quitting, the whole teardown below is skipped.
        if (GameController.Instance != null && GameController.Instance.isQuittingGame)
            return;

        InternalEventManager.Instance.RaiseOnDefaultCameraControllerEnabledChanged(false);
        InternalEventManager.Instance.OnCameraSnapAngledChanged -= onCameraRotationSnapAngleSettingChanged;

        ObjectEventManager.disable(this);
    }

    /// <summary>
    /// Per-frame input handling. It builds cameraSpeedVelocity from all pan sources, applies
    /// rotation and tilt, keeps the view near the park, moves the camera, and then handles zoom.
    /// Nothing happens while GameController holds a camera-control lock.
    /// </summary>
    public void eventUpdate()
    {
        //don't allow camera control when game doesn't allow it
        if (GameController.Instance != null && GameController.Instance.isCameraControlLocked())
        {
            return;
        }

        // Unscaled time keeps the camera working while the game is paused. The 0.2 s cap keeps one
        // long frame from causing a large jump.
        var dt = Mathf.Min(Time.unscaledDeltaTime, 1f / 5f);

        // transform.up is flattened to the horizontal, giving a ground-level forward direction for
        // vertical pan input.
        Vector3 camForward = transform.up;
        camForward.y = 0;
        camForward.Normalize();

        Vector2 cameraSpeedVelocity = Vector2.zero;
        bool panDragStarted = false, rotateDragStarted = false;
        bool panningCam = false, rotatingCam = false;

        // Holding Left Alt swaps the roles of the pan-drag and rotate-drag bindings.
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            rotateDragStarted = InputManager.getKeyDown("CameraPanDrag");
            rotatingCam = InputManager.getKey("CameraPanDrag");
        }
        else
        {
            panDragStarted = InputManager.getKeyDown("CameraPanDrag");
            panningCam = InputManager.getKey("CameraPanDrag");
        }

        // The second binding is only read when the first is not held, so the first binding wins
        // when both are pressed.
        if (!panningCam && !rotatingCam)
            if (Input.GetKey(KeyCode.LeftAlt))
            {
                panDragStarted |= InputManager.getKeyDown("CameraRotateDrag");
                panningCam |= InputManager.getKey("CameraRotateDrag");
            }
            else
            {
                rotateDragStarted |= InputManager.getKeyDown("CameraRotateDrag");
                rotatingCam |= InputManager.getKey("CameraRotateDrag");
            }

        // Resetting the stored mouse position at drag start makes the first drag frame produce
        // zero delta.
        if (panDragStarted || rotateDragStarted)
            previousMousePos = Input.mousePosition;

        // Rotation takes priority over panning. The speeds come from this frame's mouse delta
        // before previousMousePos advances.
        if (rotatingCam)
        {
            panningCam = false;
            panDragStarted = false;
            updateSmoothRotationSpeed();
            updateSmoothTiltSpeed();
            previousMousePos = Input.mousePosition;
        }

        // Rotation and tilt speeds outlive the drag and decay inside their apply methods. The 0.01
        // threshold stops the residual motion.
        if (Mathf.Abs(cameraRotationSpeed) > 0.01f)
        {
            smoothRotateCamera();
        }

        if (Mathf.Abs(cameraTiltSpeed) > 0.01f)
        {
            smoothTiltCamera();
        }

        if (!UIUtility.isInputFieldFocused() && InputManager.getKeyDown("CameraMapView"))
        {
            toggleMapView();
        }

        if (panningCam) //DRAG CAMERA
        {
            stopLocksAndPans();

            // The delta is negated so the ground follows the cursor instead of moving against it.
            cameraSpeedVelocity.x = -(Input.mousePosition.x - previousMousePos.x);
            cameraSpeedVelocity.y = -(Input.mousePosition.y - previousMousePos.y);
            previousMousePos = Input.mousePosition;

            // Three rays through screen pixels (0,0), (1,0) and (0,1) hit the y = 0 plane. The
            // ground distance between the hits is the world size of one pixel, so a drag moves the
            // camera by as much ground as the cursor crossed, and more at higher altitude.
            Plane plane = new Plane(Vector3.up, Vector3.zero);

            //Speeds up movement on higher Cam altitude
            Ray camCornerRayCenter = controlledCamera.ScreenPointToRay(new Vector3(0f, 0f));
            float distCC;
            plane.Raycast(camCornerRayCenter, out distCC);
            Vector3 hitPointCC = camCornerRayCenter.GetPoint(distCC);

            Ray camCornerRayX = controlledCamera.ScreenPointToRay(new Vector3(1f, 0f));
            float distX;
            plane.Raycast(camCornerRayX, out distX);
            Vector3 hitPointX = camCornerRayX.GetPoint(distX);

            Ray camCornerRayY = controlledCamera.ScreenPointToRay(new Vector3(0f, 1f));
            float distY;
            plane.Raycast(camCornerRayY, out distY);
            Vector3 hitPointY = camCornerRayY.GetPoint(distY);

            cameraSpeedVelocity.x *= (hitPointCC - hitPointX).magnitude;
            cameraSpeedVelocity.y *= (hitPointCC - hitPointY).magnitude;

            // Tiny moves are treated as stillness. At 60 fps the threshold is 9/60 = 0.15 world
            // units.
            if (cameraSpeedVelocity.magnitude > 9 * dt)
            {
                cameraSpeed = cameraSpeedVelocity;
            }
            else
            {
                cameraSpeed = Vector2.zero;
            }

            cameraFocusPointDirty = true;
        }
        else
        {
            // Momentum decays by 6·dt of itself per frame. At 60 fps that keeps 90% each frame.
            cameraSpeed.x -= cameraSpeed.x * Mathf.Clamp01(6f * dt);
            cameraSpeed.y -= cameraSpeed.y * Mathf.Clamp01(6f * dt);

            cameraSpeedVelocity += cameraSpeed;
        }

        if (!UIUtility.isInputFieldFocused())
        {
            // Alt flips the behavior. In FREE mode without Alt, or SNAP mode with Alt, held keys
            // add continuous rotation. In SNAP mode without Alt, or FREE mode with Alt, a key
            // press starts a 90° snapped rotation.
            int rotateLeftRightAxis = InputManager.getAxisRaw("CameraRotateLeft", "CameraRotateRight");
            if (InputManager.getKey(keysRotateLeftRight) &&
                Input.GetKey(KeyCode.LeftAlt) ==
                (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.SNAP))
            {
                // This adds to the speed every frame the key is held, against smoothRotateCamera's
                // 10% per-frame decay.
                cameraRotationSpeed +=
                    -rotateLeftRightAxis * 0.25f * Settings.Instance.cameraRotationSpeed;
            }
            else if (InputManager.getKeyDown(keysRotateLeftRight) && !mapViewTransitionIsRunning &&
                     Input.GetKey(KeyCode.LeftAlt) ==
                     (Settings.Instance.cameraRotationMode == Settings.CameraRotationMode.FREE))
            {
                // The string form lets a running snap rotation be stopped and restarted. rotate
                // then uses remainingRotation to aim one step past where the stopped one was
                // heading.
                StopCoroutine("rotate");
                StartCoroutine("rotate", -rotateLeftRightAxis);
                ScriptableSingleton<SoundAssetManager>.Instance.mapTurn.play2D();
            }


            // Ramp-up restarts when the keys are released or the pressed direction is opposite to
            // the current acceleration.
            if (!InputManager.getKey(keysMoveLeftRight) ||
                Mathf.Sign(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight")) !=
                Mathf.Sign(panButtonAcceleration.x))
            {
                panButtonAcceleration.x = 0f;
            }

            if (!InputManager.getKey(keysMoveUpDown) ||
                Mathf.Sign(InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp")) !=
                Mathf.Sign(panButtonAcceleration.y))
            {
                panButtonAcceleration.y = 0f;
            }

            if (InputManager.getKey(keysMoveLeftRightUpDown))
            {
                stopLocksAndPans();

                // Acceleration grows 3 per second and reaches full strength after about 0.33 s.
                panButtonAcceleration.x += InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight") * dt * 3f;
                panButtonAcceleration.y += InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp") * dt * 3f;
                panButtonAcceleration.x = Mathf.Clamp(panButtonAcceleration.x, -1f, 1f);
                panButtonAcceleration.y = Mathf.Clamp(panButtonAcceleration.y, -1f, 1f);

                // The speed grows with zoom, from 0.15 at closest to 1 at farthest, scaled by 25
                // per second and the pan-speed setting.
                float panSpeedMultiplier = getCameraZoomPanSpeedMultiplicator() * dt * 25f *
                                           Settings.Instance.cameraPanSpeed;
                // The absolute axis cancels movement when opposing keys are held together, even if
                // acceleration remains.
                cameraSpeedVelocity.x += Mathf.Abs(InputManager.getAxisRaw("CameraMoveLeft", "CameraMoveRight")) *
                                         panButtonAcceleration.x * panSpeedMultiplier;
                cameraSpeedVelocity.y += Mathf.Abs(InputManager.getAxisRaw("CameraMoveDown", "CameraMoveUp")) *
                                         panButtonAcceleration.y * panSpeedMultiplier;

                cameraFocusPointDirty = true;
            }
        }


        //EDGE SCROLLING
        if (Settings.Instance.controlsEdgeScrolling && !panningCam && Application.isFocused)
        {
            int xDir = 0;
            int yDir = 0;

            int xLeft = 0;
            int xRightOffset = -1;
            // The right and top triggers are the last pixel column and row. A cursor beyond the
            // window edges also triggers them.
            int xRight = Screen.width + xRightOffset;

            int yBottom = 0;
            int yTopOffset = -1;
            int yTop = Screen.height + yTopOffset;


            if (Mathf.CeilToInt(Input.mousePosition.x) >= xRight)
            {
                xDir = 1;
            }
            else if (Mathf.FloorToInt(Input.mousePosition.x) <= xLeft)
            {
                xDir = -1;
            }
            else
            {
                // Leaving an edge resets that axis's ramp, so re-entering starts slowly again.
                edgeScrollAcceleration.x = 0f;
            }

            if (Mathf.CeilToInt(Input.mousePosition.y) >= yTop)
            {
                yDir = 1;
            }
            else if (Mathf.FloorToInt(Input.mousePosition.y) <= yBottom)
            {
                yDir = -1;
            }
            else
            {
                edgeScrollAcceleration.y = 0f;
            }


            if (xDir != 0 || yDir != 0)
            {
                // Unlike key panning, this only drops an object lock. A running animated pan keeps
                // going.
                stopLocks();

                // Edge scroll ramps at 2 per second to full speed after 0.5 s.
                edgeScrollAcceleration.x += xDir * dt * 2f;
                edgeScrollAcceleration.y += yDir * dt * 2f;
                edgeScrollAcceleration.x = Mathf.Clamp(edgeScrollAcceleration.x, -1f, 1f);
                edgeScrollAcceleration.y = Mathf.Clamp(edgeScrollAcceleration.y, -1f, 1f);

                float panSpeedMultiplier = getCameraZoomPanSpeedMultiplicator() * dt * edgeScrollSpeedPerSec *
                                           Settings.Instance.cameraPanSpeed;
                cameraSpeedVelocity.x += Mathf.Abs(xDir) * edgeScrollAcceleration.x * panSpeedMultiplier;
                cameraSpeedVelocity.y += Mathf.Abs(yDir) * edgeScrollAcceleration.y * panSpeedMultiplier;
                cameraFocusPointDirty = true;
            }
        }


        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                // Touch drag adds the raw pixel delta with no altitude or zoom scaling.
                cameraSpeedVelocity += Input.GetTouch(0).deltaPosition;
                cameraFocusPointDirty = true;
            }
        }

        //keep the camera within the park bounds when not locked on something
        if (GameController.Instance != null)
        {
            // The bounds check works on the ground under the screen center. The center is tested
            // against planes at the highest and lowest terrain seen. The camera is pushed back
            // only when both hits fall outside the park rectangle, so it is corrected only when
            // the center is off the park at every terrain height in view.
            if (!isLockedOntoSomething)
            {
                Park park = GameController.Instance.park;

                // Rays through the four viewport edge midpoints to y = 0 give the x/z extent of
                // the visible ground. That extent is clamped to grid cells, and each cell's
                // terrain patch adds to the height range.
                if (Time.frameCount % 30 == 0) //updating every 30th frame is good enough for limiting the camera movement
                {
                    Plane plane = new Plane(Vector3.up, Vector3.zero);
                    float minX = float.MaxValue;
                    float minZ = float.MaxValue;
                    float maxX = float.MinValue;
                    float maxZ = float.MinValue;
                    float dist;

                    {
                        Ray ray = controlledCamera.ViewportPointToRay(new Vector3(0, 0.5f));
                        plane.Raycast(ray, out dist);
                        var point = ray.GetPoint(dist);
                        minX = Mathf.Min(minX, point.x);
                        minZ = Mathf.Min(minZ, point.z);
                        maxX = Mathf.Max(maxX, point.x);
                        maxZ = Mathf.Max(maxZ, point.z);
                    }
                    {
                        Ray ray = controlledCamera.ViewportPointToRay(new Vector3(1, 0.5f));
                        plane.Raycast(ray, out dist);
                        var point = ray.GetPoint(dist);
                        minX = Mathf.Min(minX, point.x);
                        minZ = Mathf.Min(minZ, point.z);
                        maxX = Mathf.Max(maxX, point.x);
                        maxZ = Mathf.Max(maxZ, point.z);
                    }
                    {
                        Ray ray = controlledCamera.ViewportPointToRay(new Vector3(0.5f, 0f));
                        plane.Raycast(ray, out dist);
                        var point = ray.GetPoint(dist);
                        minX = Mathf.Min(minX, point.x);
                        minZ = Mathf.Min(minZ, point.z);
                        maxX = Mathf.Max(maxX, point.x);
                        maxZ = Mathf.Max(maxZ, point.z);
                    }
                    {
                        Ray ray = controlledCamera.ViewportPointToRay(new Vector3(0.5f, 1f));
                        plane.Raycast(ray, out dist);
                        var point = ray.GetPoint(dist);
                        minX = Mathf.Min(minX, point.x);
                        minZ = Mathf.Min(minZ, point.z);
                        maxX = Mathf.Max(maxX, point.x);
                        maxZ = Mathf.Max(maxZ, point.z);
                    }

                    int xMin = Mathf.FloorToInt(minX);
                    int xMax = Mathf.CeilToInt(maxX);
                    int zMin = Mathf.FloorToInt(minZ);
                    int zMax = Mathf.CeilToInt(maxZ);

                    // Clamping keeps getTerrain lookups inside the park grid even when the view
                    // extends past the edges.
                    xMin = Mathf.Clamp(xMin, 0, park.xSize - 1);
                    xMax = Mathf.Clamp(xMax, 0, park.xSize - 1);
                    zMin = Mathf.Clamp(zMin, 0, park.zSize - 1);
                    zMax = Mathf.Clamp(zMax, 0, park.zSize - 1);

                    maxOutOfBoundsTerrainHeight = 0f;
                    minOutOfBoundsTerrainHeight = Single.MaxValue;
                    for (int x = xMin; x <= xMax; x++)
                    {
                        for (int z = zMin; z <= zMax; z++)
                        {
                            var patch = park.getTerrain(x, z);
                            if (patch != null)
                            {
                                maxOutOfBoundsTerrainHeight =
                                    Mathf.Max(maxOutOfBoundsTerrainHeight, patch.getHighestHeight());
                                minOutOfBoundsTerrainHeight =
                                    Mathf.Min(minOutOfBoundsTerrainHeight, patch.getLowestHeight());
                            }
                        }
                    }
                }


                Plane maxPlane = new Plane(Vector3.up, new Vector3(0, maxOutOfBoundsTerrainHeight, 0));
                Ray cameraCenterRay = controlledCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f));
                float enter;
                maxPlane.Raycast(cameraCenterRay, out enter);
                Vector3 hitpoint = cameraCenterRay.GetPoint(enter);

                bool outOfBoundsMax = false;
                Vector3 diffMax = Vector3.zero;
                if (hitpoint.x > park.xSize)
                {
                    diffMax.x = (park.xSize - hitpoint.x);
                    outOfBoundsMax = true;
                }
                else if (hitpoint.x < 0)
                {
                    diffMax.x = -hitpoint.x;
                    outOfBoundsMax = true;
                }

                if (hitpoint.z > park.zSize)
                {
                    diffMax.z = (park.zSize - hitpoint.z);
                    outOfBoundsMax = true;
                }
                else if (hitpoint.z < 0)
                {
                    diffMax.z = -hitpoint.z;
                    outOfBoundsMax = true;
                }

                Plane minPlane = new Plane(Vector3.up, new Vector3(0, minOutOfBoundsTerrainHeight, 0));
                minPlane.Raycast(cameraCenterRay, out enter);
                hitpoint = cameraCenterRay.GetPoint(enter);

                bool outOfBoundsMin = false;
                Vector3 diffMin = Vector3.zero;
                if (hitpoint.x > park.xSize)
                {
                    diffMin.x = (park.xSize - hitpoint.x);
                    outOfBoundsMin = true;
                }
                else if (hitpoint.x < 0)
                {
                    diffMin.x = -hitpoint.x;
                    outOfBoundsMin = true;
                }

                if (hitpoint.z > park.zSize)
                {
                    diffMin.z = (park.zSize - hitpoint.z);
                    outOfBoundsMin = true;
                }
                else if (hitpoint.z < 0)
                {
                    diffMin.z = -hitpoint.z;
                    outOfBoundsMin = true;
                }


                // The smaller of the two corrections is used. Example: the center 4 units past x =
                // 0 on both planes, at 60 fps, moves the camera 4 × 0.1 = 0.4 units this frame.
                if (outOfBoundsMin && outOfBoundsMax)
                {
                    Vector3 diffUsed = diffMin;
                    if (diffMax.sqrMagnitude < diffMin.sqrMagnitude)
                    {
                        diffUsed = diffMax;
                    }

                    controlledCamera.transform.position +=
                        diffUsed * (cameraBoundsElasticity * Mathf.Clamp01(dt * 60f));
                }
            }
        }

        if (cameraSpeedVelocity.magnitude > 0.01f)
        {
            cameraFocusPointDirty = true;
        }

        // Vertical velocity moves along the flattened forward and horizontal velocity along the
        // camera's right vector.
        camForward *= cameraSpeedVelocity.y;
        camForward += controlledCamera.transform.right * cameraSpeedVelocity.x;
        controlledCamera.transform.position += camForward;

        float zoomSpeedVelocity = 0.0f;

        // Zoom input is ignored during a map-view transition, and wheel input is ignored while the
        // cursor is over UI.
        if (!mapViewTransitionIsRunning)
        {
            if (!UIUtility.isMouseOverUIElement())
            {
                float scrollWheel = Input.GetAxis("Mouse ScrollWheel") * Settings.Instance.cameraZoomSpeed;
                zoomSpeedVelocity += scrollWheel;

                if (scrollWheel != 0)
                {
                    if (!isLockedOntoSomething)
                    {
                        // Wheel zoom targets the cursor. While following an object it targets the
                        // screen center so the object stays centered.
                        zoomToPosition = Input.mousePosition;
                        cameraFocusPointDirty = true;
                    }
                    else
                    {
                        zoomToPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
                    }
                }
            }

            // The keyboard zoom axis is four times stronger than a wheel unit and always zooms
            // toward the screen center.
            float cameraZoomABSpeed =
                InputManager.getAxisRaw("CameraZoomIn", "CameraZoomOut") * 4 * Settings.Instance.cameraZoomSpeed;
            zoomSpeedVelocity += cameraZoomABSpeed;
            if (cameraZoomABSpeed != 0)
            {
                zoomToPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            }
        }

        // Reversing direction drops the unreached part of the old target, so the reversal is
        // immediate. Example: current 300, target 400, wheel in → target resets to 300 before the
        // new step is added.
        if (zoomSpeedVelocity != 0 && Mathf.Sign(zoomSpeedVelocity) != Mathf.Sign(targetZoom - currentZoom))
            targetZoom = currentZoom;

        targetZoom += zoomSpeedVelocity * getZoomMultiplicator();
        targetZoom = Mathf.Clamp(targetZoom, getActualMinZoom(), getActualMaxZoom());

        // updateZoom runs only while zoom is still more than 0.1 from its target. Otherwise only
        // the audio mix is refreshed.
        if (Mathf.Abs(currentZoom - targetZoom) > cameraBoundsElasticity)
        {
            updateZoom();
        }
        else
        {
            updateAudioMix();
        }

        // When time scale is zero, following the locked object happens here.
        if (Time.timeScale <= 0f && isLockedOntoSomething)
        {
            followObject();
        }
    }

    public void eventFixedUpdate()
    {
        if (isLockedOntoSomething)
        {
            followObject();
        }
    }

    /// <summary>
    /// Keeps the ground point under zoomToPosition fixed on screen. The cursor ray is the
    /// reference, and the ratio of its ground distance to the center ray's ground distance scales
    /// the zoom. Placing the camera currentZoom·ratio back along that ray leaves the center ray
    /// about currentZoom from the ground. Example: center hit 100 away, cursor hit 120 → ratio 1.2;
    /// with zoom 100 the camera sits 120 back along the cursor ray.
    /// </summary>
    private void updateZoom()
    {
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        Ray ray1 = controlledCamera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2));
        float distance;
        plane.Raycast(ray1, out distance);

        float lastHit = (ray1.GetPoint(distance) - controlledCamera.transform.position).magnitude;
        Vector3 target = Vector3.zero;
        Ray ray = controlledCamera.ScreenPointToRay(zoomToPosition);

        // If the cursor ray misses the ground plane, target stays at the world origin.
        if (plane.Raycast(ray, out distance))
        {
            target = ray.GetPoint(distance);
        }

        float currentHit = (ray.GetPoint(distance) - controlledCamera.transform.position).magnitude;
        float ratio = currentHit / lastHit;

        // Zoom eases exponentially at rate 8 per second of unscaled time.
        currentZoom = Mathf.Lerp(currentZoom, targetZoom, Time.unscaledDeltaTime * 8);
        float zoomAdjusted = currentZoom * ratio;
        controlledCamera.transform.position = target - ray.direction * zoomAdjusted;

        //clip stuff
        if (plane.Raycast(ray, out distance))
        {
            // Re-casting from currentZoom + 10 behind the hit yields a distance of currentZoom +
            // 10. Example: zoom 100 → distance 110, far clip ceil(126.5) = 127, near clip max(1,
            // ceil(5.08)) = 6.
            ray.origin = ray.GetPoint(distance) - ray.direction *
                         (currentZoom + 10f); //+10f since the raycast returns with incorrect clip without it 
            if (plane.Raycast(ray, out distance))
            {
                controlledCamera.farClipPlane = Mathf.CeilToInt(distance * 1.15f);
                controlledCamera.nearClipPlane =
                    Mathf.Max(1, Mathf.CeilToInt(controlledCamera.farClipPlane * 0.04f));
                // A fade-out setting of 1 or more means unlimited shadows. Otherwise shadows
                // shrink toward fadeout × far clip as the cube of zoom percentage grows, so most
                // reduction happens when zoomed far out. Example: 50% zoom uses 0.125 of the way.
                if (Settings.Instance.graphicsShadowFadeoutDistance >= 1f)
                {
                    QualitySettings.shadowDistance = Single.MaxValue;
                }
                else
                {
                    float shadowDistanceTemp = (controlledCamera.farClipPlane * 1.05f);
                    QualitySettings.shadowDistance = Mathf.Lerp(shadowDistanceTemp,
                        shadowDistanceTemp * Settings.Instance.graphicsShadowFadeoutDistance, getZoomPercentage() *
                                                                                              getZoomPercentage() *
                                                                                              getZoomPercentage());
                }
            }
        }

        updateAudioMix();
        updateTiltShift();

        // Listeners receive the normalized zoom in [0, 1].
        InternalEventManager.Instance.RaiseOnZoomLevelChanged(getZoomPercentage());
    }

    /// <summary>
    /// Works out to horizontal mouse delta / screen width × 150 degrees per frame. Example: 19.2 px
    /// on a 1920 px screen gives 1.5°.
    /// </summary>
    private void updateSmoothRotationSpeed()
    {
        int side = Input.mousePosition.x > previousMousePos.x ? -1 : 1;
        float diff = -Mathf.Abs(Input.mousePosition.x - previousMousePos.x) / Screen.width;
        cameraRotationSpeed = diff * 150f * side;
    }

    /// <summary>
    /// Rotates about the focus point, or the followed object. The 10% per-frame decay means the
    /// spin time depends on frame rate.
    /// </summary>
    private void smoothRotateCamera()
    {
        Vector3 cameraRotationPos = getCameraFocusPoint();
        controlledCamera.transform.RotateAround(cameraRotationPos, Vector3.up, cameraRotationSpeed);
        cameraRotationSpeed *= 0.9f;
    }

    /// <summary>
    /// The same formula as rotation, using vertical delta over screen height. Map view keeps its
    /// fixed top-down pitch, so no tilt speed is set there.
    /// </summary>
    private void updateSmoothTiltSpeed()
    {
        if (mapView)
            return;

        int side = Input.mousePosition.y > previousMousePos.y ? -1 : 1;
        float diff = -Mathf.Abs(Input.mousePosition.y - previousMousePos.y) / Screen.height;
        cameraTiltSpeed = diff * 150f * side;
    }

    private void smoothTiltCamera()
    {
        Vector3 tiltPos = getCameraFocusPoint();
        Vector3 euler = controlledCamera.transform.eulerAngles;
        // The step is clamped so pitch ends within 45° to 90°.
        cameraTiltSpeed = Mathf.Clamp(euler.x + cameraTiltSpeed, 45f, 90f) - euler.x;

        //normal tilt, based on mouse direction
        Vector3 oldPos = controlledCamera.transform.position;
        Quaternion oldRot = controlledCamera.transform.rotation;

        controlledCamera.transform.RotateAround(tiltPos, controlledCamera.transform.right, cameraTiltSpeed);

        // If a positive tilt leaves the reported pitch lower than before, the whole step is
        // undone.
        if (Mathf.Sign(cameraTiltSpeed) > 0)
        {
            if (controlledCamera.transform.eulerAngles.x < oldRot.eulerAngles.x)
            {
                controlledCamera.transform.position = oldPos;
                controlledCamera.transform.rotation = oldRot;
            }
        }
        

        // Tilt decays 30% per frame.
        cameraTiltSpeed *= 0.7f;
    }

    /// <summary>
    /// Snapped rotation on a 90° grid offset by the snap angle, or by 0 in map view. current is the
    /// target heading in quarter turns. Off-grid headings move a half step and round to the next
    /// grid line in dir. On-grid headings move a full step. Example: offset 26.57, yaw 60 → current
    /// 0.371, off-grid, round(0.871) = 1 → target 116.57.
    /// </summary>
    private IEnumerator rotate(int dir)
    {
        cameraRotationSpeed = 0f;

        // A press against the running direction discards the leftover rotation. Mathf.Sign(0) is
        // 1, so zero counts as positive.
        if (Mathf.Sign(remainingRotation) != Mathf.Sign(dir))
        {
            remainingRotation = 0f;
        }

        float cameraYRotationOffset = Settings.Instance.cameraRotationSnapAngle;
        if (mapView)
        {
            cameraYRotationOffset = 0;
        }

        float current = ((controlledCamera.transform.eulerAngles.y + remainingRotation) - cameraYRotationOffset) / 90f;

        float rotateBy = 0;

        if (Mathf.RoundToInt(Mathf.Abs(current * 90)) % 90 > 1)
        {
            rotateBy = 0.5f * dir;
        }
        else
        {
            rotateBy = 1 * dir;
        }

        float target = Mathf.RoundToInt(current + rotateBy) * 90 + cameraYRotationOffset;

        float t = 0;
        // t reaches 1 in 0.25 s. Each frame turns fraction t of the remaining angle, and the frame
        // where t hits 1 turns all of it.
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 4);

            var diff = Mathf.DeltaAngle(controlledCamera.transform.eulerAngles.y, target);

            remainingRotation = diff;

            controlledCamera.transform.RotateAround(getCameraFocusPoint(), Vector3.up,
                Mathf.Lerp(0f, diff, t));

            yield return null;
        }

        remainingRotation = 0f;
    }

    /// <summary>
    /// Turns to an absolute yaw, optionally holding the camera-control lock during the turn.
    /// </summary>
    public void rotateTo(float angle, bool lockCamera = false)
    {
        StartCoroutine(rotateToAnim(angle, lockCamera));
    }

    private IEnumerator rotateToAnim(float angle, bool lockCamera = false)
    {
        if (lockCamera)
            GameController.Instance.pushCameraControlLock();

        cameraRotationSpeed = 0f;

        float t = 0;
        while (t < 1)
        {
            // t grows only 0.1 per second, but each frame turns fraction t of what remains, so the
            // turn nears the goal long before t reaches 1.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 10);

            var diff = Mathf.DeltaAngle(controlledCamera.transform.eulerAngles.y, angle);

            remainingRotation = diff;

            if (lockCamera)
            {
                // The lock is popped once, when remainingRotation falls below 1, so player control
                // returns before the coroutine ends.
                if (remainingRotation < 1)
                {
                    GameController.Instance.popCameraControlLock();
                    lockCamera = false;
                }
            }

            controlledCamera.transform.RotateAround(getCameraFocusPoint(), Vector3.up,
                Mathf.Lerp(0f, diff, t));

            yield return null;
        }

        remainingRotation = 0f;
    }

    /// <summary>
    /// When the snap angle setting changes outside map view, yaw is rounded to the nearest 90° step
    /// of the new offset. The camera is then refocused on the point it showed before. Example: yaw
    /// 116.57 with new offset 0 → 1.295 → 90°.
    /// </summary>
    private void onCameraRotationSnapAngleSettingChanged()
    {
        if (!mapView)
        {
            cameraFocusPointDirty = true;
            Vector3 centerPoint = getCameraFocusPoint();
            float cameraYRotationOffset = Settings.Instance.cameraRotationSnapAngle;
            float closestRotation =
                ((controlledCamera.transform.eulerAngles.y - cameraYRotationOffset) / 90f);

            Vector3 euler = controlledCamera.transform.eulerAngles;
            euler.y = Mathf.RoundToInt(closestRotation) * 90 + cameraYRotationOffset;
            controlledCamera.transform.eulerAngles = euler;

            focusOn(centerPoint);
        }
    }

    public void setUseHighMaxZoom(bool enable)
    {
        useHighMaxZoom = enable;
    }

    public bool getUseHighMaxZoom()
    {
        return useHighMaxZoom;
    }

    /// <summary>
    /// Shakes the camera for duration seconds with random offsets up to magnitude.
    /// </summary>
    public void shake(float duration, float magnitude)
    {
        // use for screen shaking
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
            // Full strength for the first 75% of duration, then linear fade to zero. Example: at
            // 87.5% the damper is 0.5.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

            // map value to [-1, 1]
            float x = UnityEngine.Random.value * 2.0f - 1.0f;
            float y = UnityEngine.Random.value * 2.0f - 1.0f;
            x *= magnitude * damper;
            y *= magnitude * damper;

            Vector3 movementVector = new Vector3(x, y, 0);
            // Only the change from the last offset is applied, and the last offset is removed at
            // the end, so the shake leaves no net displacement.
            controlledCamera.transform.position += movementVector - lastMovementVector;
            lastMovementVector = movementVector;

            yield return null;
        }

        controlledCamera.transform.position -= lastMovementVector;
    }

    /// <summary>
    /// Minimum is at least 25 unless zoom is globally unlocked, when it is 0.
    /// </summary>
    private float getActualMinZoom()
    {
        if (Global.CONTROL_ZOOM_UNLOCKED)
            return 0;

        return Mathf.Max(25, minZoom * getZoomMultiplicator());
    }

    private float getActualMaxZoom()
    {
        if (Global.CONTROL_ZOOM_UNLOCKED)
            return highMaxZoom;

        return (useHighMaxZoom ? highMaxZoom : maxZoom) * getZoomMultiplicator();
    }

    /// <summary>
    /// Scales zoom by screen height relative to 768 px and by the field-of-view factor. Example:
    /// 1080 px, 60° fov, baseZoom 300 → 300 × 1.406 × 0.0302 ≈ 12.8.
    /// </summary>
    private float getZoomMultiplicator()
    {
        return (Screen.height / 768f) * fovMultiplier;
    }

    /// <summary>
    /// String coroutine names let a running transition, or a snap rotation, be stopped before a new
    /// transition starts.
    /// </summary>
    private void toggleMapView()
    {
        mapView = !mapView;
        StopCoroutine("rotate");
        StopCoroutine("animateMapViewTransition");
        StartCoroutine("animateMapViewTransition");
    }

    /// <summary>
    /// Map view pitches to 90° and the regular view to 45°, each restoring its remembered yaw. The
    /// yaw of the view being left is stored only when no transition is running, so toggling
    /// mid-transition keeps the earlier stored angle.
    /// </summary>
    private IEnumerator animateMapViewTransition()
    {
        cameraFocusPointDirty = true;

        float targetYRotation = mapViewMapCameraYRotation;
        float targetXRotation = 90;

        if (mapView)
        {
            if (!mapViewTransitionIsRunning)
            {
                mapViewRegularCameraYRotation = controlledCamera.transform.rotation.eulerAngles.y;
            }

            targetXRotation = 90;
            targetYRotation = mapViewMapCameraYRotation;
        }
        else
        {
            if (!mapViewTransitionIsRunning)
            {
                mapViewMapCameraYRotation = controlledCamera.transform.rotation.eulerAngles.y;
            }

            targetXRotation = 45;
            targetYRotation = mapViewRegularCameraYRotation;
        }

        Vector3 centerPoint = getCameraFocusPoint();

        ScriptableSingleton<SoundAssetManager>.Instance.mapTurn.play2D();

        Quaternion startRotation = controlledCamera.transform.rotation;
        Quaternion endRotation = Quaternion.Euler(targetXRotation, targetYRotation, 0);

        mapViewTransitionIsRunning = true;

        float t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3f);

            // The camera keeps its distance to the center point while rotating, so it orbits the
            // point.
            Vector3 centerPointDist = controlledCamera.transform.position - centerPoint;

            controlledCamera.transform.rotation =
                Quaternion.Slerp(startRotation, endRotation, Mathfx.Sinerp(0, 1, t));
            controlledCamera.transform.position =
                centerPoint - controlledCamera.transform.forward.normalized * (centerPointDist.magnitude);

            // Pulling targetZoom toward currentZoom cancels pending zoom, since zoom input is
            // blocked meanwhile.
            targetZoom = Mathf.Lerp(targetZoom, currentZoom, t);

            yield return null;
        }

        mapViewTransitionIsRunning = false;
        targetZoom = currentZoom;
    }

    /// <summary>
    /// Returns the camera position at its current height, along the line back from targetLocation
    /// opposite the view direction, where targetLocation would appear centered with rotation
    /// unchanged.
    /// </summary>
    private Vector3 focusOnCameraPosition(Vector3 targetLocation)
    {
        //just to get the d in d = |l1 - l2| / |n DOT l|, this is necessary to calculate the new camera position
        Plane plane = new Plane(Vector3.up, controlledCamera.transform.position);
        Ray rayCamVector = new Ray(targetLocation, -controlledCamera.transform.forward);
        float distance;
        plane.Raycast(rayCamVector, out distance);

        return rayCamVector.GetPoint(distance);
    }

    /// <summary>
    /// Jumps the camera to center the target immediately and refreshes zoom and clip planes around
    /// the screen center.
    /// </summary>
    public void focusOn(Vector3 targetLocation)
    {
        controlledCamera.transform.position = focusOnCameraPosition(targetLocation);
        cameraFocusPointDirty = true;
        zoomToPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        updateZoom();
    }

    /// <summary>
    /// The focus point is set directly, so rotations during the pan turn around the destination.
    /// Cancelling first releases any lock held by an earlier pan before the new coroutine may push
    /// one.
    /// </summary>
    public void panTo(Vector3 targetLocation, bool lockCamera = false)
    {
        cameraFocusPoint = targetLocation;
        cameraFocusPointDirty = false;
        stopLocksAndPans();
        animatePanToCoroutine = StartCoroutine(animatePanTo(targetLocation, lockCamera));
    }

    /// <summary>
    /// Pans only when the target lies outside the central 0.2 to 0.8 viewport box. It moves just
    /// far enough to bring the target to the nearest point of that box, not to the center. The
    /// shift is the difference between the centering positions for the target and for the clamped
    /// spot.
    /// </summary>
    public void panToIfOutsideScreenBounds(Vector3 targetLocation)
    {
        Vector3 onScreenTargetLocation = controlledCamera.WorldToViewportPoint(targetLocation);
        if (onScreenTargetLocation.x < 0.2f || onScreenTargetLocation.x > 0.8f ||
            onScreenTargetLocation.y < 0.2f || onScreenTargetLocation.y > 0.8f)
        {
            onScreenTargetLocation.x = Mathf.Clamp(onScreenTargetLocation.x, 0.2f, 0.8f);
            onScreenTargetLocation.y = Mathf.Clamp(onScreenTargetLocation.y, 0.2f, 0.8f);
            // The viewport z from WorldToViewportPoint keeps the depth, so the clamped point lies
            // at the target's distance.
            Vector3 screenTargetPos = controlledCamera.ViewportToWorldPoint(onScreenTargetLocation);
            Vector3 step1 = focusOnCameraPosition(targetLocation);
            Vector3 step2 = focusOnCameraPosition(screenTargetPos);
            Vector3 camPosition = controlledCamera.transform.position + (step1 - step2);
            Plane plane = new Plane(Vector3.up, targetLocation);
            Ray ray = new Ray(camPosition, controlledCamera.transform.forward);
            float dist;
            plane.Raycast(ray, out dist);
            Vector3 panTargetPosition = ray.GetPoint(dist);
            panTo(panTargetPosition);
        }

        // Set after panTo, this makes the focus point the target itself rather than the pan
        // destination.
        cameraFocusPoint = targetLocation;
        cameraFocusPointDirty = false;
    }

    /// <summary>
    /// Like panToIfOutsideScreenBounds, but a target outside the box is fully centered.
    /// </summary>
    public void centerOnIfOutsideScreenBounds(Vector3 targetLocation)
    {
        cameraFocusPoint = targetLocation;
        cameraFocusPointDirty = false;
        Vector3 onScreenTargetLocation = controlledCamera.WorldToViewportPoint(targetLocation);
        if (onScreenTargetLocation.x < 0.2f || onScreenTargetLocation.x > 0.8f ||
            onScreenTargetLocation.y < 0.2f || onScreenTargetLocation.y > 0.8f)
        {
            panTo(targetLocation);
        }
    }

    /// <summary>
    /// Clears drag momentum, drops any object lock, and stops an animated pan, returning its
    /// camera-control lock if it held one.
    /// </summary>
    private void stopLocksAndPans()
    {
        cameraSpeed = Vector2.zero;
        stopLocks();
        if (animatePanToCoroutine != null)
        {
            StopCoroutine(animatePanToCoroutine);
            animatePanToCoroutine = null;
            if (animatePanToHoldsLock)
            {
                animatePanToHoldsLock = false;
                GameController.Instance.popCameraControlLock();
            }
        }
    }

    /// <summary>
    /// Releasing a lock also turns off underground mode, which followObject may have enabled.
    /// </summary>
    private void stopLocks()
    {
        if (isLockedOntoSomething)
        {
            lockedOnto = null;
            GameController.Instance.park.forceDisableUndergroundMode();
            isLockedOntoSomething = false;
        }
    }

    /// <summary>
    /// Lasts about one second of unscaled time. Each frame moves fraction t of the remaining way,
    /// and the goal is recomputed from the camera's current height.
    /// </summary>
    private IEnumerator animatePanTo(Vector3 targetLocation, bool lockCamera = false)
    {
        if (lockCamera)
        {
            GameController.Instance.pushCameraControlLock();
            animatePanToHoldsLock = true;
        }
        
        float t = 0;
        while (t < 1)
        {
            t += Time.unscaledDeltaTime;

            Vector3 panToPosition = focusOnCameraPosition(targetLocation);
            Vector3 centerPoint = Vector3.zero;
            Ray ray = new Ray(targetLocation, controlledCamera.transform.forward);
            Plane plane = new Plane(Vector3.up, Vector3.zero);

            float enter;
            if (plane.Raycast(ray, out enter))
            {
                //pan so the raycast hit is centered on screen => pan to that raycast hit pos
                centerPoint = ray.GetPoint(enter);
                panToPosition = focusOnCameraPosition(centerPoint);
            }

            controlledCamera.transform.position = Vector3.Lerp(controlledCamera.transform.position, panToPosition, t);

            yield return null;
        }
        
        // On normal completion the lock is popped here, and the handle is cleared so
        // stopLocksAndPans does nothing more.
        if (lockCamera)
        {
            animatePanToHoldsLock = false;
            GameController.Instance.popCameraControlLock();
        }
        animatePanToCoroutine = null;
    }

    public void lockOnto(GameObject lockedOnto)
    {
        // Locking onto the person currently carried by the pick-up tool is ignored.
        if (GameController.Instance.getActiveMouseTool() is PersonPickUpTool &&
            (GameController.Instance.getActiveMouseTool() as PersonPickUpTool).pickedUpPerson.gameObject == lockedOnto)
        {
            return;
        }

        // A null argument still sets the lock flag. The next followObject sees null and releases
        // the lock.
        if (lockedOnto == null)
        {
            stopLocks();
        }

        this.lockedOnto = lockedOnto;
        isLockedOntoSomething = true;
    }

    /// <summary>
    /// People report their position through getCurrentWorldPosition. Any other object uses its
    /// transform position.
    /// </summary>
    private Vector3 getLockedOntoObjectPosition()
    {
        var person = lockedOnto.GetComponent<Person>();
        if (person != null)
        {
            return person.getCurrentWorldPosition();
        }
        else
        {
            return lockedOnto.transform.position;
        }
    }

    /// <summary>
    /// Eases the camera toward centering the object at rate 5 per second of unscaled time. A locked
    /// object that has become null ends the lock.
    /// </summary>
    private void followObject()
    {
        if (lockedOnto == null)
        {
            stopLocks();
            return;
        }

        Vector3 lockedOntoPosition = getLockedOntoObjectPosition();
        controlledCamera.transform.position = Vector3.Lerp(controlledCamera.transform.position,
            focusOnCameraPosition(lockedOntoPosition), 5f * Time.unscaledDeltaTime);

        cameraFocusPointDirty = true;

        // The object's position can switch on underground mode; stopLocks forces it off again.
        GameController.Instance.park.checkForceEnableUndergroundMode(lockedOntoPosition);
    }

    /// <summary>
    /// Ranges from 0.15 when fully zoomed in to 1 when fully zoomed out.
    /// </summary>
    private float getCameraZoomPanSpeedMultiplicator()
    {
        //the higher it is the more fixed the ratio of mouse movement speed and camera pan speed (per dt) will be => cam will go as fast as the mouse [alternatively mouse dt movement * n = zoom level]
        return Mathf.Lerp(0.15f, 1f, getZoomPercentage());
    }

    public float getZoomPercentage()
    {
        // InverseLerp clamps, so the result stays in [0, 1] even past the zoom limits.
        return Mathf.InverseLerp(getActualMinZoom(), getActualMaxZoom(), currentZoom);
    }

    /// <summary>
    /// With snap, currentZoom jumps to the target and updateZoom places the camera there at once.
    /// Otherwise it eases over the following frames.
    /// </summary>
    public void setZoomPercentage(float zoomPercentage, bool snap = false)
    {
        targetZoom = Mathf.Lerp(getActualMinZoom(), getActualMaxZoom(), zoomPercentage);
        if (snap)
            currentZoom = targetZoom;

        zoomToPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
        updateZoom();
    }

    public void updateAudioMix()
    {
        if (AudioController.Instance != null)
        {
            AudioController.Instance.setZoomLevel(getZoomPercentage());
        }
    }

    public void updateTiltShift()
    {
        if (tiltShift != null)
        {
            // Area runs from 30% of the intensity setting when fully zoomed out to the full
            // setting when fully zoomed in, following the cube of the inverse zoom. An area of
            // zero turns the effect off.
            float t = 1f - getZoomPercentage();
            float intensity = Settings.Instance.graphicsTiltShiftIntensity;
            float area = Mathf.Lerp(intensity * 0.3f, intensity, (t) * (t) * (t));
            tiltShift.enabled = area > 0f;
            tiltShift.Area = area;
        }
    }

    /// <summary>
    /// A followed object is always the focus and is not cached. Otherwise the cached point is
    /// recomputed only when marked dirty.
    /// </summary>
    private Vector3 getCameraFocusPoint()
    {
        if (isLockedOntoSomething && lockedOnto != null)
        {
            return getLockedOntoObjectPosition();
        }
        else if (cameraFocusPointDirty)
        {
            cameraFocusPointDirty = false;
            updateCameraFocusPoint();
        }

        return cameraFocusPoint;
    }

    /// <summary>
    /// Uses the terrain hit under the screen center. Without one it uses a plane at height 3, and
    /// if that ray misses too, the world origin.
    /// </summary>
    private void updateCameraFocusPoint()
    {
        Ray ray = controlledCamera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2));

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.MaxValue, LayerMasks.TERRAIN))
        {
            cameraFocusPoint = hit.point;
        }
        else
        {
            Plane plane = new Plane(Vector3.up, new Vector3(0, 3f, 0));

            float enter;

            if (plane.Raycast(ray, out enter))
            {
                cameraFocusPoint = ray.GetPoint(enter);
            }
            else
            {
                //fallback, just some point in the park
                cameraFocusPoint = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Captures what restoreFromSaveInfo needs to rebuild the view.
    /// </summary>
    public CameraSaveInfo getSaveInfo()
    {
        return new CameraSaveInfo
        {
            position = controlledCamera.transform.position,
            rotation = controlledCamera.transform.rotation,
            mapView = mapView,
            mapViewMapCameraYRotation = mapViewMapCameraYRotation,
            mapViewRegularCameraYRotation = mapViewRegularCameraYRotation,
            zoom = currentZoom
        };
    }

    public void restoreFromSaveInfo(CameraSaveInfo saveInfo)
    {
        // The near clip is reset before updateZoom recomputes both clip planes for the restored
        // distance.
        controlledCamera.nearClipPlane = 1;
        controlledCamera.transform.position = saveInfo.position;
        controlledCamera.transform.rotation = saveInfo.rotation;
        mapView = saveInfo.mapView;
        mapViewMapCameraYRotation = saveInfo.mapViewMapCameraYRotation;
        mapViewRegularCameraYRotation = saveInfo.mapViewRegularCameraYRotation;
        currentZoom = saveInfo.zoom;
        // Setting both zooms equal avoids an eased zoom after loading.
        targetZoom = saveInfo.zoom;
        updateZoom();
    }

    /// <summary>
    /// Plays confetti and opens the park info window on its goals tab.
    /// </summary>
    public void onScenarioWon()
    {
        confettiParticles.gameObject.SetActive(true);
        confettiParticles.Play();

        ParkInfoWindow parkInfoWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ParkInfoWindow>(
            ScriptableSingleton<UIAssetManager>.Instance.parkInfoWindowGO);
        parkInfoWindow.windowFrame.openTabByTag(UITabSettings.TabTag.GOALS);
    }
}
