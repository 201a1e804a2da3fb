using UnityEngine;

/// <summary>
/// The box at an attraction's exit where mechanics inspect and repair the attraction: they stand at repairPosition,
/// open it, work on it and close it again (driven by their animation events). Shows a warning light while its
/// attraction is broken.
/// </summary>
public class AttractionRepairBox : MonoBehaviour
{
    public Transform repairPosition;

    [Tooltip("Shown while the attraction is broken")]
    public GameObject brokenIndicator;

    private static readonly int animationParamOpen = Animator.StringToHash("Open");

    private static readonly int animationTriggerRepair = Animator.StringToHash("Repair");

    private Animator animator;

    private Attraction attraction;

    private void Awake()
    {
        animator = GetComponent<Animator>();
        if (repairPosition == null)
        {
            // Falls back to the box itself, so mechanics always have a place to stand.
            repairPosition = transform;
        }
    }

    public void setAttraction(Attraction attraction)
    {
        this.attraction = attraction;
        // Updates at once, so the light is right before the next Update runs.
        updateBrokenIndicator();
    }

    public void open()
    {
        if (animator != null)
        {
            animator.SetBool(animationParamOpen, true);
        }
    }

    public void close()
    {
        if (animator != null)
        {
            animator.SetBool(animationParamOpen, false);
        }
    }

    public void animateRepair()
    {
        if (animator != null)
        {
            // A trigger rather than a bool: each call plays the repair animation once, while open
            // and close hold a state.
            animator.SetTrigger(animationTriggerRepair);
        }
    }

    private void Update()
    {
        // Checked every frame, so the light follows the attraction breaking and being repaired.
        updateBrokenIndicator();
    }

    private void updateBrokenIndicator()
    {
        if (brokenIndicator != null)
        {
            bool broken = attraction != null && attraction.isBroken();
            // SetActive is only called when the state actually differs.
            if (brokenIndicator.activeSelf != broken)
            {
                brokenIndicator.SetActive(broken);
            }
        }
    }
}
