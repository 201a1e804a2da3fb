/*
 * Screen-space marker that follows a world target, pulses a ring around itself and reports clicks
 * through the OnClicked event. On Start it reparents itself under the world overlay and grows in
 * from the target's screen position. Each LateUpdate then projects the target point into screen
 * coordinates, adding the local and world offsets and a small sine bob. Kill shrinks the marker
 * back toward the target and destroys the GameObject; killed keeps this from starting twice.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
public class InfoPip : MonoBehaviour
{
    public RectTransform ring;

    [CanBeNull]
    [NonSerialized]
    public Transform target;
    [NonSerialized]
    public Vector3 targetLocalOffset;

    [NonSerialized]
    public Vector3 worldOffset = Vector3.up;

    public delegate void OnClickedHandler();

    private float pulse = 0;

    private Image ringImage;

    public event OnClickedHandler OnClicked;

    public bool killed { get; private set; } = false;

    private void Awake()
    {
        ringImage = ring.GetComponent<Image>();
    }

    private void Start()
    {
        StartCoroutine(animateSpawn());
        transform.SetParent(UIWorldOverlayController.Instance.transform, false);
    }

    private void LateUpdate()
    {
        // Without a target the pip neither tracks nor pulses and stays where it is.
        if (target == null)
            return;

        transform.position = getCurrentPosition();

        // The pulse goes from 0 to 1 over two seconds of unscaled time and then restarts.
        // Meanwhile the ring fades from opaque to clear and grows by up to 4 units on each side.
        pulse = Mathf.Clamp01(pulse + Time.unscaledDeltaTime * 0.5f);

        Color c = ringImage.color;
        c.a = 1.0f - pulse;
        ringImage.color = c;

        Vector2 offset = new Vector2(pulse * 4.0f, pulse * 4.0f);
        ring.offsetMin = -offset;
        ring.offsetMax = offset;

        if (pulse >= 1.0f)
            pulse = 0;
    }

    private Vector3 getCurrentPosition()
    {
        // The sine bob is ±0.1 world units with a period of about 6.3 seconds, independent of game
        // speed.
        Vector3 pos = Camera.main.WorldToScreenPoint(target.position + target.TransformVector(targetLocalOffset) + worldOffset + Vector3.up * Mathf.Sin(Time.unscaledTime) * 0.1f);
        pos.z /= 100; // seems troublesome  issues using full float distance..will trigger unity clamps but will work

        return pos;
    }

    System.Collections.IEnumerator animateSpawn()
    {
        Vector3 targetScale = transform.localScale;

        transform.localScale = Vector3.zero;
        transform.position = Camera.main.WorldToScreenPoint(target.position);

        float t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 2);

            // Lerping from the current position every frame eases the pip toward the moving target
            // over two seconds.
            transform.position = Vector3.Lerp(transform.position, getCurrentPosition(), t);
            transform.localScale = Mathfx.Berp(transform.localScale, targetScale, t);

            yield return null;
        }
        transform.localScale = targetScale;
    }

    public void Kill()
    {
        if (killed == false)
        {
            killed = true;

            StopAllCoroutines();
            StartCoroutine(animateKill());
        }
    }

    System.Collections.IEnumerator animateKill()
    {
        float t = 0;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime);

            if (target != null)
                transform.position = Vector3.Lerp(transform.position, Camera.main.WorldToScreenPoint(target.position), t);
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, t);

            yield return null;
        }
        Destroy(gameObject);
    }

    public void onClicked()
    {
        IMouseTool mt = GameController.Instance.getActiveMouseTool();
        // Clicks are ignored while the active mouse tool disallows picking.
        if (mt != null && (mt.getDisallowedFeatures() & GameController.GameFeature.Picking) != 0)
            return;


        if (OnClicked == null)
            return;

        OnClicked();
    }

    /// <summary>
    /// Renderer visibility callbacks toggle enabled, which pauses LateUpdate while the pip is
    /// unseen.
    /// </summary>
    void OnBecameVisible()
    {
        enabled = true;
    }

    void OnBecameInvisible()
    {
        enabled = false;
    }
}
}
