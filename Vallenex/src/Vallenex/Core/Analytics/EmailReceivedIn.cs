/*
 * Names the places where receipt of an email can be recorded.
 */
namespace Vallenex.Core.Analytics
{
    public enum EmailReceivedIn
    {
        Mailbox,
        Priority,
        Inbox,

        Dashboard,
        NotificationBar,
        Notification
    }
}
