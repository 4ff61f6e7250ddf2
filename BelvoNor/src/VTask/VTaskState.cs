/*
 * Declares five task states, from Created (0) to Aborted (4).
 */
namespace BelvoNor.VTask
{
    public enum VTaskState
    {
        Created,
        Scheduled,
        Running,
        Completed,
        Aborted
    }
}
