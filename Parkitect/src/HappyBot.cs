using UnityEngine;

/// <summary>
/// The test dummy that rides along in the seats of a ride while it is being tested (Seat.addHappyBot()).
/// </summary>
public class HappyBot : MonoBehaviour
{
    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Sits down on the seat, moving along with it.
    /// </summary>
    public void sitDownOn(Seat seat)
    {
        // With worldPositionStays false, the zeroed local pose puts the bot exactly at the seat's
        // origin.
        transform.SetParent(seat.transform, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        if (animator != null)
        {
            // Without an Animator, the seat's pose values are skipped.
            seat.setAnimatorValues(null, animator, false);
        }
    }
}
