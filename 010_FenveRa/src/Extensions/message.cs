namespace FenveRa.Extensions
{
    /// <summary>
    /// Window message numbers the watch objects switch on.
    /// </summary>
    internal static class message
    {
        public const int WM_SHOWWINDOW = 0x0018;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
    }
}
