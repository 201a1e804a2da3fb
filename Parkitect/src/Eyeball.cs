/*
 * Makes an eyeball glance around at random, stare at the main camera from time to time, and squash
 * when clicked. Update runs only while the eyeball is visible. flickerTimer decides when the look
 * direction is picked again, focusChangeTimer how long the current focus lasts, and onScreenTime
 * how long it has been watched before it locks onto the camera.
 */
using System.Collections;
using UnityEngine;

public class Eyeball : MonoBehaviour, IMouseSelectable
{
    public CaldavoEvent pokeSound;

    private float flickerTimer = 0;
    private float focusChangeTimer = 0;
    private float onScreenTime = 0;
    private bool lockedAtCamera = false;

    private Vector3 lookAtDirection = Vector3.forward;
    private float radius;

    void Awake()
    {
        radius = GetComponent<MeshRenderer>().bounds.size.x / 2;
    }

    void Start()
    {
        OnBecameInvisible();
    }

    void Update()
    {
        flickerTimer -= Time.deltaTime;
        onScreenTime += Time.deltaTime;
        focusChangeTimer -= Time.deltaTime;

        // Picks a new direction when the flicker timer runs out, or when it is locked on the
        // camera and the camera has left roughly a 60 degree cone in front of it (dot product
        // below 0.5).
        if (flickerTimer < 0 || (lockedAtCamera && Vector3.Dot((Camera.main.transform.position - transform.position).normalized, transform.forward) < 0.5f))
        {
            if (focusChangeTimer < 0)
            {
                // After 120 seconds on screen, the eye stares at the camera for 20 seconds and the
                // watch count starts again.
                if (onScreenTime > 120)
                {
                    focusChangeTimer = 20;
                    onScreenTime = 0;
                    lockedAtCamera = true;
                }
                else
                {
                    lookAtDirection = Random.insideUnitSphere;
                    // Keeps the look at least slightly upward by forcing y to 0.1 or more.
                    lookAtDirection.y = Mathf.Max(0.1f, Mathf.Abs(lookAtDirection.y));

                    focusChangeTimer = Random.Range(5f, 10f);

                    lockedAtCamera = false;
                }
            }

            if (lockedAtCamera)
            {
                lookAtDirection = (Camera.main.transform.position - transform.position).normalized;
            }

            flickerTimer = Random.Range(0.5f, 2f);

            if (onScreenTime > 0)
            {
                // Adds up to 0.2 of random jitter so even a locked stare twitches.
                lookAtDirection += Random.insideUnitSphere * 0.2f;
                lookAtDirection.y = Mathf.Max(0.1f, lookAtDirection.y);
            }
        }

        // The eye eases toward its target each frame by a factor of 3 times the frame time, rather
        // than snapping.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(lookAtDirection), Time.deltaTime * 3);
    }

    public bool canBeSelected()
    {
        return !GameController.Instance.park.hideSceneryEnabled;
    }

    public void onClicked()
    {
        // I highly doubt we'll run into any problems so we won't keep track of that coroutine.
        StopCoroutine("animatePoke");
        StartCoroutine("animatePoke");

        // A click locks the eye on the camera for 20 seconds, and the zero flicker timer forces a
        // new aim on the next Update.
        focusChangeTimer = 20;
        flickerTimer = 0;
        lockedAtCamera = true;

        pokeSound.play2D();
    }

    private IEnumerator animatePoke()
    {
        float t = 0;
        while (t < 1)
        {
            // At 5 per unscaled second, the squash takes 0.2 seconds regardless of game speed.
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);
            transform.localScale = Vector3.one * Mathfx.Berp(0.8f, 1, t);
            yield return null;
        }
    }

    void OnBecameVisible()
    {
        this.enabled = true;
        // Resetting the on-screen time means the 120 second count restarts every time the eye
        // comes back into view.
        this.onScreenTime = 0;
    }

    void OnBecameInvisible()
    {
        this.enabled = false;
    }

    GameObject IMouseSelectable.gameObject => gameObject;
}
