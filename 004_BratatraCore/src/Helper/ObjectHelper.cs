namespace Bratatra.Core.Helper
{
    public static class ObjectHelper
    {
        public static void NOOP(object obj)
        {
            /*No OPeration*/
        }
    }
}
