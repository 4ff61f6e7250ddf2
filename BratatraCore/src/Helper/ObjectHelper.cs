/*
 * Extension method that accepts any object and does nothing; catch blocks pass their exceptions
 * here.
 */
namespace Bratatra.Core.Helper
{
    public static class ObjectHelper
    {
        public static void NOOP(this object obj)
        {
            /*No OPeration*/
        }
    }
}
