using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BelvoNor.Model
{
    /// <summary>
    /// A message for the notification bar. Push hands it to the model's notification manager, Pop
    /// takes it back.
    /// </summary>
    public class ZoominNotification : ZoominModelObject
    {
        public ZoominNotification()
        {
            AutoCloseSpan = ZoominSettings.NotificationAutoCloseSpan;
        }

        public string NotificationID { get; set; }
        public ZoominNotificationStyle Style { get; set; }
        public ZoominNotificationFlag Flags { get; set; }
        public string Text { get; set; }
        public ZoominNotificationAction Action { get; set; }
        public TimeSpan AutoCloseSpan { get; set; }

        public void Push(ZoominNotificationType type)
        {
            if (Globals.AddinEnabled)
                Globals.ThisAddIn.ZoominModel.NotificationManager.Push(this, type);
        }

        public void Pop()
        {
            if (Globals.AddinEnabled)
                Globals.ThisAddIn.ZoominModel.NotificationManager.Pop(this);
        }

        public static ZoominNotification MovedToDoneBox(int count)
        {
            return Moved("MovedToDoneBox", "Done", count);
        }

        public static ZoominNotification MovedToThinkBox(int count)
        {
            return Moved("MovedToThinkBox", "Think", count);
        }

        public static ZoominNotification MovedToPriorityBox(int count)
        {
            return Moved("MovedToPriorityBox", "Priority", count);
        }

        private static ZoominNotification Moved(string id, string box, int count)
        {
            return new ZoominNotification
            {
                NotificationID = id,
                Style = ZoominNotificationStyle.Info,
                Flags = ZoominNotificationFlag.CanClose | ZoominNotificationFlag.AutoClose,
                Text = string.Format(count == 1 ? "1 email moved to the {1} box." : "{0} emails moved to the {1} box.", count, box)
            };
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", NotificationID, Text);
        }
    }

    /// <summary>
    /// What a notification offers: a visual shown in a popup, or a delegate to run.
    /// </summary>
    public class ZoominNotificationAction
    {
        // Kept as object, so that a notification can be made where WPF is not loaded.
        private readonly object _visual;

        public ZoominNotificationAction(string text, object visual)
        {
            Text = text;
            _visual = visual;
        }

        public ZoominNotificationAction(string text, VallenexNotificationActionDelegate action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; private set; }
        public Visual Visual { get { return _visual as Visual; } }
        public VallenexNotificationActionDelegate Action { get; private set; }
    }

    /// <summary>
    /// Pushed notifications: Current is the latest standard one, else the latest permanent message.
    /// A notification pushed again with the same NotificationID replaces the earlier one. The UI
    /// is blocked while a pushed notification carries BlockUI.
    /// </summary>
    public class ZoominNotificationManager : ZoominModelObject
    {
        private readonly List<ZoominNotification> _standard = new List<ZoominNotification>();
        private readonly List<ZoominNotification> _permanent = new List<ZoominNotification>();
        private ZoominNotification _current;

        public event EventHandler UIBlockedChanged;

        public ZoominNotification Current
        {
            get { return _current; }
            private set
            {
                if (_current == value)
                    return;
                _current = value;
                RaisePropertyChanged(() => Current);
            }
        }

        public bool IsUIBlocked
        {
            get { return _standard.Concat(_permanent).Any(n => n.Flags.HasFlag(ZoominNotificationFlag.BlockUI)); }
        }

        public void Push(ZoominNotification notification, ZoominNotificationType type)
        {
            Update(() =>
            {
                Remove(notification, true);
                (type == ZoominNotificationType.PermanentMessage ? _permanent : _standard).Add(notification);
            });
        }

        public void Pop(ZoominNotification notification)
        {
            Update(() => Remove(notification, false));
        }

        private void Remove(ZoominNotification notification, bool sameId)
        {
            Predicate<ZoominNotification> same = n => n == notification || (sameId && n.NotificationID != null && n.NotificationID == notification.NotificationID);
            _standard.RemoveAll(same);
            _permanent.RemoveAll(same);
        }

        private void Update(Action change)
        {
            bool blocked = IsUIBlocked;
            change();
            Current = _standard.LastOrDefault() ?? _permanent.LastOrDefault();
            if (blocked != IsUIBlocked && UIBlockedChanged != null)
                UIBlockedChanged(this, EventArgs.Empty);
        }
    }
}
