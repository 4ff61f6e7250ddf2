using Vallenex;
using Vallenex.Extensions.NetOffice;
using BelvoNor.Controls.Screens;
using BelvoNor.Net;
using BelvoNor.Controls;
using BelvoNor.Controls.Screens.NotificationScreens;

namespace BelvoNor.Model
{
    /// <summary>
    /// Action run for a notification; the bool result is returned to the code that invokes it.
    /// </summary>
    public delegate bool VallenexNotificationActionDelegate(VallenexNotification notification);
}
