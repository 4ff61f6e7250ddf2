/*
 * Keeps the add-in's license state current by running license checks against the license service
 * and acting on each outcome. Start either prompts for sign-in when credentials are missing or
 * checks at once. Every result comes back through OnLicenseCheckResult, which updates
 * ZoominModel.License, shows or removes notifications and schedules the next check, so the checks
 * form a chain that each result extends. Only one task is held at a time, because assigning
 * ScheduledTask cancels the one held before. The error, offline and trial notifications each sit
 * in a slot whose setter pops the old notification before storing the new one.
 */
using System;
using System.Windows;
using BelvoNor.Dialog;
using BelvoNor.LicenseService;
using BelvoNor.Controls.Ribbon.Debug;
using BelvoNor.Model;
using BelvoNor.Oom.License;
using BelvoNor.Properties;

namespace BelvoNor.Oom
{
    public class LicenseChecker
    {
        /// <summary>
        /// The add-in is read only for its ZoominModel, which holds the License and the
        /// ActiveAccount used below.
        /// </summary>
        private readonly ThisAddIn _addin;
        private readonly LicenseTaskFactory _licenseTaskFactory;
        private ZoominNotification _errorNotification;
        private ZoominNotification _offlineModePermanentMessage;
        private ZoominNotification _trialModePermanentMessage;
        /// <summary>
        /// Set by CheckLicenseManually and cleared by every result, so repeated manual requests
        /// while one check is pending start no extra check.
        /// </summary>
        private bool manualLicenseCheck = false;
        /// <summary>
        /// Always written through the ScheduledTask property, so replacing it cancels the pending
        /// check.
        /// </summary>
        private ScheduledTask _scheduledTask;

        public LicenseChecker(ThisAddIn addin, LicenseTaskFactory licenseTaskFactory)
        {
            _addin = addin;
            _licenseTaskFactory = licenseTaskFactory;
        }

        /// <summary>
        /// Entry point for checking: it either shows the sign-in notification or runs an immediate
        /// check whose result starts the periodic chain.
        /// </summary>
        public void Start()
        {
            // A missing email or a missing password both count as signed out.
            if (string.IsNullOrEmpty(ZoominSettings.AuthenticationEmail) || string.IsNullOrEmpty(ZoominSettings.AuthenticationPassword))
            {
                InitEmail();
                PushNotSignedIn();
            }
            else
            {
                CheckLicense();
            }
        }

        public void Stop()
        {
            // Assigning null cancels the pending task through the setter; since only result
            // handlers schedule the next check, the chain stops here.
            ScheduledTask = null;
        }

        /// <summary>
        /// Resets the stored license and cancels any pending check, then Start decides again from
        /// whatever credentials remain in the settings.
        /// </summary>
        public void SignOut()
        {
            ZoominSettings.SignOut();
            // The end date is DateTime.MinValue, so DaysLeftToLicense reads 0 until a new result
            // arrives.
            ZoominModel.License.Set(LicenseType.Invalid, DateTime.MinValue.ToUniversalTime());
            ScheduledTask = null;
            Start();
        }

        /// <summary>
        /// Checks the credentials without asking the service to create an account, and does not
        /// store them in the settings, unlike CreateAccount; the new task replaces any pending one.
        /// </summary>
        public void Authenticate(string email, string password, Action<OperationResult.ResultCode> cb)
        {
            ScheduledTask = _licenseTaskFactory.Authenticate(email, password, (s, o) => OnLicenseCheckResult(s, o, cb));
        }

        public void CreateAccount(string email, string password, Action<OperationResult.ResultCode> cb)
        {
            // Storing the credentials before the request lets the later periodic checks in
            // CheckLicense reuse them.
            ZoominSettings.SetCredentials(email, password);
            ScheduledTask = _licenseTaskFactory.CreateAccount(email, password, (sr, op) => OnLicenseCheckResult(sr, op, cb));
        }

        /// <summary>
        /// Same as the overload above, but the task is given a delay before it runs; the periodic
        /// checks use this overload.
        /// </summary>
        public void CreateAccount(string email, string password, Action<OperationResult.ResultCode> cb, TimeSpan delay)
        {
            ZoominSettings.SetCredentials(email, password);
            ScheduledTask = _licenseTaskFactory.CreateAccount(email, password, (sr, op) => OnLicenseCheckResult(sr, op, cb), delay);
        }

