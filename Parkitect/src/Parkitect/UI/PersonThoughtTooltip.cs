/*
 * Collapsible tooltip that shows a thought's text at its location, paired with its own
 * PersonThoughtMarker, which it creates on wake and destroys with itself. setThought fills both.
 * Passing a person also shows how long after park entry the thought occurred; otherwise the
 * timestamp line is hidden.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class PersonThoughtTooltip : WorldTooltip
    {
        public Thought thought { get; private set; }

        public TextMeshProUGUI timestampText;

        private PersonThoughtMarker personThoughtMarker;

        protected override void Awake()
        {
            base.Awake();
            this.setCollapsible(true);
            this.personThoughtMarker = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.personThoughtMarkerGO);
            this.arrowScreenOffset = Vector3.up * 10f;
        }

        public void setThought(Thought thought, Person person = null)
        {
            this.thought = thought;
            if (person != null)
            {
                this.timestampText.text = TextUtility.formatTime(thought.timeStamp - person.parkEnterTime);
                this.timestampText.gameObject.SetActive(true);
            }
            else
            {
                this.timestampText.gameObject.SetActive(false);
            }
            this.personThoughtMarker.setThought(thought);
            this.setData(thought.location, thought.text);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // While the game quits, the marker is left to shutdown. The null check also covers a
            // marker that was already destroyed, which Unity compares as null.
            if (GameController.Instance.isQuittingGame)
            {
                return;
            }
            if (this.personThoughtMarker != null)
            {
                UnityEngine.Object.Destroy(this.personThoughtMarker.gameObject);
            }
        }
    }
}
