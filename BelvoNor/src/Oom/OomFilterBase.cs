/*
 * Filters render themselves as query text. GetFilterString returns the DASL form for DASL and an
 * empty string for any other language.
 */
namespace BelvoNor.Oom
{
    public abstract class OomFilterBase
    {
        public abstract string GetFilterStringDASL();
        public string GetFilterString(OomQueryLanguage language)
        {
            switch(language)
            {
                case OomQueryLanguage.DASL:
                    return GetFilterStringDASL();
            }
            return string.Empty;
        }
    }
}