        /// <summary>
        /// A manual request is ignored while an earlier manual check has not yet produced a result.
        /// </summary>
        public void CheckLicenseManually()
        {
            if (!manualLicenseCheck)
            {
                manualLicenseCheck = true;
                CheckLicense();
            }
        }

        /// <summary>
        /// Handles every check result. If the server answered, the license is updated and the
        /// callback gets the result code. Otherwise the error slot is cleared, a server error is
        /// shown only when the stored license is not valid, the offline message is pushed and a
        /// retry is scheduled after OfflineCheckPeriod; on that path cb is never called.
        /// </summary>
        private void OnLicenseCheckResult(ServiceResult serviceResult, OperationResult opResult, Action<OperationResult.ResultCode> cb)
        {
            manualLicenseCheck = false;
            if (serviceResult == ServiceResult.Available)
            {
                // Any answered result, not just Ok, overwrites the stored license type and end
                // date.
                UpdateLicense(opResult);
                if (opResult.RCode == OperationResult.ResultCode.Ok)
                {
                    ZoominSettings.LastAcceptedLicenseTime = DateTime.UtcNow;
                    ZoominModel.License.Authenticated = true;
                    // The next regular check is scheduled here; this keeps the chain going while
                    // the license is accepted.
                    CheckLicense(ZoominSettings.LicenseExpirationCheckPeriod);
                    ErrorNotification = null;
                }
                else
                {
                    // Of the failure codes, only LicenseExpired schedules another check; others,
                    // such as invalid credentials, schedule none, and the silent callback shows
                    // the sign-in notification instead.
                    ZoominModel.License.Authenticated = false;
                    if (opResult.RCode == OperationResult.ResultCode.LicenseExpired)
                    {
                        PushLicenseExpired();
                        CheckLicense(ZoominSettings.LicenseExpirationCheckPeriod);
                    }
                }
                // The server answered, so any offline-mode message is removed.
                OfflineModePermanentMessage = null;
                // For the periodic checks, cb is OnSilentLicenseCheck.
                cb(opResult.RCode);
                return;
            }
            // Clearing the error first means a user whose stored license is still valid sees only
            // the offline message, not a server error.
            ErrorNotification = null;
            ZoominModel.License.Authenticated = false;
            if (!ZoominModel.License.IsValid)
            {
                if (serviceResult == ServiceResult.Unavailable)
                {
                    PushLicenseServerUnavailable();
                }
                else
                {
                    PushLicenseServerBroken();
                }
            }
            //push offline mode
            PushOfflineMode();
            //reschedule
            CheckLicense(ZoominSettings.OfflineCheckPeriod);
        }

        /// <summary>
        /// A periodic check goes through CreateAccount, so the service may create an account for
        /// the stored credentials; its result code is handled silently.
        /// </summary>
        private void CheckLicense()
        {
            CreateAccount(ZoominSettings.AuthenticationEmail, ZoominSettings.AuthenticationPassword, OnSilentLicenseCheck);
        }

        private void CheckLicense(TimeSpan delay)
        {
            CreateAccount(ZoominSettings.AuthenticationEmail, ZoominSettings.AuthenticationPassword, OnSilentLicenseCheck, delay);
        }

        /// <summary>
        /// Only credential-related codes show the sign-in notification, carrying the code. Other
        /// codes need nothing here, because OnLicenseCheckResult has already handled them.
        /// </summary>
        private void OnSilentLicenseCheck(OperationResult.ResultCode rCode)
        {
            switch (rCode)
            {
                case OperationResult.ResultCode.InvalidMailAddress:
                case OperationResult.ResultCode.UserAlreadyExists:
                case OperationResult.ResultCode.InvalidUserOrPassword:
                    PushNotSignedIn(rCode);
                    break;
            }
        }

