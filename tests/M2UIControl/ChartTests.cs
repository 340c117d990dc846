/*
 * Tests private members of the chart pane view model through reflection. Each test makes a pane
 * without running its constructor, fills in only the private fields it needs, and invokes private
 * methods by name. The tests cover values measured against a line's datum, percent text, the first
 * slot of a series with a real value, and moving a line's status entry to a new position.
 */
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.ViewModels;
using SciChart.Charting.Model.DataSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace Tests.M2UIControl
{
    public class ChartTests
    {
        /// <summary>
        /// Both helpers look up non-public instance members only. A name that is public, static or
        /// misspelt makes GetField or GetMethod return null, and the test then fails with a
        /// NullReferenceException rather than an assertion.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // A pane built without its constructor (which needs WPF types), holding only what the
        // tested methods read.
        private static TechnicalChartViewModel Pane(params (string Field, object Value)[] fields)
        {
            var pane = (TechnicalChartViewModel)RuntimeHelpers.GetUninitializedObject(typeof(TechnicalChartViewModel));
            // Each tuple names one private field and its value. Fields that are not listed keep
            // their default of null or zero.
            foreach (var (field, value) in fields)
                typeof(TechnicalChartViewModel).GetField(field, Private).SetValue(pane, value);
            return pane;
        }

        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Private).Invoke(target, args);

        /// <summary>
        /// The rows fix the arithmetic. In Percentage mode, 100 to 105 gives 5. From -50 to -40
        /// gives +20, so the sign follows the direction of the move and not the datum's sign.
        /// Changed mode gives the plain difference, 97.5 - 100 = -2.5. A datum of 0 or of 1 yields
        /// NaN.
        /// </summary>
        [Theory]
        [InlineData(100, 105, ChartMode.Percentage, 5)]
        [InlineData(-50, -40, ChartMode.Percentage, 20)]
        [InlineData(100, 97.5, ChartMode.Changed, -2.5)]
        [InlineData(0, 5, ChartMode.Percentage, double.NaN)]
        [InlineData(1, 5, ChartMode.Percentage, double.NaN)]
        public void CalculateModeMeasuresFromTheDatum(double datum, double value, ChartMode mode, double expected)
        {
            // The datum map is keyed by line name, and "A" is also the name passed to
            // CalculateMode.
            var pane = Pane(("m_mapDatumValueByName", new Dictionary<string, double> { ["A"] = datum }));
            Assert.Equal(expected, (double)Call(pane, "CalculateMode", "A", value, mode));
        }

        [Fact]
        public void PercentValuesCarryASign()
        {
            Assert.Equal("5%", Call(Pane(), "ConvertValueToString", 5.0, ChartMode.Percentage));
        }

        [Fact]
        public void StartIndexIsTheFirstRealSlot()
        {
            var series = new XyDataSeries<DateTime, double>();
            // The two leading points hold NaN, so index 2 is the first point with a real value.
            series.Append(new[] { new DateTime(1979, 12, 30), new DateTime(1979, 12, 31), new DateTime(2024, 1, 2) }, new[] { double.NaN, double.NaN, 1.0 });
            Assert.Equal(2, Call(Pane(), "GetStartIndex", series));
        }

        [Fact]
        public void LineMovesToTheLastPosition()
        {
            // The line view models are also built uninitialized, because only their identity and
            // order are checked.
            var lines = new[] { "a", "b", "c" }.ToDictionary(n => n, n => (ChartLineControlViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ChartLineControlViewModel)));
            var pane = Pane(("m_objModel", new TechnicalChart()), ("m_mapLineStatusByName", lines));
            pane.LineStatusItem = new ObservableCollection<ChartLineControlViewModel>(lines.Values);
            // Target 5 lies past the last index, 2. The expected order shows that such a target
            // moves "a" to the end.
            Call(pane, "ChangeLineIndex", "a", 5);
            Assert.Equal(new[] { lines["b"], lines["c"], lines["a"] }, pane.LineStatusItem);
        }
    }
}
