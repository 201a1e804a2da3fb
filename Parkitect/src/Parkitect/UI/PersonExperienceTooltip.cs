/*
 * Collapsible tooltip that describes one experience of a guest, placed where it happened, with a
 * timestamp measured from when that guest entered the park.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    public class PersonExperienceTooltip : WorldTooltip
    {
        public Person person { get; private set; }

        public Experience experience { get; private set; }

        public TextMeshProUGUI timestampText;

        protected override void Awake()
        {
            base.Awake();
            this.setCollapsible(true);
        }

        public void setExperience(Person person, Experience experience)
        {
            this.person = person;
            this.experience = experience;
            // person and experience must both be set, since both are read here; setData then
            // places the tooltip at experience.position.
            this.timestampText.text = TextUtility.formatTime(experience.timeStamp - person.parkEnterTime);
            this.setData(experience.position, experience.getDescription());
        }
    }
}
