/*
 * Declares two search event codes: Launched (0) and Completed (1).
 */
namespace BelvoNor.Oom
{
    public enum OomSearchEventCode
    {
        Launched,
        Completed
    }
}
