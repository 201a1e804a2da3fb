/*
 * One row of a person's thought list: time since park entry, the thought text and an emotion icon.
 * It shows a world tooltip while hovered and pans the camera to where the thought happened when
 * clicked. setThought and setPersonThoughtTooltip are separate calls, and both must run before
 * pointer events, which read thought and tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Parkitect.UI
{
    public class PersonThoughtEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler,
    IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private TextMeshProUGUI timestampText;
    [SerializeField]
    private TextMeshProUGUI thoughtText;
    [SerializeField]
    private Image emotionIcon;

    private PersonThoughtTooltip tooltip;
    private Thought thought;

    public void setThought(Person person, Thought thought)
    {
        this.thought = thought;

        timestampText.text = TextUtility.formatTime(thought.timeStamp - person.parkEnterTime);

        thoughtText.text = thought.text;
        // The emotion value is used as an index, so the icon array needs an entry for every
        // emotion value.
        emotionIcon.sprite = ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons[(int) thought.visibleEmotion];
    }

    public void setPersonThoughtTooltip(PersonThoughtTooltip tooltip)
    {
        this.tooltip = tooltip;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        WorldTooltipController.Instance.setActive(tooltip);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        WorldTooltipController.Instance.setActive(null);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        GameController.Instance.cameraController.panTo(thought.location, false);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }
}
}
