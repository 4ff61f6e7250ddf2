/*
 * Declares a delegate that takes a notification and returns a bool.
 */
using Vallenex;
using BelvoNor.Controls;

namespace BelvoNor.Model
{
    public delegate bool VallenexNotificationActionDelegate(ZoominNotification notification);
}
