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
        this.arcLengths = new float[101];
        this.arcLengths[0] = 0f;
        Vector3 vector = this.getPoint(0f);
        float d = 0f;
        for (int i = 1; i <= 100; i++)
        {
            float t = (float)i / 100f;
            Vector3 point = this.getPoint(t);
            d += (point - vector).magnitude;
            this.arcLengths[i] = d;
            vector = point;
        }
        LogoGuestsAnimator.LogoGuest logoGuest = new LogoGuestsAnimator.LogoGuest();
        logoGuest.gameObject = this.guest;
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
                LogoGuestsAnimator.LogoGuest logoGuest = this.inactiveLogoGuests[this.inactiveLogoGuests.Count - 1];
                this.inactiveLogoGuests.RemoveAt(this.inactiveLogoGuests.Count - 1);
                logoGuest.walkingSpeed = UnityEngine.Random.Range(0.75f, 1.25f);
                logoGuest.walkingDirection = (float)((UnityEngine.Random.Range(0, 2) != 0) ? -1 : 1);
                logoGuest.walkingWobble = UnityEngine.Random.value * 10f;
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
        for (int i = this.logoGuests.Count - 1; i >= 0; i--)
        {
            LogoGuestsAnimator.LogoGuest logoGuest2 = this.logoGuests[i];
            logoGuest2.walkingPosition += Time.unscaledDeltaTime * 12f * logoGuest2.walkingSpeed * logoGuest2.walkingDirection;
            logoGuest2.walkingWobble += Time.unscaledDeltaTime * 8f * logoGuest2.walkingSpeed;
            if (logoGuest2.walkingPosition > this.getLength() || logoGuest2.walkingPosition < 0f)
            {
                this.logoGuests.RemoveAt(i);
                this.inactiveLogoGuests.Add(logoGuest2);
            }
            else
            {
                Vector3 point = this.getPoint(this.getTForDistance(logoGuest2.walkingPosition));
                point.y += Mathf.Sin(logoGuest2.walkingWobble) * 0.6f;
                logoGuest2.gameObject.transform.localPosition = point;
            }
        }
    }

    public float getTForDistance(float distance)
    {
        int num = 0;
        int num2 = 100;
        int num3 = 0;
        while (num < num2)
        {
            num3 = num + (num2 - num) / 2;
            if (this.arcLengths[num3] < distance)
            {
                num = num3 + 1;
            }
            else
            {
                num2 = num3;
            }
        }
        if (this.arcLengths[num3] > distance)
        {
            num3--;
        }
        float num4 = this.arcLengths[num3];
        if (num4 == distance)
        {
            return (float)num3 / 100f;
        }
        float num5 = (float)num3 + (distance - num4) / (this.arcLengths[num3 + 1] - num4);
        return num5 / 100f;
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
