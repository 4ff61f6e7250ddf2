/*
 * Declares Outlook versions, with Unknown as 0 and 2003 through 2013 following.
 */
namespace BelvoNor.Oom
{
    public enum OutlookVersion
    {
        Unknown,
        Outlook2003,
        Outlook2007,
        Outlook2010,
        Outlook2013
    }
}