        /// <summary>
        /// Fills in the email only when none is stored, taking the SMTP address of the active
        /// account if there is one.
        /// </summary>
        private void InitEmail()
        {
            if (ZoominSettings.AuthenticationEmail == null && _addin.ZoominModel.ActiveAccount != null)
            {
                ZoominSettings.AuthenticationEmail = ZoominModel.ActiveAccount.SmtpAddress;
            }
        }

        private void PushNotSignedIn(OperationResult.ResultCode rCode)
        {
            // Assigning the slot pops any error notification already shown before this one is
            // pushed.
            ErrorNotification = LicenseNotifications.CreateNotSignedIn(this, rCode);
            ErrorNotification.Push(ZoominNotificationType.Standard);
        }

        private void PushNotSignedIn()
        {
            ErrorNotification = LicenseNotifications.CreateNotSignedIn(this);
            ErrorNotification.Push(ZoominNotificationType.Standard);
        }

        private void PushLicenseServerUnavailable()
        {
            ErrorNotification = LicenseNotifications.CreateLicenseServerUnavailable();
            ErrorNotification.Push(ZoominNotificationType.Standard);
            
        }

        private void PushLicenseServerBroken()
        {
            ErrorNotification = LicenseNotifications.CreateLicenseServerBroken(this);
            ErrorNotification.Push(ZoominNotificationType.Standard);
           
        }

        private void PushLicenseExpired()
        {
            ErrorNotification = LicenseNotifications.CreateLicenseExpired(this);
            ErrorNotification.Push(ZoominNotificationType.Standard);
            
        }

        /// <summary>
        /// This warning is not kept in a slot, so later results never pop it; it is a closable info
        /// notification.
        /// </summary>
        private void PushTrialWillExpired()
        {
            LicenseNotifications.CreateTrialWillExpire(DaysLeftToLicense).Push(ZoominNotificationType.Standard);
        }

        /// <summary>
        /// Each offline result builds a new message, and the slot pops the previous one, so the day
        /// count is recomputed on every failed check.
        /// </summary>
        private void PushOfflineMode()
        {
            OfflineModePermanentMessage = LicenseNotifications.CreateOfflineMode();
            OfflineModePermanentMessage.Push(ZoominNotificationType.PermanentMessage);
        }

        private void PushTrialMode()
        {
            TrialModePermanentMessage = LicenseNotifications.CreateTrialMode(DaysLeftToLicense);
            TrialModePermanentMessage.Push(ZoominNotificationType.PermanentMessage);
        }

        /// <summary>
        /// Stores the new license, then decides whether the trial message and the expiry warning
        /// apply.
        /// </summary>
        private void UpdateLicense(OperationResult result)
        {
            ZoominModel.License.Set(result.LicenseType, result.EndDate);
            // Cleared before the type test, so a non-trial license removes the trial message; for
            // a trial it is pushed again only when ShouldPushTrialMode allows it.
            TrialModePermanentMessage = null;
            if (result.LicenseType == LicenseType.Trial)
            {
                if (ShouldPushTrialMode())
                {
                    PushTrialMode();
                }
                if (ShouldPushTrialWillExpire())
                {
                    PushTrialWillExpired();
                    // Recording the day count means the warning repeats only after the next
                    // threshold is crossed.
                    ZoominSettings.LastTrialExpirationWarningDayCount = DaysLeftToLicense;
                }
            }
        }

        /// <summary>
        /// For example, 15 days left shows the trial message, while 16 does not.
        /// </summary>
        private bool ShouldPushTrialMode()
        {
            return DaysLeftToLicense <= 15;
        }

        /// <summary>
        /// Warns once per threshold of 15, 5 and 1 days. For example, with the last warning at 15
        /// and 5 days now left, the second clause holds; the value 5 is stored, so at 4 days every
        /// clause fails, and at 1 day the third clause holds again.
        /// </summary>
        private bool ShouldPushTrialWillExpire()
        {
            return (ZoominSettings.LastTrialExpirationWarningDayCount > 15 && DaysLeftToLicense <= 15) ||
                (ZoominSettings.LastTrialExpirationWarningDayCount > 5 && DaysLeftToLicense <= 5) ||
                (ZoominSettings.LastTrialExpirationWarningDayCount > 1 && DaysLeftToLicense <= 1);
        }

