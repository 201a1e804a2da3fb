/*
 * Groups every person in the park by their current behaviour description and shows one
 * CollectedActionsEntry per distinct text, largest group first. Entries are cached by text and
 * reused across refreshes. Groups that vanish are hidden rather than destroyed. The list rebuilds
 * on enable and then every 10 seconds of unscaled time while enabled, and disabling outside of
 * quitting destroys all entries. At most one entry's toggle stays on after a refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CollectedActionsList : MonoBehaviour
    {
        [SerializeField] private RectTransform content;
        [SerializeField] private CollectedActionsEntry collectedActionsEntryGO;

        private List<CollectedActionsEntry> collectedActionsEntries
            = new List<CollectedActionsEntry>();
        /// <summary>
        /// Maps the action text to its entry, so a group found again in a later refresh reuses the
        /// same row.
        /// </summary>
        private Dictionary<string, CollectedActionsEntry> collectedActionsEntryAssoc
            = new Dictionary<string, CollectedActionsEntry>();

        private SerializedMonoBehaviour thoughtsTarget;
        private float refreshCountdown;

        private ToggleGroup toggleGroup;

        private void Awake()
        {
            this.toggleGroup = GetComponent<ToggleGroup>();
        }

        public void setThoughtsTarget(SerializedMonoBehaviour thoughtsTarget)
        {
            this.thoughtsTarget = thoughtsTarget;
        }

        private void OnEnable()
        {
            refreshList();
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
                return;

            foreach (CollectedActionsEntry entry in this.collectedActionsEntries)
            {
                // Both collections are cleared along with the destroyed rows, so the next enable
                // creates fresh entries.
                Destroy(entry.gameObject);
            }

            this.collectedActionsEntries.Clear();
            this.collectedActionsEntryAssoc.Clear();
        }

        private void Update()
        {
            if (refreshCountdown > 0f)
            {
                // Unscaled time ignores the game's time scale, so refreshes continue while paused.
                // The rebuild happens when the countdown drops below zero, and refreshList resets
                // it to 10.
                refreshCountdown -= Time.unscaledDeltaTime;
                if (refreshCountdown < 0f)
                {
                    refreshList();
                }
            }
        }

        private void refreshList()
        {
            refreshCountdown = 10f;
            var actionView = new Dictionary<string, List<ActionPersonAssoc>>();
            var people = GameController.Instance.park.getPeople();
            for (int index = 0; index < people.Count; index++)
            {
                var person = people[index];
                var actionText = person.currentBehaviour.getGeneralBehaviourDescription();
                List<ActionPersonAssoc> actions;
                // The first person with a given text creates that text's group. Later people with
                // the same text join it.
                if (!actionView.TryGetValue(actionText, out actions))
                {
                    actions = new List<ActionPersonAssoc>();
                    actionView.Add(actionText, actions);
                }

                ActionPersonAssoc actionPersonAssoc = new ActionPersonAssoc();
                actionPersonAssoc.text = actionText;
                actionPersonAssoc.person = person;
                
                actions.Add(actionPersonAssoc);
            }

            // Groups are sorted by size, largest first. For example, 5 people walking are listed
            // above 2 eating. Groups of equal size keep the order of the underlying enumeration.
            var pooledEntries = actionView.OrderByDescending(pair => pair.Value.Count)
                .Select(pair => pair.Value);
            // Every entry is marked inactive first. Entries matched again below are re-marked, and
            // the rest are hidden at the end.
            foreach (CollectedActionsEntry entry in this.collectedActionsEntries)
            {
                entry.isCurrentlyActive = false;
            }

            int index2 = 0;
            bool enabledFirst = false;
            foreach (var pooledEntry in pooledEntries)
            {
                CollectedActionsEntry collectedActionsEntry;
                if (!this.collectedActionsEntryAssoc.TryGetValue(pooledEntry[0].text, out collectedActionsEntry))
                {
                    collectedActionsEntry = Instantiate(this.collectedActionsEntryGO);
                    collectedActionsEntry.toggle.group = this.toggleGroup;
                    collectedActionsEntry.transform.SetParent(this.content, false);
                    this.collectedActionsEntries.Add(collectedActionsEntry);
                    this.collectedActionsEntryAssoc.Add(pooledEntry[0].text, collectedActionsEntry);
                }

                // A toggle stays on only if it was already on and no earlier entry kept one. If
                // none was on, none is turned on.
                collectedActionsEntry.toggle.isOn = collectedActionsEntry.toggle.isOn && !enabledFirst;
                enabledFirst = enabledFirst || collectedActionsEntry.toggle.isOn;
                collectedActionsEntry.setData(pooledEntry);
                
                // Sibling order follows the sorted order, so the largest group sits at the top.
                collectedActionsEntry.transform.SetSiblingIndex(index2);
                collectedActionsEntry.isCurrentlyActive = true;
                index2++;
            }

            foreach (CollectedActionsEntry entry in this.collectedActionsEntries)
            {
                // Hidden entries keep their dictionary slot, so they can be reused if their action
                // text reappears.
                entry.gameObject.SetActive(entry.isCurrentlyActive);
            }
        }

        public class ActionPersonAssoc
        {
            public string text;
            public Person person;
        }
    }
}
