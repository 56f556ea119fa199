/*
 * Declares subscribing and unsubscribing ChangedEventHandler callbacks, keyed by a customer GUID
 * string.
 */
using System;

namespace CyleNo.Runtime.Internal.Events
{
    public delegate void ChangedEventHandler(object sender, EventArgs e);
    public interface IPushNotificationService
    {
        void Subscribe(string customerGUID, ChangedEventHandler handler);
        void Unsubscribe(string customerGUID, ChangedEventHandler handler);
    }
}
