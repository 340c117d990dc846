/*
 * Plain auto-properties with no logic of their own, holding one chart pane's sizes, visibility
 * switches, axis label providers, modes and auto-range settings, along with its series,
 * annotations and line status items.
 */
using M2UIControl.ViewModels;
using M2UIControl.Views;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System.Collections.ObjectModel;
using M2UIControl.Enums;

namespace M2UIControl.Models
{
    /// <summary>
    /// Values of one chart pane, kept for TechnicalChartViewModel.
    /// </summary>
    public class TechnicalChart
    {
        public string ChartName { get; set; }
        public string SyncedSciChartKey { get; set; }
        public double Height { get; set; }
        public double OverviewHeight { get; set; }
        public bool IsLoading { get; set; }
        public bool IsVisible { get; set; }
        public bool IsShowXAxis { get; set; }
        public bool IsShowAddNewLineButton { get; set; }
        public bool IsShowDeleteChartButton { get; set; }
        public bool IsShowPrimaryYAxis { get; set; }
        public bool IsShowSecondaryYAxis { get; set; }
        /// <summary>
        /// Holds the owning TimelineChartView itself, whatever the property's name suggests.
        /// </summary>
        public TimelineChartView MainViewModel { get; set; }
        /// <summary>
        /// None of these collections has an initializer, so each stays null until assigned.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; set; }
        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations { get; set; }
        public ObservableCollection<ChartLineControlViewModel> LineStatusItem { get; set; }
        /// <summary>
        /// The primary and secondary y-axes each get their own provider. A YAxisLabelProvider fits
        /// either, since its type is LabelProviderBase.
        /// </summary>
        public LabelProviderBase PrimaryYAxisLabelProvider { get; set; }
        public LabelProviderBase SecondaryYAxisLabelProvider { get; set; }
        public ChartDataObject SeriesData { get; set; }
        public ChartMode PrimaryAxisChartMode { get; set; }
        public ChartMode SecondaryAxisChartMode { get; set; }
        public AutoRange PrimaryAutoRange { get; set; }
        public AutoRange SecondaryAutoRange { get; set; }
    }
}
