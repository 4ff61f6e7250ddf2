namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This enum defines the stack style.
    /// </summary>
    public enum StackStyle
    {
        /// <summary>
        /// Value 0, so it is also default(StackStyle).
        /// </summary>
        Normal,

        Accordion,
        DefaultStyleFlags = Normal
    }
}