        //Properties

        private ZoominModel ZoominModel
        {
            get { return _addin.ZoominModel; }
        }

        /// <summary>
        /// The setter pops the notification it replaces; assigning null just removes the current
        /// one, and assigning the instance already held changes nothing.
        /// </summary>
        private ZoominNotification ErrorNotification
        {
            get { return _errorNotification; }
            set
            {
                if (ErrorNotification != value)
                {
                    if (_errorNotification != null)
                    {
                        _errorNotification.Pop();
                    }
                    _errorNotification = value;
                }
            }
        }

        private ZoominNotification OfflineModePermanentMessage
        {
            get { return _offlineModePermanentMessage; }
            set
            {
                if (OfflineModePermanentMessage != value)
                {
                    if (OfflineModePermanentMessage != null)
                    {
                        OfflineModePermanentMessage.Pop();
                    }
                    _offlineModePermanentMessage = value;
                }
            }
        }

        private ZoominNotification TrialModePermanentMessage
        {
            get { return _trialModePermanentMessage; }
            set
            {
                if (TrialModePermanentMessage != value)
                {
                    if (TrialModePermanentMessage != null)
                    {
                        TrialModePermanentMessage.Pop();
                    }
                    _trialModePermanentMessage = value;
                }
            }
        }

        /// <summary>
        /// Whole days to the license end, rounded up and never negative; for example, 2.1 days left
        /// gives 3, and an end date in the past gives 0.
        /// </summary>
        private int DaysLeftToLicense
        {
            get
            {
                return (int)Math.Max(0, Math.Ceiling((_addin.ZoominModel.License.EndDate - DateTime.UtcNow).TotalDays));
            }
        }

        /// <summary>
        /// The setter cancels whatever task is held before storing the new value, even when the new
        /// value is null.
        /// </summary>
        private ScheduledTask ScheduledTask
        {
            get { return _scheduledTask; }
            set
            {
                if (ScheduledTask != null)
                {
                    ScheduledTask.Cancel();
                }
                _scheduledTask = value;
            }
        }

        //Notifications
        private static class LicenseNotifications
        {
            /// <summary>
            /// Builds the notifications used above; every call returns a new instance, which the
            /// caller pushes.
            /// </summary>
            public static ZoominNotification CreateNotSignedIn(LicenseChecker licenseChecker, OperationResult.ResultCode rCode)
            {
                var signInDialog = new SignInDialog(true, licenseChecker, rCode);
                return DoCreateNotSignedIn(signInDialog);
            }

            public static ZoominNotification CreateNotSignedIn(LicenseChecker licenseChecker)
            {
                var signInDialog = new SignInDialog(true, licenseChecker);
                return DoCreateNotSignedIn(signInDialog);
            }

            /// <summary>
            /// Both CreateNotSignedIn overloads share this notification; they differ only in
            /// whether the sign-in dialog gets the result code.
            /// </summary>
            private static ZoominNotification DoCreateNotSignedIn(SignInDialog dialog)
            {
                return new ZoominNotification
                {
                    Style = ZoominNotificationStyle.Error,
                    Flags = ZoominNotificationFlag.BlockUI | ZoominNotificationFlag.ActionAutoExecute,
                    NotificationID = "NotSignedIn",
                    Text = Properties.Resources.Notification_NotSignedIn,
                    Action = new ZoominNotificationAction("Sign in or start your trial.", dialog)
                };
            }

            public static ZoominNotification CreateLicenseServerUnavailable()
            {
                return new ZoominNotification
                {
                    Style = ZoominNotificationStyle.Error,
                    Flags = ZoominNotificationFlag.BlockUI,
                    NotificationID = "LicenseServerUnavailable",
                    Text = "License Server Unavailable.",
                };
            }

            public static ZoominNotification CreateLicenseServerBroken(LicenseChecker licenseChecker)
            {
                return new ZoominNotification
                {
                    Style = ZoominNotificationStyle.Error,
                    Flags = ZoominNotificationFlag.BlockUI,
                    NotificationID = "PushLicenseServerBroken",
                    Text = Properties.Resources.Notification_Broken
                };
            }

