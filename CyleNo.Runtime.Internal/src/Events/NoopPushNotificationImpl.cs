/*
 * Implements IPushNotificationService with empty methods, so subscribing or unsubscribing has no
 * effect and this class calls no handler.
 */
namespace CyleNo.Runtime.Internal.Events
{
    public class NoopPushNotificationImpl : IPushNotificationService
    {
        public void Subscribe(string customerGUID, ChangedEventHandler handler)
        {
        }

        public void Unsubscribe(string customerGUID, ChangedEventHandler handler)
        {
        }
    }
}
