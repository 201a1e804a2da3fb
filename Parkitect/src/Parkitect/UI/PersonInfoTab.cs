/*
 * Info tab header for a person, refreshed every frame from getStatus: background colour, status
 * text and a row of status buttons. The buttons are rebuilt only when the status's button list
 * differs from the one last built, checked first by count and then by reference. follow and pickUp
 * hand the inspected person to the camera and to the pick-up tool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
    public class PersonInfoTab<T> : ObjectInfoTab<T> where T : Person
    {
        [SerializeField]
        private TextMeshProUGUI statusText;
        [SerializeField]
        private Image statusBackground;
        [SerializeField]
        private RectTransform statusButtonsContainer;

        /// <summary>
        /// Holds the status's own button references rather than the spawned copies, so the next
        /// frame can compare against them.
        /// </summary>
        private readonly List<Button> buttonGOs = new List<Button>();

        protected virtual void Update()
        {
            PersonStatus status = getObject().getStatus();
        
            statusBackground.color = status.color;

            if (status.text.Length > 0)
            {
                statusText.text = status.text;
            }

            //rebuild buttons if needed

            bool rebuild = false;

            // A null button array counts as zero, so a status going from two buttons to none
            // rebuilds and empties the container.
            if ((status.buttons == null ? 0 : status.buttons.Length) != buttonGOs.Count)
            {
                rebuild = true;
            }
            else if (status.buttons != null)
            {
                for (var i = 0; i < buttonGOs.Count; i++)
                {
                    if (buttonGOs[i] != status.buttons[i].gameObject)
                    {
                        rebuild = true;
                        break;
                    }
                }
            }

            if (rebuild)
            {
                buttonGOs.Clear();

                foreach (var uiButton in statusButtonsContainer.GetComponentsInChildren<Button>())
                {
                    Destroy(uiButton.gameObject);
                }

                if (status.buttons != null)
                {
                    foreach (var statusButton in status.buttons)
                    {
                        buttonGOs.Add(statusButton.gameObject);

                        // Each spawned copy calls the status's action when clicked.
                        var button = Instantiate(statusButton.gameObject);

                        button.transform.SetParent(statusButtonsContainer, false);
                        button.onClick.AddListener(statusButton.action);
                    }
                }
            }
        }

        public void follow()
        {
            GameController.Instance.cameraController.lockOnto(getObject().gameObject);
        }

        public void pickUp()
        {
            PersonPickUpTool.Instance.pickUpPerson(getObject());
        }
    }
}
