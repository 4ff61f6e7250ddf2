using System;
using BelvoNor.Oom;

namespace BelvoNor.Model
{
    /// <summary>
    /// Root of the add-in's model: the accounts, the active one, the explorers, the licence and the
    /// notifications.
    /// </summary>
    public class ZoominModel : ZoominModelObject
    {
        private ZoominAccountCollection _accounts;
        private ZoominExplorerCollection _explorers;
        private ZoominAccount _active;
        private ZoominLicense _license;
        private ZoominNotificationManager _notifications;

        public ZoominModel(ThisAddIn addin)
        {
        }

        public event EventHandler UIBlockedChanged;

        public ZoominAccountCollection Accounts
        {
            get { return _accounts ?? (_accounts = new ZoominAccountCollection()); }
        }

        public ZoominExplorerCollection Explorers
        {
            get { return _explorers ?? (_explorers = new ZoominExplorerCollection()); }
        }

        public ZoominAccount ActiveAccount
        {
            get { return _active; }
            set
            {
                if (_active == value)
                    return;
                _active = value;
                RaisePropertyChanged(() => ActiveAccount);
            }
        }

        public ZoominLicense License
        {
            get { return _license ?? (_license = new ZoominLicense()); }
        }

        public ZoominNotificationManager NotificationManager
        {
            get
            {
                if (_notifications == null)
                {
                    _notifications = new ZoominNotificationManager();
                    _notifications.UIBlockedChanged += (s, e) =>
                    {
                        RaisePropertyChanged(() => IsUIBlocked);
                        if (UIBlockedChanged != null)
                            UIBlockedChanged(this, EventArgs.Empty);
                    };
                }
                return _notifications;
            }
        }

        public bool IsUIBlocked
        {
            get { return NotificationManager.IsUIBlocked; }
        }

        public bool AddEMail(ZoominMail email, ZoominAccount account)
        {
            return account.InternalAddEMail(email);
        }

        /// <summary>
        /// Selects the account remembered from the last session when it is still compatible, else
        /// the first compatible one. With none, or with several and none remembered, the user is
        /// told. chosen is false when no account could be selected.
        /// </summary>
        public ZoominAccount ChooseZoominAccount(out bool chosen)
        {
            chosen = false;

            ZoominAccount account = Accounts.TryGetValue(ZoominSettings.ZoominAccountID ?? string.Empty);
            if (account != null && !account.IsZoominCompatible)
                account = null;

            if (account == null)
            {
                int count = Accounts.CountCompatibleZoominAccounts(out account);
                if (count == 0)
                {
                    new ZoominNotification
                    {
                        NotificationID = "NoCompatibleAccount",
                        Style = ZoominNotificationStyle.Error,
                        Text = Properties.Resources.Account_NoCompatibleAccountFoundText
                    }.Push(ZoominNotificationType.Standard);
                    return null;
                }
                if (count > 1)
                {
                    new ZoominNotification
                    {
                        NotificationID = "MultipleExchangeAccounts",
                        Style = ZoominNotificationStyle.Info,
                        Flags = ZoominNotificationFlag.CanClose,
                        Text = Properties.Resources.Account_MultipleExchangeAccountFoundText
                    }.Push(ZoominNotificationType.Standard);
                }
            }

            chosen = OomAccounts.SelectVallenexAccount(account);
            return account;
        }
    }
}
