/*
 * Declares three service results: Available, Unavailable and Broken.
 */
namespace BelvoNor.Oom
{
    public enum ServiceResult
    {
        Available,
        Unavailable,
        Broken
    }
}
