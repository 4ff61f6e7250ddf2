/*
 * Reads and writes per-user settings in the current user's registry hive, falling back to built-in
 * defaults when a value is missing, and creates the per-user application data folder on demand.
 * Every registry key is opened or created once, in the static field initializers, so the first use
 * of any member builds the whole key tree. Every default web address comes from one base address
 * that switches on the UseStaging flag. Credentials and the last accepted license time are stored
 * encrypted with one fixed passphrase and decrypted on read. InitLogManagerOptions copies logging
 * switches into global log options that the formatter from CreateOutputLogFormatter reads again
 * for each entry it formats.
 */
using System;
using System.IO;

using Microsoft.Win32;

using Bratatra.Core;
using Bratatra.Core.Log;
using Bratatra.Framework.Core.Log.Interface;
using Vallenex.Core.Common.Helper;
using Bratatra.Core.Helper;
using Vallenex.Core.Crypto;
using Vallenex.Core.Common.Model;

namespace BelvoNor
{
    public static class ZoominSettings
    {
        #region Local Settings

        /// <summary>
        /// Passphrase for every Encrypt and Decrypt call in this class; changing it leaves values
        /// written under the old passphrase unreadable through these getters.
        /// </summary>
        public const string CryptoPassword = "CRYPTO_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Value names under CredentialKey; renaming one leaves the value already stored under the
        /// old name unreachable.
        /// </summary>
        private const string EmailName = "69c91868-7bf5-4c92-a116-ff0345febf92";
        private const string PasswordName = "0b188f52-7ff0-45da-9ce8-89814508c73b";
        private const string LastAcceptedLicenseTimeName = "f9823906-53f2-47de-9ddf-99eb7267a787";
        /// <summary>
        /// Unlike the three names above, this value is stored as a plain integer, not encrypted.
        /// </summary>
        private const string LastTrialExpirationWarningDayCountName = "LastTrialExpirationWarningDayCount";

        /// <summary>
        /// Value names for the URL properties: ZoominCentralUrlName is used under the URLs subkey,
        /// the other three under RootKey.
        /// </summary>
        public const string ZoominCentralUrlName = "ZoominCentral";
        public const string ForgotPasswordUrlName = "ForgotPasswordUrl";
        public const string PurchaseUrlName = "PurchaseUrl";
        public const string SubscriptionExpiredUrlName = "SubscriptionExpiredUrl";

        /// <summary>
        /// Evaluated on every read, so changing UseStaging in the registry changes all default URLs
        /// without restarting.
        /// </summary>
        private static string DefaultWebsiteUrl
        {
            get
            {
                return ZoominSettings.UseStaging ? "https://qa.mailfocus.example" : "https://www.mailfocus.example";
            }
        }

        private static string DefaultLicenseServer
        {
            get
            {
                // The address used when no LicenseServer value is set in the registry.
                return DefaultWebsiteUrl + "/LicenseServer/LicenseService.svc";
            }
        }

        private static string DefaultForgotPasswordUrl
        {
            get
            {
                return DefaultWebsiteUrl + "/my-account/password-lost";
            }
        }

        private static string DefaultPurchaseUrl
        {
            get
            {
                return DefaultWebsiteUrl + "/Subscribe.php?product_sku=ZI-OUT1";
            }
        }

        private static string DefaultSubscriptionExpiredUrl
        {
            get
            {
                return DefaultWebsiteUrl + "/my-account";
            }
        }

        /// <summary>
        /// Static readonly fields initialize in textual order, so the parent key must be declared
        /// before RootKey, and RootKey before the subkeys built from it. CreateSubKey opens an
        /// existing key or creates it, with write access, which the setters below rely on. An
        /// exception here, such as a registry access error, surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        public static readonly RegistryKey BratatraKey = Registry.CurrentUser.CreateSubKey(@"Software\Bratatra");
        public static readonly RegistryKey RootKey = ZoominSettings.BratatraKey.CreateSubKey("Zoomin");

