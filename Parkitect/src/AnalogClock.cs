/*
 * Turns the hour and minute hands to match the local system clock, updating only while the
 * renderer is visible; Start disables it until then.
 */
using System;
using UnityEngine;

public class AnalogClock : MonoBehaviour
{
    public Transform handHours;
    public Transform handMinutes;

    void Start()
    {
        OnBecameInvisible();
    }

    void Update()
    {
        // set clock hands rotation based on system time
        TimeSpan t = DateTime.Now.TimeOfDay;

        // At 3:30 TotalHours is 3.5, giving 105 degrees about Z, while 210 minutes gives 1260
        // degrees, which is three full turns plus 180.
        handHours.localRotation = Quaternion.Euler(0, 0, (float)t.TotalHours * 360 / 12);
        handMinutes.localRotation = Quaternion.Euler(0, 0, (float)t.TotalMinutes * 360 / 60);
    }

    void OnBecameVisible()
    {
        this.enabled = true;
    }

    void OnBecameInvisible()
    {
        this.enabled = false;
    }
}
