/*
 * Declares two notification kinds: Standard (0) and PermanentMessage (1).
 */
namespace BelvoNor.Model
{
    public enum ZoominNotificationType
    {
        Standard,
        PermanentMessage
    }
}
