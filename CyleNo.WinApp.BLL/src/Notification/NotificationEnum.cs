/*
 * Notification kinds, numbered News 0, Warning 1, Error 2.
 */
namespace CyleNo.WinApp.BLL.Notification
{
    public enum NotificationEnum : int
    {
        News,
        Warning,
        Error
    }
}
