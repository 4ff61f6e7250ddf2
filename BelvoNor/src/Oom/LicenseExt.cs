/*
 * Treats every license type except Invalid as valid.
 */
using BelvoNor.LicenseService;

namespace BelvoNor.Oom
{
    public static class LicenseExt
    {
        public static bool IsValid(this LicenseType type)
        {
            return type != LicenseType.Invalid;
        }
    }
}
