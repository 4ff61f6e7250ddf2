/*
 * Describes the analytics account for one user: which tracking ID to send to, what user agent to
 * report and which custom dimensions to attach. The client ID dimension is derived from the SMTP
 * address through GASettings encryption each time it is read. The other dimensions come from
 * settable properties and are sent only when non-empty.
 */
using System;
using System.Collections.Generic;

using Bratatra.Core;
using Bratatra.Core.Analytics;

namespace Vallenex.Core.Analytics
{
    public class ZoominGoogleAnalyticsAccount : GoogleAnalyticsAccount
    {
        public const string DevTrackingID = "UA-00000000-1";
        public const string ProdTrackingID = "UA-00000000-4";

        /// <summary>
        /// Custom dimension indexes, each paired with a value in EnumPerSessionDimension.
        /// </summary>
        public const int ReadingPaneSettingsDimension = 1;
        public const int OutlookVersionDimension = 2;
        public const int WindowsVersionDimension = 3;
        public const int ZoominClientIdDimension = 4;
        public const int MailServerDimension = 5;

        public ZoominGoogleAnalyticsAccount(string smtp)
        {
            this.SmtpAddress = smtp;
        }

        public string SmtpAddress { get; private set; }
        /// <summary>
        /// Recomputed on every read; if encryption throws, GASettings hands back the plain address.
        /// </summary>
        public string ClientID { get { return GASettings.EncryptUserPropertyValue(this.SmtpAddress); } }

        public string MailServer { get; set; }

        public string OSVersion { get; set; }

        public string OutlookVersion { get; set; }

        public string ReadingPaneSettings { get; set; }

        public override string GetTrackingID()
        {
            // Any runtime mode other than Production gets the development ID.
            if(Bratatra.Core.Runtime.Mode != Bratatra.Core.RuntimeMode.Production)
                return DevTrackingID;
            else
                return ProdTrackingID;
        }

        public override string GetUserAgentOverride()
        {
            // Keeps only the major and minor numbers; for example, 6.1 gives "Mozilla/5.0 (Windows
            // NT 6.1) like Gecko".
            string osver = string.Format("{0}.{1}", Environment.OSVersion.Version.Major, Environment.OSVersion.Version.Minor);
            return string.Format("Mozilla/5.0 (Windows NT {0}) like Gecko", osver);
        }

        public override IEnumerable<GoogleAnalyticsDimension> EnumPerSessionDimension()
        {
            // The client ID is always yielded first. Because this is an iterator, the encryption
            // runs when enumeration reaches this line, not when the method is called.
            yield return new GoogleAnalyticsDimension(ZoominClientIdDimension, ClientID);
            
            if(!string.IsNullOrEmpty(this.MailServer))
                yield return new GoogleAnalyticsDimension(MailServerDimension, MailServer);

            if (!string.IsNullOrEmpty(this.OSVersion))
                yield return new GoogleAnalyticsDimension(WindowsVersionDimension, OSVersion);

            if (!string.IsNullOrEmpty(this.OutlookVersion))
                yield return new GoogleAnalyticsDimension(OutlookVersionDimension, OutlookVersion);

            if (!string.IsNullOrEmpty(this.ReadingPaneSettings))
                yield return new GoogleAnalyticsDimension(ReadingPaneSettingsDimension, ReadingPaneSettings);
        }

        public override IEnumerable<GoogleAnalyticsDimension> EnumPerHitDimension()
        {
            // Yields an empty sequence, so no dimensions are added per hit.
            yield break;
        }
    }
}