        private static readonly RegistryKey LogKey = ZoominSettings.RootKey.CreateSubKey("Logging");
        private static readonly RegistryKey LicenseKey = ZoominSettings.RootKey.CreateSubKey("License");


        public static readonly RegistryKey CredentialKey = ZoominSettings.RootKey.CreateSubKey("1581ecf2-a488-4b95-a864-e03d540a1160");
        private static readonly RegistryKey NotificationKey = ZoominSettings.RootKey.CreateSubKey("Notification");
        private static readonly RegistryKey URLsKey = ZoominSettings.RootKey.CreateSubKey("URLs");

        /// <summary>
        /// Defaults are in seconds, to match the TimeSpan(0, 0, 0, seconds) constructor used by the
        /// getters: 5 days is 432000, 10 minutes 600, 20 minutes 1200, 4 hours 14400.
        /// </summary>
        private static readonly int DefaultOfflineModeDuration = (int)TimeSpan.FromDays(5).TotalSeconds;
        private static readonly int DefaultOfflineCheckPeriod = (int)TimeSpan.FromMinutes(10).TotalSeconds;

        private static readonly int DefaultLicenseExpirationCheckPeriod = (int)TimeSpan.FromMinutes(20).TotalSeconds;

        private static readonly int DefaultUrlsCheckPeriod = (int)TimeSpan.FromHours(4).TotalSeconds;
        /// <summary>
        /// Cache for SummarizerVersion, where 0 means not yet read; a stored value of 0 is
        /// therefore read from the registry again on every access.
        /// </summary>
        private static int _SummarizerVersion = 0;

        public static bool ShowLogViewer
        {
            get
            {
                bool result;
                // A missing value yields the default false, and a value that cannot convert to
                // bool also yields false.
                if (!ConvertionHelper.TryConvert<bool>(ZoominSettings.LogKey.GetValue("ShowLogViewer", false), out result))
                    return false;
                return result;
            }
        }

        public static bool UseLicenseServer
        {
            get { return true; }
        }

        public static ZoominSummarizerVersion SummarizerVersion
        {
            get
            {
                // The registry is read only on the first access; for example, a stored 2 is
                // cached, and later changes to the registry are not seen until the process
                // restarts.
                if(_SummarizerVersion == 0)
                {
                    int version = 1;
                    ConvertionHelper.TryConvert<int>(ZoominSettings.RootKey.GetValue("SummarizerVersion", 1), out version);
                    _SummarizerVersion = version;
                }
                
                return (ZoominSummarizerVersion)_SummarizerVersion;
            }
        }

        public static bool AllowDebugConsole
        {
            get
            {
                bool result;
                if (!ConvertionHelper.TryConvert<bool>(ZoominSettings.RootKey.GetValue("AllowDebugConsole", false), out result))
                    return false;
                return result;
            }
        }

        public static bool UseStaging
        {
            get
            {
                bool result;
                if (!ConvertionHelper.TryConvert<bool>(ZoominSettings.RootKey.GetValue("UseStaging", false), out result))
                    return false;
                return result;
            }
        }

        public static string LicenseServer
        {
            get
            {
                string value;
                // An empty string counts as unset as well, so both missing and empty values fall
                // back to DefaultLicenseServer.
                if (!ConvertionHelper.TryConvert<string>(ZoominSettings.RootKey.GetValue("LicenseServer", null), out value) || string.IsNullOrEmpty(value))
                    return DefaultLicenseServer;
                return value;
            }
        }

        public static string AuthenticationEmail
        {
            get
            {
                string cred = null;
                // GetValue returns the null default when the value is absent; only a present value
                // is decrypted, otherwise null is returned.
                if (ConvertionHelper.TryConvert<string>(ZoominSettings.CredentialKey.GetValue(EmailName, null), out cred) && cred != null)
                    cred = SymmetricCrypto.Decrypt(cred, CryptoPassword);

                return cred;
            }
            set
            {
                // The value is encrypted before it is stored; SignOut removes it with DeleteValue
                // rather than through this setter.
                ZoominSettings.CredentialKey.SetValue(EmailName, SymmetricCrypto.Encrypt(value, CryptoPassword));
            }
        }

