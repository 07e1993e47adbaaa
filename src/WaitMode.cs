namespace Torvonix.Core.PageObjects
{
    /// <summary>
    /// This sets whether a page context waits for its elements before using them.
    /// </summary>
    public enum WaitMode
    {
        /// <summary>
        /// Always wait
        /// </summary>
        Always,

        /// <summary>
        /// No wait
        /// </summary>
        Never
    }
}
