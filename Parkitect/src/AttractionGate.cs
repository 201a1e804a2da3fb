using UnityEngine;

/// <summary>
/// The gate of an attraction's entrance or exit. The station controller opens and closes it; at the exit it can be
/// opened while the guests leave, and then closes by itself once they are all out. Its doors swing open over time.
/// </summary>
public class AttractionGate : MonoBehaviour
{
    [Tooltip("Door transforms that swing open around their up axis")]
    public Transform[] doors = new Transform[0];

    public float openAngle = 90f;

    [Tooltip("Degrees per second")]
    public float doorSpeed = 180f;

    private static readonly int animationParamOpened = Animator.StringToHash("Opened");

    /// <summary>
    /// The doors' rest rotations, taken in Awake; the open rotation is built on top of these, so
    /// doors must be in their closed pose when the gate wakes.
    /// </summary>
    private Quaternion[] closedRotations;

    private Animator animator;

    private StationController leavingGuestsStationController;

    public bool opened { get; private set; }

    private void Awake()
    {
        animator = GetComponent<Animator>();
        closedRotations = new Quaternion[doors.Length];
        for (int i = 0; i < doors.Length; i++)
        {
            // A missing door still gets a slot, so closedRotations stays index-aligned with doors.
            closedRotations[i] = doors[i] != null ? doors[i].localRotation : Quaternion.identity;
        }
    }

    public void open()
    {
        // Clearing the station means a manual open or close cancels a pending automatic close.
        leavingGuestsStationController = null;
        opened = true;
    }

    public void close()
    {
        leavingGuestsStationController = null;
        opened = false;
    }

    /// <summary>
    /// Opens the gate until the guests of the station have left.
    /// </summary>
    public void openWhileGuestsAreLeaving(StationController stationController)
    {
        // open() clears the station, so the station has to be assigned after it.
        open();
        leavingGuestsStationController = stationController;
    }

    private void Update()
    {
        // close() clears the station, so the automatic close happens only once.
        if (leavingGuestsStationController != null && leavingGuestsStationController.guestsAreOut())
        {
            close();
        }

        if (animator != null)
        {
            animator.SetBool(animationParamOpened, opened);
        }

        for (int i = 0; i < doors.Length; i++)
        {
            if (doors[i] == null)
            {
                continue;
            }

            // the doors on the left and right swing to opposite sides
            float side = i % 2 == 0 ? 1f : -1f;
            Quaternion target = opened ? closedRotations[i] * Quaternion.AngleAxis(openAngle * side, Vector3.up) : closedRotations[i];
            // The turn per frame is capped at doorSpeed * deltaTime: at 180 degrees per second and
            // 60 frames per second that is 3 degrees, so a 90 degree swing takes half a second.
            doors[i].localRotation = Quaternion.RotateTowards(doors[i].localRotation, target, doorSpeed * Time.deltaTime);
        }
    }
}
