namespace Torvonix.Core.PageObjects.Scenarios
{
    /// <summary>
    /// Chart representation type
    /// </summary>
    public enum ChartRepresentationType
    {
        /// <summary>
        /// Number
        /// </summary>
        Number,
        /// <summary>
        /// Delta
        /// </summary>
        Delta,
        /// <summary>
        /// Number/Delta
        /// </summary>
        NumberDelta,
        /// <summary>
        /// Delta arrow
        /// </summary>
        DeltaArrow,
        /// <summary>
        /// Half circle
        /// </summary>
        HalfCircle,
        /// <summary>
        /// Full circle
        /// </summary>
        FullCircle,
        /// <summary>
        /// Progress bar
        /// </summary>
        ProgressBar,
        /// <summary>
        /// Vertical bar
        /// </summary>
        VerticalBar,
        /// <summary>
        /// Radial gauge
        /// </summary>
        RadialGauge,
        /// <summary>
        /// Linear gauge
        /// </summary>
        LinearGauge,
        /// <summary>
        /// Bullet gauge
        /// </summary>
        BulletGauge,
        /// <summary>
        /// Thermometer
        /// </summary>
        Thermometer,
        /// <summary>
        /// Columns series
        /// </summary>
        ColumnsSeries,
        /// <summary>
        /// Area series
        /// </summary>
        AreaSeries,
        /// <summary>
        /// Line series
        /// </summary>
        LineSeries,
        /// <summary>
        /// Donut
        /// </summary>
        Donut,
        /// <summary>
        /// List
        /// </summary>
        List,
        /// <summary>
        /// Tree map
        /// </summary>
        TreeMap,
        /// <summary>
        /// Time line
        /// </summary>
        TimeLine,
    }
}
