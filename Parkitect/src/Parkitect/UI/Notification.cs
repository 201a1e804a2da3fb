/*
 * Holds one notification: a header, optional extra text, a Type that selects its style, an
 * optional world location and an optional progress callback. Entries call handleClick when
 * clicked, and the peek popup calls onPeek when it shows the notification; both forward to any
 * subscribers.
 */
using System;
using UnityEngine;

namespace Parkitect.UI
{
    public class Notification
    {
        public delegate void OnClickHandler();

        public event OnClickHandler OnClick;

        public delegate void OnPeekHandler();

        public event OnPeekHandler OnPeek;

        public string headerText, additionalText;
        public Vector3? location;
        /// <summary>
        /// Polled every frame by ongoing bar entries to fill their slider; leave it null for no
        /// progress bar.
        /// </summary>
        public delegate float GetCompletionPercent();
        public GetCompletionPercent getCompletionPercent;
        public Type type;
        public enum Type
        {
            DEFAULT, BROKEN_RIDE, AD_CAMPAIGN, PERSON_EXPERIENCE, PERSON_DEATH, RESEARCH, SAVE, CONTENT_MANAGER, GOAL,
            SCENARIO_COMPLETE
        }

        /// <summary>
        /// Header-only form; it forwards null additional text, which entries hide.
        /// </summary>
        public Notification(string headerText, Type type = Type.DEFAULT, Vector3? location = null) : this(headerText, null, type, location)
        {
        }

        public Notification(string headerText, string additionalText, Type type = Type.DEFAULT, Vector3? location = null)
        {
            this.headerText = headerText;
            this.additionalText = additionalText;
            this.type = type;
            this.location = location;
        }

        /// <summary>
        /// Pans the camera to the location first, if one was given, then raises OnClick.
        /// </summary>
        public void handleClick()
        {
            if (location!=null)
            {
                GameController.Instance.cameraController.panTo(location.Value, false);
            }

            if (OnClick != null)
            {
                OnClick();
            }
        }

        public void onPeek()
        {
            if (OnPeek == null)
            {
                return;
            }

            OnPeek();
        }
    }
}
