namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// Values are const and get copied into calling assemblies, so changing one needs those
    /// rebuilt. Every name starts with "Zoomin", the MailSearchFolder value.
    /// </summary>
    public static class ZoominFolderNames
    {
        /// <summary>
        /// Folder where email are stored (Inbox for exchance)
        /// Great simplification, thats just one inbox
        /// </summary>
        public const string ZoominCentralFolder = "Zoomin Central";

        /// <summary>
        /// This is the name of the stack folder ... 
        /// </summary>
        public const string StacksFolder = "Zoomin Stacks";

        /// <summary>
        /// This is the name of the settings folder ... 
        /// </summary>
        public const string SettingsFolder = "Zoomin Settings";

        /// <summary>
        /// Defines the zoomin new mail search folder name
        /// </summary>
        public const string NewMailSearchFolder = "Zoomin New Mails";

        /// <summary>
        /// Defines the zoomin mail search folder name
        /// </summary>
        public const string MailSearchFolder = "Zoomin";
    }
}
