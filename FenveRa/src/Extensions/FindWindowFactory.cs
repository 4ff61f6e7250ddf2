using System;

namespace FenveRa.Extensions
{
    /// <summary>
    /// Creates the finder for an item type; the host-specific factory is set as Singleton at
    /// start-up.
    /// </summary>
    internal abstract class FindWindowFactory
    {
        private static FindWindowFactory singleton;

        public static FindWindowFactory Singleton
        {
            get { return singleton; }
            set { singleton = value; }
        }

        public static void DisposeSingleton()
        {
            singleton = null;
        }

        protected abstract FindWindowObject DoCreateFindWindowObject(ObdelixItemType itemType);

        /// <summary>
        /// Null when no factory is set.
        /// </summary>
        public static FindWindowObject CreateFindWindowObject(ObdelixItemType itemType)
        {
            return singleton == null ? null : singleton.DoCreateFindWindowObject(itemType);
        }

        public static IntPtr Find(ObdelixItemType itemType, IntPtr hostHandle, FindWindowCondition condition)
        {
            using (FindWindowObject finder = CreateFindWindowObject(itemType))
            {
                return finder == null ? IntPtr.Zero : finder.Find(hostHandle, condition);
            }
        }
    }

    /// <summary>
    /// Maps the inspector item types, the to-do bar, the task pane and the Word envelope bar to
    /// their finders; other inspector kinds use the default inspector finder.
    /// </summary>
    internal class FindOutlookWindowFactory : FindWindowFactory
    {
        protected override FindWindowObject DoCreateFindWindowObject(ObdelixItemType itemType)
        {
            FenveRaManager manager = FenveRaManager.Singleton;
            OBDELIXHostVersion version = (OBDELIXHostVersion)manager.OutlookVersion;
            bool social = manager.SocialConnectorAddinConnected;
            switch (itemType)
            {
                case ObdelixItemType.OlMailInspector: return new MailInspectorFinder(version, social);
                case ObdelixItemType.OlWordMailInspector: return new WordMailInspectorFinder(version, social);
                case ObdelixItemType.OlAppointmentInspector:
                case ObdelixItemType.OlMeetingInspector: return new AppointmentInspectorFinder(version, social);
                case ObdelixItemType.OlContactInspector: return new ContactInspectorFinder(version, social);
                case ObdelixItemType.OlJournalInspector: return new JournalInspectorFinder(version, social);
                case ObdelixItemType.OlTaskInspector: return new TaskInspectorFinder(version, social);
                case ObdelixItemType.OlDistributionListInspector: return new DistributionListInspectorFinder(version, social);
                case ObdelixItemType.OlEnvelopeCommandBarForWordInspectorPreviwControl: return new EnvelopeCommandBarForWordInspectorPreviwControlFinder(version, social);
                case ObdelixItemType.OlTodoBar: return new ToDoBarFinder(version);
                case ObdelixItemType.OfficeTaskPane: return new OfficeTaskPaneFinder(version);
                default: return new DefaultInspectorFinder(version, social);
            }
        }
    }
}
