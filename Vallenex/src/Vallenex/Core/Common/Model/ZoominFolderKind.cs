namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// Represents the different kind of folders managed by Zoomin.
    /// </summary>
    public enum ZoominFolderKind
    {
        /// <summary>
        /// Folder type cannot be determined
        /// </summary>
        Unknown,
        /// <summary>
        /// Folder containing recieved emails (inbox, priority, think, done)
        /// </summary>
        Inbox,
        /// <summary>
        /// Folder that can be set by user to receive mails (in or out Zoomin flow)
        /// </summary>
        User,
        /// <summary>
        /// Cannot use in Zoomin flow, backup, sent and archive box, ...
        /// </summary>
        Other,

        Undefined = Unknown,
        EmailInbox = Inbox,
        Custom = User,
        EmailOther = Other,
        /// <summary>
        /// Search folder
        /// </summary>
        SearchFolder
    }
}
