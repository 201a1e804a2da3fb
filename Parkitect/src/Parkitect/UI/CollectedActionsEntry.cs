/*
 * One row for a group of people doing the same action. It shows the count and action text, and
 * while its toggle is on it places a highlighter marker on each person. Markers come from the
 * Spawn/Recycle pool. They are recycled when the toggle turns off, when new markers replace them,
 * or when the row is disabled outside of quitting. Each click moves the camera lock to the next
 * person in the group.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class CollectedActionsEntry : MonoBehaviour, IPointerClickHandler, IPointerDownHandler,
        IPointerUpHandler
    {
        [SerializeField] private TextMeshProUGUI text;
        public Toggle toggle { get; private set; }
        public bool isCurrentlyActive;

        public List<CollectedActionsList.ActionPersonAssoc> actions;

        private Int32 currentlyHighlightedIndex;
        private bool isShowingMarkers;
        private List<GameObject> actionMarkers = new List<GameObject>();

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        private void OnDisable()
        {
            if (GameController.Instance.isQuittingGame)
                return;
            
            cleanUpActionMarkers();
        }

        public void setData(List<CollectedActionsList.ActionPersonAssoc> actions)
        {
            this.actions = actions;
            // The list must be non-empty, because its first item supplies the text shared by the
            // whole group. For example, three people give "3x" followed by that text.
            var theFirstAction = actions[0];
            text.text = I18N.GetString("{0}x {1}", actions.Count, theFirstAction.text);

            isShowingMarkers = toggle.isOn;
            if (toggle.isOn)
            {
                // createActionMarkers recycles any existing markers first, so calling setData
                // again replaces them.
                createActionMarkers();
            }
        }

        public void onToggleChanged(bool enabled)
        {
            // When the reported state matches what is already shown, markers are not recreated.
            if (enabled != isShowingMarkers)
            {
                isShowingMarkers = enabled;
                if (enabled)
                    createActionMarkers();
                else
                    cleanUpActionMarkers();
            }
        }

        private void cleanUpActionMarkers()
        {
            foreach (var actionMarker in actionMarkers)
            {
                // The null check skips markers that Unity reports as destroyed.
                if (actionMarker != null)
                {
                    actionMarker.Recycle();
                }
            }

            actionMarkers.Clear();
        }

        private void createActionMarkers()
        {
            cleanUpActionMarkers();

            foreach (CollectedActionsList.ActionPersonAssoc action in actions)
            {
                GameObject highlighterGo
                    = ScriptableSingleton<UIAssetManager>.Instance.personHighlighterGO.Spawn();
                // Parenting the marker to the person makes it follow them. It sits 0.01 above
                // their origin.
                highlighterGo.transform.parent = action.person.transform;
                highlighterGo.transform.localPosition = new Vector3(0, 0.01f, 0);
                highlighterGo.transform.localRotation = Quaternion.identity;
                highlighterGo.GetComponentInChildren<SpriteRenderer>().color = Color.white;

                actionMarkers.Add(highlighterGo);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isShowingMarkers)
            {
                isShowingMarkers = true;
                createActionMarkers();
            }
            // The index is incremented before use, so the first click goes to index 1. With three
            // people, clicks go to 1, 2, 0, 1; with one person they always go to 0.
            currentlyHighlightedIndex++;
            GameController.Instance.cameraController.lockOnto(actions[getValidCurrentActionIndex()].person.gameObject);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            
        }

        public void OnPointerUp(PointerEventData eventData)
        {

        }

        private Int32 getValidCurrentActionIndex()
        {
            // The modulo result is stored back, so the index stays within the list even if the
            // group shrinks between refreshes.
            currentlyHighlightedIndex %= actions.Count;
            return currentlyHighlightedIndex;
        }
    }
}
