/*
 * Declares three notification style values, numbered 0 for Info to 2 for Error.
 */
namespace BelvoNor.Model
{
    public enum ZoominNotificationStyle
    {
        Info,
        Warning,
        Error
    }
}
