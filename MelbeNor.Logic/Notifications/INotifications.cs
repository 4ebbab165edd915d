/*
 * Supplied by the library's caller: makes the notifications through which a hot folder reports
 * its progress.
 */
namespace MelbeNor.Logic.Notifications
{
    public interface INotifications
    {
        INotification CreateNotification(string text);
    }
}
