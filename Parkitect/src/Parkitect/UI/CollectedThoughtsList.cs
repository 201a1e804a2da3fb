/*
 * Collects the thoughts of every guest in the park and groups them by their group text. It then
 * rebuilds one entry object per group, largest group first. A rebuild happens when the target, the
 * filter switch or an emotion setting changes, when the component is enabled, and every ten
 * unscaled seconds. Each rebuild destroys all previous entries and instantiates new ones under
 * content. The disabled-emotions set keeps its contents while filtering is off, so switching
 * filtering back on restores the earlier choice.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    // What the guests think about an object (all their thoughts for the park itself): equal thoughts are
    // counted together and listed most frequent first, refreshed every few seconds. With filtering by emotions
    // on, only thoughts of the enabled emotions are listed (the EmotionEnablers switch them).
    public class CollectedThoughtsList : MonoBehaviour
    {
        /// <summary>
        /// Measured with unscaled time, so the list keeps refreshing even when the game's time
        /// scale is zero.
        /// </summary>
        private const float refreshInterval = 10f;

        [SerializeField] private RectTransform content;
        [SerializeField] private GameObject collectedThoughtEntryGO;

        /// <summary>
        /// Holds the disabled emotions, so an emotion that was never switched counts as enabled.
        /// </summary>
        private readonly HashSet<Thought.Emotion> disabledEmotions = new HashSet<Thought.Emotion>();
        private readonly List<GameObject> entries = new List<GameObject>();

        private SerializedMonoBehaviour thoughtsTarget;
        private bool filterByEmotions;
        private float refreshCountdown;

        public void setThoughtsTarget(SerializedMonoBehaviour thoughtsTarget)
        {
            this.thoughtsTarget = thoughtsTarget;
            refreshList();
        }

        public void setFilterByEmotions(bool filterByEmotions)
        {
            this.filterByEmotions = filterByEmotions;
            refreshList();
        }

        public bool getEmotionEnabled(Thought.Emotion emotion)
        {
            return !disabledEmotions.Contains(emotion);
        }

        public void setEmotionEnabled(Thought.Emotion emotion, bool enabled)
        {
            if (enabled)
            {
                disabledEmotions.Remove(emotion);
            }
            else
            {
                disabledEmotions.Add(emotion);
            }

            refreshList();
        }

        private void OnEnable()
        {
            refreshList();
        }

        private void Update()
        {
            // Every refreshList call resets the countdown, so a refresh caused by a change also
            // pushes back the next timed refresh.
            refreshCountdown -= Time.unscaledDeltaTime;
            if (refreshCountdown <= 0f)
            {
                refreshList();
            }
        }

        private void refreshList()
        {
            // Reset before the early return, so an inactive list or one without a target tries
            // again only after the full interval instead of every frame.
            refreshCountdown = refreshInterval;
            // Changes made while hidden build nothing; OnEnable rebuilds the list once it is
            // shown.
            if (!isActiveAndEnabled || thoughtsTarget == null || GameController.Instance == null)
            {
                return;
            }

            Dictionary<string, List<Thought>> thoughtGroups = new Dictionary<string, List<Thought>>();
            foreach (Guest guest in GameController.Instance.park.getGuests())
            {
                List<Thought> thoughts = guest.thoughts;
                for (int i = 0; i < thoughts.Count; i++)
                {
                    Thought thought = thoughts[i];
                    // The filter tests visibleEmotion and applies only while filtering is on.
                    if (thought == null || !isAboutTarget(thought) ||
                        (filterByEmotions && disabledEmotions.Contains(thought.visibleEmotion)))
                    {
                        continue;
                    }

                    List<Thought> group;
                    // Thoughts with the same group text share a group even if their emotions
                    // differ; the group's icon comes from its first thought.
                    if (!thoughtGroups.TryGetValue(thought.groupText, out group))
                    {
                        group = new List<Thought>();
                        thoughtGroups.Add(thought.groupText, group);
                    }

                    group.Add(thought);
                }
            }

            // The old entries are destroyed only after grouping is finished and are then replaced
            // all at once.
            foreach (GameObject entry in entries)
            {
                Destroy(entry);
            }

            entries.Clear();

            // Groups are sorted by count, largest first; groups with equal counts keep the order
            // in which the dictionary enumerates them.
            foreach (KeyValuePair<string, List<Thought>> thoughtGroup in thoughtGroups.OrderByDescending(pair => pair.Value.Count))
            {
                GameObject entry = Instantiate(collectedThoughtEntryGO);
                entry.transform.SetParent(content, false);
                // With the untranslated format, a group of 3 thoughts with the text "Nice ride"
                // reads "3x Nice ride".
                entry.GetComponentInChildren<TextMeshProUGUI>().text =
                    I18N.GetString("{0}x {1}", thoughtGroup.Value.Count, thoughtGroup.Key);

                Image emotionIcon = entry.GetComponentInChildren<Image>();
                Sprite[] emotionIcons = ScriptableSingleton<UIAssetManager>.Instance.thoughtEmotionIcons;
                int emotionIndex = (int)thoughtGroup.Value[0].visibleEmotion;
                // If the emotion's index is past the end of the icon array, the prefab's own
                // sprite stays.
                if (emotionIcon != null && emotionIcons != null && emotionIndex < emotionIcons.Length)
                {
                    emotionIcon.sprite = emotionIcons[emotionIndex];
                }

                entries.Add(entry);
            }
        }

        // thoughts about the park are all thoughts; those about anything else are about that object
        private bool isAboutTarget(Thought thought)
        {
            // Any object other than the park is compared by reference with the thought's
            // thinkingAbout.
            return thoughtsTarget is Park || thought.thinkingAbout == thoughtsTarget;
        }
    }
}
