/*
 * Rate-limits notifications by string key. Each notify overload checks hasCooldownOn first. Only
 * when the key is not cooling down does it stamp the key with Time.fixedTime and pass the
 * notification to the NotificationBar singleton. The provider overloads build the Notification
 * only after that check passes, so a suppressed call builds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    public class GlobalNotifications
    {
        /// <summary>
        /// Default window used when a caller gives no cooldown, compared against the elapsed time
        /// in hasCooldownOn.
        /// </summary>
        private const float COOLDOWN = 600.0f;

        /// <summary>
        /// Last accepted stamp per key; notify overwrites entries and nothing here removes them.
        /// </summary>
        private readonly Dictionary<string, float> identifierCooldowns = new Dictionary<string, float>();

        /// <summary>
        /// True only if the key was stamped before and ThreadTime.time is less than cooldown past
        /// that stamp; an unseen key gives false. Example: stamp 100, now 400, default 600, so 300
        /// &lt; 600 gives true.
        /// </summary>
        public bool hasCooldownOn(string notificationIdentifier, float cooldown = COOLDOWN)
        {
            float value;
            if (identifierCooldowns.TryGetValue(notificationIdentifier, out value))
            {
                if ((ThreadTime.time - value) < cooldown)
                {

                    return true;
                }
            }

            return false;
        }

        public void notify(string notificationIdentifier, Notification notification)
        {
            notify(notificationIdentifier, COOLDOWN, notification);
        }


        public void notify(string notificationIdentifier, float cooldown, Notification notification)
        {
            if (hasCooldownOn(notificationIdentifier, cooldown))
            {
                return;
            }


            identifierCooldowns[notificationIdentifier] = Time.fixedTime;

            NotificationBar.Instance.addNotification(notification);
        }

        public void notify(string notificationIdentifier, Func<Notification> notificationProvider)
        {
            notify(notificationIdentifier, COOLDOWN, notificationProvider);
        }

        public void notify(string notificationIdentifier, float cooldown, Func<Notification> notificationProvider)
        {
            if (hasCooldownOn(notificationIdentifier, cooldown))
            {
                return;
            }

            identifierCooldowns[notificationIdentifier] = Time.fixedTime;

            NotificationBar.Instance.addNotification(notificationProvider());
        }
    }
}
