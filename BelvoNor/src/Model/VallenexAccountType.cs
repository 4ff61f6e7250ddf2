/*
 * Declares an account-type enumeration of six values, numbered 0 for Exchange through 5 for
 * Unknown, in declaration order.
 */
using System.Xml.Serialization;

using Outlook = NetOffice.OutlookApi;
using Office = NetOffice.OfficeApi;
using BelvoNor.Controls;
using BelvoNor.Controls.Ribbon;
using BelvoNor.Decorators;
using System.IO.Compression;

using BelvoNor.VTask;



namespace BelvoNor.Model
{
    public enum ZoominAccountType
    {
        Exchange,
        IMAP,
        POP3,
        HTTP,
        EAS,
        Unknown
    }
}
