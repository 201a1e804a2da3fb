/*
 * Moves small figures back and forth along a Bezier curve. Awake samples the curve into a
 * cumulative arc-length table and pools 21 guests: the assigned one plus 20 clones. Update
 * releases a pooled guest after a random delay of 1–5 seconds and moves each walking guest by
 * distance. A guest goes back to the pool once it passes either end. getTForDistance maps distance
 * to a curve parameter, so walking speed stays even along the curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LogoGuestsAnimator : MonoBehaviour
{
    public GameObject guest;

    public BezierCurve bezierCurve;

    private float[] arcLengths;

    private const int lengthCount = 100;

    private float t;

    private float logoGuestSpawnDelay;

    private List<LogoGuestsAnimator.LogoGuest> logoGuests = new List<LogoGuestsAnimator.LogoGuest>();

    private List<LogoGuestsAnimator.LogoGuest> inactiveLogoGuests = new List<LogoGuestsAnimator.LogoGuest>();

    private void Awake()
    {
        // arcLengths[i] is the length from t = 0 to t = i/100, summed over straight chords; entry
        // 100 is the total that getLength returns.
        this.arcLengths = new float[101];
        this.arcLengths[0] = 0f;
        Vector3 previousPoint = this.getPoint(0f);
        float d = 0f;
        for (int i = 1; i <= 100; i++)
        {
            float t = i / 100f;
            Vector3 point = this.getPoint(t);
            d += (point - previousPoint).magnitude;
            this.arcLengths[i] = d;
            previousPoint = point;
        }
        LogoGuestsAnimator.LogoGuest logoGuest = new LogoGuestsAnimator.LogoGuest();
        logoGuest.gameObject = this.guest;
        // The template itself serves as a guest, so it is reset to the origin before the clones
        // are copied from it.
        this.guest.transform.localPosition = Vector3.zero;
        this.inactiveLogoGuests.Add(logoGuest);
        for (int j = 0; j < 20; j++)
        {
            logoGuest = new LogoGuestsAnimator.LogoGuest();
            logoGuest.gameObject = UnityEngine.Object.Instantiate<GameObject>(this.guest, base.transform);
            this.inactiveLogoGuests.Add(logoGuest);
        }
    }

    private void Update()
    {
        if (this.inactiveLogoGuests.Count > 0)
        {
            this.logoGuestSpawnDelay -= Time.unscaledDeltaTime;
            if (this.logoGuestSpawnDelay < 0f)
            {
                // Guests come off the end of the pool, so the most recently returned one is reused
                // first; the delay starts at 0, so the first one leaves almost at once.
                LogoGuestsAnimator.LogoGuest logoGuest = this.inactiveLogoGuests[this.inactiveLogoGuests.Count - 1];
                this.inactiveLogoGuests.RemoveAt(this.inactiveLogoGuests.Count - 1);
                logoGuest.walkingSpeed = UnityEngine.Random.Range(0.75f, 1.25f);
                logoGuest.walkingDirection = ((UnityEngine.Random.Range(0, 2) != 0) ? -1 : 1);
                logoGuest.walkingWobble = UnityEngine.Random.value * 10f;
                // A negative x scale mirrors guests walking backwards, and those start at the far
                // end so they walk toward 0.
                logoGuest.gameObject.transform.localScale = new Vector3(logoGuest.walkingDirection, 1f, 1f);
                if (logoGuest.walkingDirection < 0f)
                {
                    logoGuest.walkingPosition = this.getLength();
                }
                else
                {
                    logoGuest.walkingPosition = 0f;
                }
                this.logoGuests.Add(logoGuest);
                this.logoGuestSpawnDelay = UnityEngine.Random.Range(1f, 5f);
            }
        }
        // Walking backwards through the list lets RemoveAt drop a finished guest without skipping
        // the next one.
        for (int i = this.logoGuests.Count - 1; i >= 0; i--)
        {
            LogoGuestsAnimator.LogoGuest walkingGuest = this.logoGuests[i];
            // Speed is 12 units per second times a factor of 0.75–1.25; the wobble phase drives a
            // vertical bob of 0.6 units.
            walkingGuest.walkingPosition += Time.unscaledDeltaTime * 12f * walkingGuest.walkingSpeed * walkingGuest.walkingDirection;
            walkingGuest.walkingWobble += Time.unscaledDeltaTime * 8f * walkingGuest.walkingSpeed;
            if (walkingGuest.walkingPosition > this.getLength() || walkingGuest.walkingPosition < 0f)
            {
                this.logoGuests.RemoveAt(i);
                this.inactiveLogoGuests.Add(walkingGuest);
            }
            else
            {
                Vector3 point = this.getPoint(this.getTForDistance(walkingGuest.walkingPosition));
                point.y += Mathf.Sin(walkingGuest.walkingWobble) * 0.6f;
                walkingGuest.gameObject.transform.localPosition = point;
            }
        }
    }

    /// <summary>
    /// Binary search over arcLengths finds the sample segment that holds the distance, then
    /// interpolates linearly within it. Example: arcLengths[3] = 6 and arcLengths[4] = 8 with
    /// distance 7 give index 3.5, so t = 0.035.
    /// </summary>
    public float getTForDistance(float distance)
    {
        int low = 0;
        int high = 100;
        int index = 0;
        while (low < high)
        {
            index = low + (high - low) / 2;
            if (this.arcLengths[index] < distance)
            {
                low = index + 1;
            }
            else
            {
                high = index;
            }
        }
        // The search can end on a sample beyond the distance; stepping back one makes index the
        // segment start.
        if (this.arcLengths[index] > distance)
        {
            index--;
        }
        float segmentStartLength = this.arcLengths[index];
        if (segmentStartLength == distance)
        {
            return index / 100f;
        }
        float fractionalIndex = index + (distance - segmentStartLength) / (this.arcLengths[index + 1] - segmentStartLength);
        return fractionalIndex / 100f;
    }

    public float getLength()
    {
        return this.arcLengths[100];
    }

    public Vector3 getPoint(float t)
    {
        return this.bezierCurve.getPoint(t);
    }

    private class LogoGuest
    {
        public GameObject gameObject;

        public float walkingSpeed;

        public float walkingPosition;

        public float walkingDirection;

        public float walkingWobble;
    }
}