        public static string AuthenticationPassword
        {
            get
            {
                string result = null;
                if(ConvertionHelper.TryConvert<string>(ZoominSettings.CredentialKey.GetValue(PasswordName, null), out result) && result != null)
                    result = SymmetricCrypto.Decrypt(result, CryptoPassword);

                return result;
            }
            // Writable only inside this class, through SetCredentials and RegisterAccountCreation.
            private set
            {
                ZoominSettings.CredentialKey.SetValue(PasswordName, SymmetricCrypto.Encrypt(value, CryptoPassword));
            }
        }

        public static int LastTrialExpirationWarningDayCount
        {
            get
            {
                int result;
                // An unset value reads as int.MaxValue; the boolean result of TryConvert is
                // ignored.
                ConvertionHelper.TryConvert(ZoominSettings.CredentialKey.GetValue(LastTrialExpirationWarningDayCountName, int.MaxValue), out result);
                return result;
            }
            set { ZoominSettings.CredentialKey.SetValue(LastTrialExpirationWarningDayCountName, value); }
        }

        public static DateTime LastAcceptedLicenseTime
        {
            get
            {
                DateTime result = DateTime.MinValue;
                string encryptedString;
                string serializedDate;

                // A missing or empty value is treated as the first read: the setter stores the
                // current UTC time, and the recursive read then decrypts and parses that new
                // value, so the time is persisted by the first read.
                if(ConvertionHelper.TryConvert<string>(CredentialKey.GetValue(LastAcceptedLicenseTimeName, ""), out encryptedString) && encryptedString != "")
                {
                    // If the decrypted text converts to a string but does not parse as a date, the
                    // result is reset to MinValue; if it does not convert, parsing is skipped and
                    // result keeps its initial MinValue.
                    if(ConvertionHelper.TryConvert<string>(SymmetricCrypto.Decrypt(encryptedString, CryptoPassword) as Object, out serializedDate) &&
                       !ZoominSettings.TryDeserializeDateTime(serializedDate, out result))
                    {
                        result = DateTime.MinValue;
                    }
                }
                else
                {
                    ZoominSettings.LastAcceptedLicenseTime = DateTime.UtcNow;
                    result = LastAcceptedLicenseTime;
                }

                return result;
            }

            set
            {
                // Serialized as an XML UTC string before encryption, the same format
                // TryDeserializeDateTime parses.
                string encryptedString = SymmetricCrypto.Encrypt(ZoominSettings.SerializeDateTime(value), CryptoPassword);
                ZoominSettings.CredentialKey.SetValue(LastAcceptedLicenseTimeName, encryptedString);
            }
        }

        public static TimeSpan OfflineModeDuration
        {
            get
            {
                // Math.Min caps the registry value at the default, so the registry can only
                // shorten the duration: 86400 gives 1 day, while 864000 still gives 5 days.
                int lifetime = ZoominSettings.DefaultOfflineModeDuration;
                int value;
                ConvertionHelper.TryConvert(LicenseKey.GetValue("OfflineModeDuration", ZoominSettings.DefaultOfflineModeDuration), out value);
                lifetime = Math.Min(value, lifetime);

                return new TimeSpan(0, 0, 0, lifetime);
            }
        }

        public static TimeSpan OfflineCheckPeriod
        {
            get
            {
                // Same capping as OfflineModeDuration: a registry value can lower the period below
                // 600 seconds but never raise it.
                int period = ZoominSettings.DefaultOfflineCheckPeriod;
                int value;
                ConvertionHelper.TryConvert(LicenseKey.GetValue("OfflineCheckPeriod", ZoominSettings.DefaultOfflineCheckPeriod), out value);
                period = Math.Min(period, value);

                return new TimeSpan(0, 0, 0, period);
            }
        }

