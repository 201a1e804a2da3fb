/*
 * Thought list tab for a person, with the newest entry on top. Each entry also spawns a tooltip
 * object outside the panel; these are tracked in cleanedUpGameObjects and destroyed on disable.
 * Enable rebuilds the list and subscribes to new thoughts, and disable unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PersonThoughtsTab : ObjectInfoTab<Person>
    {
        public PersonThoughtEntry personThoughtEntryGO;

        public RectTransform thoughtsContentPanel;
    
        private List<GameObject> cleanedUpGameObjects = new List<GameObject>();

        protected override void OnEnable()
        {
            base.OnEnable();
        
            updateAllThoughts();

            getObject().OnNewThought.mainThreadEvent += onNewThought;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            getObject().OnNewThought.mainThreadEvent -= onNewThought;

            foreach (var go in cleanedUpGameObjects)
            {
                Destroy(go);
            }
            cleanedUpGameObjects.Clear();
        }

        private void onNewThought(Person person, Thought thought)
        {
            var entry = addThoughtEntry(thought);
            entry.transform.SetAsFirstSibling();
        }

        private void updateAllThoughts()
        {
            foreach (var go in cleanedUpGameObjects)
            {
                Destroy(go);
            }

            //Clear all from last time			
            foreach (Transform transform in thoughtsContentPanel)
            {
                Destroy(transform.gameObject);
            }

            // Walks from the last thought to the first, so the list's last thought becomes the top
            // row. This matches onNewThought, which moves each new entry to the top.
            for (var i = getObject().thoughts.Count - 1; i >= 0; i--)
            {
                addThoughtEntry(getObject().thoughts[i]);
            }
        }
    
        private PersonThoughtEntry addThoughtEntry(Thought thought)
        {
            PersonThoughtTooltip tooltip = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.personThoughtTooltipGO);
            // Tooltips are not children of the panel, so clearing the panel does not remove them;
            // the tracking list does.
            tooltip.setThought(thought, getObject());
            cleanedUpGameObjects.Add(tooltip.gameObject);

            PersonThoughtEntry ui = Instantiate(personThoughtEntryGO, thoughtsContentPanel, false);
            ui.setPersonThoughtTooltip(tooltip);
            ui.setThought(getObject(), thought);

            return ui;
        }
    }
}
