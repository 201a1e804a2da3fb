using TMPro;
using UnityEngine;

/// <summary>
/// The text of a sign (queue signs, park entrance, cinema). Text that is wider than the sign scrolls through it.
/// </summary>
public class ScrollingSignText : MonoBehaviour
{
    public TMP_Text textMesh;
    public float signWidth = 1f;
    public float scrollSpeed = 0.3f;

    private Vector3 startLocalPosition;
    private float scrollOffset;

    private void Awake()
    {
        if (textMesh == null)
        {
            textMesh = GetComponentInChildren<TMP_Text>();
        }

        if (textMesh != null)
        {
            startLocalPosition = textMesh.transform.localPosition;
        }
    }

    public void setText(string text)
    {
        if (textMesh == null)
        {
            return;
        }

        textMesh.text = text;
        // Restarting the scroll lets new text enter from the right rather than appear part-way
        // through.
        scrollOffset = 0;
        textMesh.transform.localPosition = startLocalPosition;
    }

    public void setTextColor(Color color)
    {
        if (textMesh != null)
        {
            textMesh.color = color;
        }
    }

    private void Update()
    {
        if (textMesh == null)
        {
            return;
        }

        // Width in the sign's space: the preferred width times the text transform's x scale.
        float textWidth = textMesh.preferredWidth * textMesh.transform.localScale.x;
        if (textWidth <= signWidth)
        {
            return;
        }

        // run from entering at the right edge to leaving at the left edge, then again
        scrollOffset += scrollSpeed * Time.deltaTime;
        float travel = textWidth + signWidth;
        if (scrollOffset > travel)
        {
            // Subtracting rather than zeroing keeps the overshoot of a long frame, so the loop
            // stays smooth.
            scrollOffset -= travel;
        }

        // With signWidth 1 and textWidth 3 the text's centre starts at +2 from the start position,
        // so its left edge is at +0.5. It ends at -2 after a travel of 4, with its right edge at
        // -0.5.
        textMesh.transform.localPosition = startLocalPosition + Vector3.right * ((signWidth + textWidth) / 2 - scrollOffset);
    }
}
