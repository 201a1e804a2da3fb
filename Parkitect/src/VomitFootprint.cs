/*
 * Fades a vomit footprint decal in, holds it, fades it out and recycles it. Each enable restarts
 * Flow. intensity must be set before enabling, because the first fade-in step already reads it.
 */
using System;
using System.Collections;
using LlockhamIndustries.Decals;
using UnityEngine;

public class VomitFootprint : MonoBehaviour
{
    private const float duration       = 10;

    [NonSerialized]
    public  float intensity;

    private void OnEnable()
    {
        StartCoroutine(Flow());
    }

    private IEnumerator Flow()
    {
        Vector3 targetScale = transform.localScale;

        Vector3 scale = Vector3.zero;
        scale.z             = transform.localScale.z;
        transform.localScale = scale;

        ProjectionRenderer renderer = GetComponent<ProjectionRenderer>();
        Color               color    = Color.white;
        color.a = 0f;

        // Each frame moves scale by 8 × deltaTime of the remaining gap. The loop ends once x is
        // within 0.01 of the target, and the exact size is then set.
        while ( scale.x < targetScale.x - 0.01f )
        {
            scale            = Vector3.Lerp( scale, targetScale, 8 * Time.deltaTime );
            transform.localScale = scale;
            color.a             = Mathf.Lerp( color.a, intensity, 6 * Time.deltaTime );
            renderer.SetColor( 0, color );
            renderer.UpdateProperties();
            yield return null;
        }

        transform.localScale = targetScale;

        yield return new WaitForSeconds(duration);

        float fadePosition = 1;
        while ( color.a > 0.01f )
        {
            // fadePosition loses deltaTime/4 of itself each frame. With intensity 0.5, the loop
            // ends once fadePosition drops under 0.02.
            fadePosition = Mathf.Lerp( fadePosition, 0, Time.deltaTime/4 );
            color.a             = fadePosition * intensity;
            renderer.SetColor( 0, color );
            renderer.UpdateProperties();
            yield return null;
        }

        this.Recycle();
    }
}
