/*
 * Wraps a message with a notification type so two notifications count as equal only when both the
 * message text and the type match; ToString yields just the message.
 */
using System;

namespace CyleNo.WinApp.BLL.Notification
{
    public class Notification : IEquatable<Notification>
    {
        private string notificationMessage { get; set; }
        private NotificationEnum notificationType { get; set; }

        public bool Equals(Notification other)
        {
            
            if (this.notificationMessage.Equals(other.notificationMessage) && this.notificationType == other.notificationType)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Combines both fields with XOR, so notifications that Equals treats as equal get the
            // same hash code.
            return this.notificationMessage.GetHashCode() ^ this.notificationType.GetHashCode();
        }

        public Notification(string message, NotificationEnum type)
        {
            this.notificationMessage = message;
            this.notificationType = type;
        }

        override
        public string ToString()
        {
            return this.notificationMessage;
        }
    }
}