        public static TimeSpan LicenseExpirationCheckPeriod
        {
            get
            {
                // Capped at 1200 seconds in the same way; the value is read from the License
                // subkey.
                int period = ZoominSettings.DefaultLicenseExpirationCheckPeriod;
                int value;
                ConvertionHelper.TryConvert(LicenseKey.GetValue("LicenseExpirationCheckPeriod", ZoominSettings.DefaultLicenseExpirationCheckPeriod), out value);
                period = Math.Min(period, value);

                return new TimeSpan(0, 0, 0, period);
            }
        }

        public static TimeSpan UrlsCheckPeriod
        {
            get
            {
                // Capped at 14400 seconds; this value is also read from the License subkey, not
                // from URLs.
                int period = ZoominSettings.DefaultUrlsCheckPeriod;
                int value;
                ConvertionHelper.TryConvert(LicenseKey.GetValue("UrlsCheckPeriod", ZoominSettings.DefaultUrlsCheckPeriod), out value);
                period = Math.Min(period, value);

                return new TimeSpan(0, 0, 0, period);
            }
        }

        public static TimeSpan NotificationAutoCloseSpan
        {
            get
            {
                int defaultValue = 4;
                int minValue = 1;
                int maxValue = 10;
                int value;

                // A missing value yields 4, and an unconvertible value is replaced by 4 as well.
                if (!ConvertionHelper.TryConvert<int>(RootKey.GetValue("NotificationAutoCloseSeconds", defaultValue), out value))
                {
                    value = defaultValue;
                }

                // Clamps the value to the range 1 to 10 seconds: a stored 0 becomes 1 and a stored
                // 30 becomes 10.
                value = Math.Max(value, minValue);
                value = Math.Min(value, maxValue);

                return TimeSpan.FromSeconds(value);
            }
        }

        public static string ForgotPasswordUrl
        {
            get
            {
                string value;
                // The default address is passed to GetValue, so it applies only when the value is
                // absent from RootKey.
                ConvertionHelper.TryConvert<string>(RootKey.GetValue(ZoominSettings.ForgotPasswordUrlName, DefaultForgotPasswordUrl), out value);
                return value;
            }
            set
            {
                ZoominSettings.RootKey.SetValue(ZoominSettings.ForgotPasswordUrlName, value);
            }
        }

        public static string PurchaseUrl
        {
            get
            {
                string value;
                ConvertionHelper.TryConvert<string>(RootKey.GetValue(ZoominSettings.PurchaseUrlName, DefaultPurchaseUrl), out value);
                return value;
            }
            set
            {
                ZoominSettings.RootKey.SetValue(ZoominSettings.PurchaseUrlName, value);
            }
        }

        public static string SubscriptionExpiredUrl
        {
            get
            {
                string value;
                ConvertionHelper.TryConvert<string>(RootKey.GetValue(ZoominSettings.SubscriptionExpiredUrlName, DefaultSubscriptionExpiredUrl), out value);
                return value;
            }
            set
            {
                ZoominSettings.RootKey.SetValue(ZoominSettings.SubscriptionExpiredUrlName, value);
            }
        }

        public static string NoExchangeAccountUrl
        {
            get
            {
                string value;
                // Unlike the three properties above, this one and ZoominCentralUrl live under the
                // URLs subkey.
                ConvertionHelper.TryConvert<string>(URLsKey.GetValue("NoExchangeAccountUrl", DefaultWebsiteUrl + "/help/faq"), out value);
                return value;
            }
            set
            {
                URLsKey.SetValue("NoExchangeAccountUrl", value);
            }
        }

        public static string ZoominCentralUrl
        {
            get
            {
                string value;
                ConvertionHelper.TryConvert<string>(URLsKey.GetValue(ZoominCentralUrlName, DefaultWebsiteUrl), out value);
                return value;
            }
            set
            {
                URLsKey.SetValue(ZoominCentralUrlName, value);
            }
        }

        public static string ZoominAccountID
        {
            get
            {
                string value;
                // Returns null when the value has never been set.
                ConvertionHelper.TryConvert<string>(RootKey.GetValue("ZoominAccountID", null), out value);
                return value;
            }
            set
            {
                RootKey.SetValue("ZoominAccountID", value);
            }
        }

