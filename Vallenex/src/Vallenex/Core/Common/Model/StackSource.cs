namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This entity defines the source of the stack
    /// </summary>
    public enum StackSource
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,

        /// <summary>
        /// The stack template was part of the bootstrap config
        /// </summary>
        Bootstrap,

        /// <summary>
        /// The stack template is suggested
        /// </summary>
        Suggested,

        /// <summary>
        /// The stack template is based on a user action
        /// </summary>
        Custom,

        None = Unknown,
        BootStrap = Bootstrap,
        Suggest = Suggested
    }
}
