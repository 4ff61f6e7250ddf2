namespace Vallenex.Core.Common.Helper
{
    public static class ObjectHelper
    {
        public static void NOOP(object obj)
        {
            /*No OPeration*/
        }
    }
}
