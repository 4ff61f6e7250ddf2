using System.Xml.Serialization;

using Outlook2003 = NetOffice.OutlookApi.Enums;
using Outlook = NetOffice.OutlookApi;
using Office = NetOffice.OfficeApi;
using SInterop = System.Runtime.InteropServices;
using BelvoNor.Controls;
using BelvoNor.Controls.Ribbon;
using BelvoNor.Mail;
using BelvoNor.Analyze;
using BelvoNor.Rules;
using BelvoNor.Decorators;
using System.IO.Compression;
using BelvoNor.Decorators.Tooltip;
using BelvoNor.Actions;

using Filter = BelvoNor.Rules.Filter;
using BelvoNor.Net;
using BelvoNor.Notifications;
using BelvoNor.Analyze.ModelValues;
using BelvoNor.VTask;

using BelvoNor.Paywall;


namespace BelvoNor.Model
{
    /// <summary>
    /// Kind of mail account; Unknown is last, so adding a type before it changes the numeric values
    /// of Unknown.
    /// </summary>
    public enum VallenexAccountType
    {
        Exchange,
        IMAP,
        POP3,
        HTTP,
        EAS,
        Unknown
    }
}
