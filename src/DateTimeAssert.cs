#region Usings
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
#endregion

namespace Torvonix.Core.PageObjects
{
    /// <summary>
    /// Assert class that allows comparing of 2 Dates
    /// </summary>
    public static class DateTimeAssert
    {
        /// <summary>
        /// Asserts that both dates are the same.
        /// </summary>
        /// <param name="actualDate">Day to be compared</param>
        /// <param name="expectedDate">The expected day</param>
        /// <param name="maximumDelta">Optional maximum delta used for comparison</param>
        /// <param name="message">Optional message to display in case of an error</param>
        public static void AreEqual(DateTime? actualDate, DateTime? expectedDate, TimeSpan? maximumDelta = null, string message = null)
        {
            // Two nulls count as equal; a single null throws rather than failing the assertion.
            if (!expectedDate.HasValue && !actualDate.HasValue)
            {
                return;
            }
            else if (!expectedDate.HasValue)
            {
                throw new NullReferenceException("The expected date was null");
            }
            else if (!actualDate.HasValue)
            {
                throw new NullReferenceException("The actual date was null");
            }
            else if (!maximumDelta.HasValue)
            {
                // Without a delta, milliseconds are dropped, so 10:00:00.900 equals 10:00:00.100
                // but not 10:00:01.000.
                var truncatedDate = new DateTime(actualDate.Value.Year, actualDate.Value.Month, actualDate.Value.Day, actualDate.Value.Hour, actualDate.Value.Minute, actualDate.Value.Second, 0);
                var expectedNewDate = new DateTime(expectedDate.Value.Year, expectedDate.Value.Month, expectedDate.Value.Day, expectedDate.Value.Hour, expectedDate.Value.Minute, expectedDate.Value.Second, 0);
                if (!truncatedDate.Equals(expectedNewDate))
                {
                    Assert.Fail(message ?? $"Expected Date: {expectedDate}, Actual Date: {actualDate} (This comparision ignores the dates miliseconds)");
                    return;
                }
            }
            else
            {
                // With a delta, order does not matter; for example 10:00:05 against 10:00:00 gives
                // 5 seconds, passing for a delta of 5 seconds or more.
                var delta = Math.Abs((actualDate.Value - expectedDate.Value).TotalSeconds);

                if (delta > maximumDelta.Value.TotalSeconds)
                {
                    Assert.Fail(message ?? $"Expected Date: {expectedDate}, Actual Date: {actualDate} "
                        + $"Expected Delta: {maximumDelta}, Actual Delta in seconds: {delta}");
                }
            }
        }
    }
}
