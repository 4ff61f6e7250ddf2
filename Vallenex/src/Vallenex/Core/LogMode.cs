namespace Vallenex.Core
{
    /// <summary>
    /// How a TimeLogger reports: as ordinary information, or as a performance measure.
    /// </summary>
    public enum LogMode
    {
        Normal,
        PerformanceMonitor
    }
}