        public static bool RestyleUIMode
        {
            get {
                return false;
            }
        }

        /// <summary>
        /// The folder is created on each read if it does not exist; any exception during this is
        /// swallowed and null is returned, so callers must handle null.
        /// </summary>
        public static DirectoryInfo RootUserDirectory
        {
            get
            {
                string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                rootPath = Path.Combine(rootPath, @"Bratatra\Zoomin");

                try
                {
                    DirectoryInfo rootDirectory = new DirectoryInfo(rootPath);

                    if (!rootDirectory.Exists)
                    {
                        rootDirectory.Create();
                    }
                    return rootDirectory;
                }
                catch (Exception e)
                {
                    ObjectHelper.NOOP(e);
                    return null;
                }
            }
        }

        public static TimeSpan AnalyticsStatsSpan
        {
            get { return TimeSpan.FromHours(24); }
        }

        public static string SupportCommandAudience
        {
            get {
                string value;
                // Missing value yields an empty string rather than null.
                ConvertionHelper.TryConvert<string>(RootKey.GetValue("SupportCommandAudience", string.Empty), out value);
                return value;
            }
        }

        /// <summary>
        /// Each get builds a new set from the stored string, so changes to the returned set are
        /// kept only if the set is assigned back.
        /// </summary>
        public static ZoominStringSet AnalyticsUnsupportedAccounts
        {
            get
            {
                string value;
                ConvertionHelper.TryConvert<string>(RootKey.GetValue("AnalyticsUnsupportedAccounts", string.Empty), out value);

                var set = new ZoominStringSet();
                set.LoadFromString(value);

                return set;
            }
            set
            {
                // A null assignment is ignored and leaves the stored value unchanged.
                if (value == null)
                    return;

                RootKey.SetValue("AnalyticsUnsupportedAccounts", value.SaveToString());
            }
        }
        public static RuntimeMode? RuntimeModeOverride
        {
            get
            {
                RuntimeMode mode;
                // A missing or unconvertible value means there is no override. This setting is
                // read from the shared Bratatra key, not the Zoomin one.
                if (!ConvertionHelper.TryConvert(BratatraKey.GetValue("RuntimeModeOverride", null), out mode))
                    return null;
                
                return mode;
            }
        }
        #endregion

        #region Global VLog settings

        /// <summary>
        /// Each TryConvert writes straight into a global LogManagerOptions field; the defaults
        /// passed to GetValue apply only when the value is absent. The session flags below are only
        /// ever ORed in, so calling this again after turning a switch off does not clear them.
        /// </summary>
        public static void InitLogManagerOptions()
        {
            ConvertionHelper.TryConvert(LogKey.GetValue(@"LogSourceLocation", false), out LogManagerOptions.LogSourceLocation);
            ConvertionHelper.TryConvert(LogKey.GetValue(@"LogToDebug", true), out LogManagerOptions.LogToDebug);
            ConvertionHelper.TryConvert(LogKey.GetValue(@"LogToConsole", false), out LogManagerOptions.LogToConsole);
            ConvertionHelper.TryConvert(LogKey.GetValue(@"LogToFile", false), out LogManagerOptions.LogToFile);
            ConvertionHelper.TryConvert(LogKey.GetValue(@"LogDateTimeFormat", LogManagerOptions.LogDateTimeDefaultFormat), out LogManagerOptions.LogDateTimeFormat);
            ConvertionHelper.TryConvert(LogKey.GetValue(@"LogCallStack", false), out LogManagerOptions.LogCallStack);

            if (LogManagerOptions.LogSourceLocation)
            {
                VLogEntry.SessionOptions |= VLogOpt.FileLine;
            }

            if (LogManagerOptions.LogCallStack)
            {
                VLogEntry.SessionOptions |= VLogOpt.CallStck;
            }
        }

