/*
 * Declares three search states: in progress, completed and aborted.
 */
namespace BelvoNor.Oom
{
    public enum OomSearchStatus
    {
        InProgress,
        Completed,
        Aborted
    }
}
