 
/*
 * Holds the fixed display names of the program's own stores. They are compile-time constants, so
 * callers compile the text in.
 */
namespace Vallenex.Business.Mail
{
    public class FolderName
    {
        public const string StackStore                  = "Vallenex Stacks";
        public const string QuickRepliesStore           = "Vallenex Quick Replies";
        public const string ManageQuickRepliesStore     = "Manage Vallenex Quick Replies";
        public const string VallenexSettingsStore         = "Vallenex Settings";
    }
}
