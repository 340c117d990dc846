// Stand-in for SciChart's themes (SciChart.Charting.Themes): named sets of chart colours that the
// views adjust and apply to a surface; nothing is drawn with them.
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;

namespace SciChart.Charting.Themes
{
    public interface IThemeProvider
    {
        Brush SciChartBackground { get; set; }
        Brush GridBackgroundBrush { get; set; }
        Brush GridBorderBrush { get; set; }
    }

    public class ThemeColorProvider : IThemeProvider
    {
        public Brush SciChartBackground { get; set; }
        public Brush GridBackgroundBrush { get; set; }
        public Brush GridBorderBrush { get; set; }
    }

    public static class ThemeManager
    {
        private static readonly ConcurrentDictionary<string, IThemeProvider> themes = new ConcurrentDictionary<string, IThemeProvider>();

        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached(
            "Theme", typeof(string), typeof(ThemeManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static void SetTheme(DependencyObject element, string themeName) => element.SetValue(ThemeProperty, themeName);

        /// <summary>The colours of the named theme; a name first asked for starts with none set.</summary>
        public static IThemeProvider GetThemeProvider(string themeName) => themes.GetOrAdd(themeName, _ => new ThemeColorProvider());
    }
}