            /// <summary>
            /// The only closable info-style notification here; daysLeft fills the resource's format
            /// placeholder.
            /// </summary>
            public static ZoominNotification CreateTrialWillExpire(int daysLeft)
            {
                return new ZoominNotification
                {
                    Style = ZoominNotificationStyle.Info,
                    Flags = ZoominNotificationFlag.CanClose,
                    NotificationID = "LicenseWillExpire",
                    Text = string.Format(Properties.Resources.Notification_LicenseWillExpire, daysLeft)
                };
            }

            public static ZoominNotification CreateLicenseExpired(LicenseChecker licenseChecker)
            {
                // The purchase dialog receives the checker, so its action can reach the checker
                // that raised it.
                var dialog = new PurchaseLicenseDialog(licenseChecker);
                return new ZoominNotification
                {
                    Style = ZoominNotificationStyle.Error,
                    Flags = ZoominNotificationFlag.BlockUI,
                    NotificationID = "LicenseExpired",
                    Text = Properties.Resources.Notification_LicenseExpired,
                    Action = new ZoominNotificationAction(Properties.Resources.Action_PurchaseZoominOrCheckAgain, dialog)
                };
            }

            /// <summary>
            /// Shows the fewer of the days left offline and the days left on the subscription. For
            /// example, 3.2 offline days and 10 subscription days round up to 4 and 10, so 4 is
            /// shown; a minimum of 1 or 0 uses the last-day text.
            /// </summary>
            public static ZoominNotification CreateOfflineMode()
            {
                var licenseDaysLeft = (int)Math.Max(0, Math.Ceiling((Globals.ThisAddIn.ZoominModel.License.OfflineLicenseEnd - DateTime.UtcNow).TotalDays));
                var subscriptionDaysLeft = (int)Math.Max(0, Math.Ceiling((Globals.ThisAddIn.ZoominModel.License.EndDate - DateTime.UtcNow).TotalDays));
                var minValue = Math.Min(licenseDaysLeft, subscriptionDaysLeft);
                var text = minValue >= 2 ? string.Format(Properties.Resources.PermanentMsg_OfflineMode, minValue) : Properties.Resources.PermanentMsg_OfflineModeLastDay;
                return new ZoominNotification
                {
                    NotificationID = "OfflineModePM",
                    Text = text
                };
            }

            /// <summary>
            /// The trial message is a permanent message with the day count formatted in.
            /// </summary>
            public static ZoominNotification CreateTrialMode(int daysLeft)
            {
                return new ZoominNotification
                {
                    NotificationID = "TrialModePM",
                    Text = string.Format(Properties.Resources.PermanentMsg_TrialMode, daysLeft)
                };
            }

            /// <summary>
            /// These debug commands push each notification with fixed sample values and no checker,
            /// so it can be viewed on its own.
            /// </summary>
            [DebugCommand]
            private static void DebugCommand_NotSignedIn()
            {
                CreateNotSignedIn(null).Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_NotSignedIn_InvalidMailAddress()
            {
                CreateNotSignedIn(null, OperationResult.ResultCode.InvalidMailAddress).Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_NotSignedIn_InvalidMailCredentials()
            {
                CreateNotSignedIn(null, OperationResult.ResultCode.InvalidUserOrPassword).Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_NotSignedIn_UserAlreadyExists()
            {
                CreateNotSignedIn(null, OperationResult.ResultCode.UserAlreadyExists).Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_LicenseExpired()
            {
                CreateLicenseExpired(null).Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_LicenseServerUnavailable()
            {
                CreateLicenseServerUnavailable().Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_LicenseServerBroken()
            {
                CreateLicenseServerBroken(null).Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_TrialWillExpire()
            {
                CreateTrialWillExpire(15).Push(ZoominNotificationType.Standard);
            }

            [DebugCommand]
            private static void DebugCommand_OfflineMode()
            {
                CreateOfflineMode().Push(ZoominNotificationType.PermanentMessage);
            }

            [DebugCommand]
            private static void DebugCommand_TrialMode()
            {
                CreateTrialMode(12).Push(ZoominNotificationType.PermanentMessage);
            }
        }
    }
}
