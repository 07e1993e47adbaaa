namespace Torvonix.Core.PageObjects.Scenarios
{
    /// <summary>
    /// Chart value type
    /// </summary>
    public enum ChartValueType
    {
        /// <summary>
        /// Number value type
        /// </summary>
        Number,
        /// <summary>
        /// String value type
        /// </summary>
        String,
        /// <summary>
        /// Any type
        /// </summary>
        Any,
    }
}
