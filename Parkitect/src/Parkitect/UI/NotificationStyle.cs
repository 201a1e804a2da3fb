/*
 * Per-type look and sound for notifications, filled in the inspector and looked up by
 * notificationType.
 */
using System;
using UnityEngine;

namespace Parkitect.UI
{
    [Serializable]
    public class NotificationStyle
    {
        public Notification.Type notificationType;

        public Sprite icon;

        public Color backgroundColor = Color.white;

        public CaldavoEvent sound;

        /// <summary>
        /// Default dark grey text, 50 of 255 on each color channel.
        /// </summary>
        public Color textColor = new Color(50 / 255.0f, 50 / 255.0f, 50 / 255.0f, 1);

        public Color iconColor = Color.white;
    }
}
