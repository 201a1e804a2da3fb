using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /// <summary>
    /// The bulldozer of the park's menu: while its toggle is on, the objects the player clicks are selected with the
    /// bulldozer tool, which asks at this button to remove them. The toggle goes off with the tool (after the removal,
    /// or when the player escapes it).
    /// </summary>
    public class BulldozerButton : MonoBehaviour
    {
        private BulldozerTool bulldozerTool;

        private Toggle toggle;

        private void Awake()
        {
            toggle = GetComponent<Toggle>();

            bulldozerTool = new BulldozerTool();
            bulldozerTool.attachedToRectTransform = GetComponent<RectTransform>();
            // The toggle goes off whenever the tool is removed, whoever removes it.
            bulldozerTool.OnRemoved += () => { toggle.isOn = false; };
        }

        private void Update()
        {
            // The tool is ticked only while it is the active mouse tool.
            if (GameController.Instance.isActiveMouseTool(bulldozerTool))
                bulldozerTool.tick();
        }

        public void bulldozerButtonClick()
        {
            // Follows the toggle's new state, so it must run after the toggle has changed.
            if (toggle.isOn)
                GameController.Instance.enableMouseTool(bulldozerTool);
            else
                GameController.Instance.removeMouseTool(bulldozerTool);
        }
    }
}
