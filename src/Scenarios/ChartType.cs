namespace Torvonix.Core.PageObjects.Scenarios
{
    /// <summary>
    /// Chart type
    /// </summary>
    public enum ChartType
    {
        /// <summary>
        /// Single
        /// </summary>
        Single,
        /// <summary>
        /// Series
        /// </summary>
        Series,
        /// <summary>
        /// Timeline
        /// </summary>
        Timeline,

    }
}
