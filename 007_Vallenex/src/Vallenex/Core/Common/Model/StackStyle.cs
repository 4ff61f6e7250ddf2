namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This enum defines the stack style.
    /// </summary>
    public enum StackStyle
    {
        /// <summary>
        /// The only member, value 0, so it is also default(StackStyle).
        /// </summary>
        Normal
    }
}
