namespace Vallenex.Core.Common.Model
{
    /// <summary>
    /// This entity defines the stack filter status, i.e. if a stack is filtered by sender
    /// </summary>
    public enum StackFilterSender
    {
        /// <summary>
        /// Nothing to transfer over
        /// </summary>
        NoSender = 0,

        /// <summary>
        /// Only a single sender should be transferred.
        /// </summary>
        SingleSender = 1,

        /// <summary>
        /// Only multiple senders should be transferred.
        /// </summary>
        MultiSender = 2
    }
}
