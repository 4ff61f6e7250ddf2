/*
 * Declares the query-language enumeration, whose only value is DASL (0).
 */
namespace BelvoNor.Oom
{
    public enum OomQueryLanguage
    {
        DASL
    }
}
