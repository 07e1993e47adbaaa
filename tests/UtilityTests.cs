/*
 * Unit tests fix the behaviour of shared test utilities: DateTimeAssert's second-level and delta
 * comparisons and its null handling, JSONUtil reading embedded resources from a given assembly,
 * and the chart definitions that ChartRepresentationScenario builds. No test shares state with
 * another.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Torvonix.Core.PageObjects.Scenarios;

namespace Torvonix.Core.PageObjects.Tests
{
    [TestClass]
    public class UtilityTests
    {
        [TestMethod]
        public void DateTimeAssert_WithoutDelta_ComparesToTheSecond()
        {
            // Without a delta the comparison works on whole seconds. 10:00:00.900 and 10:00:00.100
            // fall in the same second and are equal, but 10:00:01 differs from 10:00:00.900
            // although only 100 ms apart.
            var date = new DateTime(2026, 12, 14, 10, 0, 0, 900);
            DateTimeAssert.AreEqual(date, new DateTime(2026, 12, 14, 10, 0, 0, 100));
            Assert.ThrowsExactly<AssertFailedException>(() => DateTimeAssert.AreEqual(date, new DateTime(2026, 12, 14, 10, 0, 1)));
        }

        [TestMethod]
        public void DateTimeAssert_WithDelta_PassesEitherWayRoundAndFailsPastIt()
        {
            var early = new DateTime(2026, 12, 14, 10, 0, 0);
            var late = early.AddSeconds(5);
            // The delta is inclusive and works in either argument order: a gap of exactly 5 s
            // passes with a 5 s delta, a 4 s delta fails, and the custom message shows up in the
            // failure text.
            DateTimeAssert.AreEqual(late, early, TimeSpan.FromSeconds(5));
            DateTimeAssert.AreEqual(early, late, TimeSpan.FromSeconds(5));
            var failure = Assert.ThrowsExactly<AssertFailedException>(() => DateTimeAssert.AreEqual(early, late, TimeSpan.FromSeconds(4), "too far"));
            StringAssert.Contains(failure.Message, "too far");
        }

        [TestMethod]
        public void DateTimeAssert_Nulls_TwoAreEqualOneThrows()
        {
            DateTimeAssert.AreEqual(null, null);
            // Two nulls count as equal, but a null on only one side is expected to raise
            // NullReferenceException rather than an assertion failure.
            Assert.ThrowsExactly<NullReferenceException>(() => DateTimeAssert.AreEqual(DateTime.Now, null));
            Assert.ThrowsExactly<NullReferenceException>(() => DateTimeAssert.AreEqual(null, DateTime.Now));
        }

        [TestMethod]
        public void JSONUtil_ReadsEmbeddedResourceAndThrowsForMissingOne()
        {
            var assembly = typeof(UtilityTests).Assembly;
            StringAssert.Contains(JSONUtil.GetJSONAsText("data.json", assembly), "\"mock\"");
            // The resource is found by file name inside the passed assembly, and an unknown name
            // is expected to throw ArgumentNullException.
            Assert.ThrowsExactly<ArgumentNullException>(() => JSONUtil.GetJSONAsText("missing.json", assembly));
        }

        [TestMethod]
        public void ChartRepresentationScenario_GetAllCharts_ListsTheFourDefinitions()
        {
            var charts = ChartRepresentationScenario.GetAllCharts();

            CollectionAssert.AreEqual(new[] { ChartType.Series, ChartType.Single, ChartType.Timeline, ChartType.Series }, charts.Select(c => c.Type).ToArray());
            StringAssert.EndsWith(charts[0].Path, "dataSeriesWidget/dataSeriesWidget");
            // The second definition, the Single chart, holds 12 representations, including both
            // circle variants.
            CollectionAssert.AreEqual(new[] { 5, 12, 1, 1 }, charts.Select(c => c.Representations.Count).ToArray());
            var halfCircle = charts[1].Representations.Single(r => r.Name == "Half Circle");
            Assert.AreEqual(ChartRepresentationType.HalfCircle, halfCircle.Type);
            Assert.AreEqual("9", halfCircle.Id);
            Assert.AreEqual(ChartRepresentationType.FullCircle, charts[1].Representations.Single(r => r.Name == "Full Circle").Type);
            // Each call returns a new list instance.
            Assert.AreNotSame(charts, ChartRepresentationScenario.GetAllCharts());
        }
    }
}