        /// <summary>
        /// The stored format replaces the formatter's own format only when it is present and not
        /// empty.
        /// </summary>
        public static VLogFormatter CreateOutputLogFormatter()
        {
            StandardVLogFormatter formatter = new ZoominLogFormatter();
            string value;
            if (ConvertionHelper.TryConvert(LogKey.GetValue("StandardLogFormat", null), out value) && (!String.IsNullOrEmpty(value)))
            {
                formatter.Format = value;
            }

            return formatter;
        }

        #endregion

        #region Credentials Handling

        /// <summary>
        /// DeleteValue without a throwOnMissingValue argument throws ArgumentException when the
        /// value is absent, so this call fails if the email or password was never stored. The
        /// license time and warning count are left in place.
        /// </summary>
        public static void SignOut()
        {
            CredentialKey.DeleteValue(EmailName);
            CredentialKey.DeleteValue(PasswordName);
        }

        /// <summary>
        /// The email is written before the password; each one is encrypted by its setter.
        /// </summary>
        public static void SetCredentials(string email, string password)
        {
            AuthenticationEmail = email;
            AuthenticationPassword = password;
        }

        #endregion

        #region Account creation

        /// <summary>
        /// Stores the new account's credentials exactly as SetCredentials does.
        /// </summary>
        public static void RegisterAccountCreation(string email, string password)
        {
            AuthenticationEmail = email;
            AuthenticationPassword = password;
        }

        #endregion

        #region Notification Handling

        /// <summary>
        /// A null or empty id always counts as enabled.
        /// </summary>
        public static bool IsNotificationEnable(string notificationid)
        {
            if (string.IsNullOrEmpty(notificationid))
            {
                return true;
            }

            object value = NotificationKey.GetValue(notificationid, null);

            // An id seen for the first time is recorded as enabled, so the registry gains an entry
            // on the first query.
            if (value == null)
            {
                ZoominSettings.EnableNotification(notificationid, true);
                return true;
            }

            bool result;
            // A stored value that does not convert to bool counts as enabled and is not
            // overwritten.
            if (!ConvertionHelper.TryConvert<bool>(value, out result))
            {
                return true;
            }

            return result;
        }

        /// <summary>
        /// Returns false only for an empty id; a failed registry write is swallowed and still
        /// returns true.
        /// </summary>
        public static bool EnableNotification(string notificationid, bool enable)
        {
            if (string.IsNullOrEmpty(notificationid))
            {
                return false;
            }

            try
            {
                // Written with the DWord kind, so the flag is stored as a number rather than text.
                NotificationKey.SetValue(notificationid, enable, RegistryValueKind.DWord);
            }
            catch (Exception e)
            {
                ObjectHelper.NOOP(e);
            }

            return true;
        }

        #endregion

        #region Serialization

        private static string SerializeDateTime(DateTime value)
        {
            // Utc mode converts the value to UTC before formatting, matching the mode used when
            // parsing in TryDeserializeDateTime.
            return System.Xml.XmlConvert.ToString(value, System.Xml.XmlDateTimeSerializationMode.Utc);
        }

        private static bool TryDeserializeDateTime(string value, out DateTime result)
        {
            bool success = false;
            // Only FormatException is caught; on that failure result becomes MinValue and the
            // method returns false.
            try
            {
                result = System.Xml.XmlConvert.ToDateTime(value, System.Xml.XmlDateTimeSerializationMode.Utc);
                success = true;
            }
            catch (FormatException e)
            {
                ObjectHelper.NOOP(e);
                result = DateTime.MinValue;
            }

            return success;
        }

        #endregion

        #region Embedded Classes

        private class ZoominLogFormatter : StandardVLogFormatter
        {
            protected override string GetBaseFormattedEntry(VLogEntry entry)
            {
                string baseFormattedEntry = base.GetBaseFormattedEntry(entry);
                if (LogManagerOptions.LogSourceLocation && entry.Options.HasFlag(VLogOpt.FileLine))
                {
                    string sourceLocationMessage = String.Format("{0} ({1}): ", entry.File, entry.Line);
                    baseFormattedEntry = sourceLocationMessage + baseFormattedEntry;
                }
                return baseFormattedEntry;
            }
        }

        #endregion
    }
}
