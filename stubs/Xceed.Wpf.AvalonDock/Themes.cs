// Stand-in for AvalonDock's themes: the dark and light themes 013 picks, as the manager's colours.
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Themes
{
    public abstract class Theme
    {
        internal abstract Color BackgroundColor { get; }

        internal abstract Color ForegroundColor { get; }
    }

    public class ExpressionDarkTheme : Theme
    {
        /// <summary>
        /// The colours are fixed values in this stub. AvalonDock's themes supply a resource
        /// dictionary URI instead.
        /// </summary>
        internal override Color BackgroundColor { get { return Color.FromRgb(0x2D, 0x2D, 0x30); } }

        internal override Color ForegroundColor { get { return Colors.WhiteSmoke; } }
    }

    public class ExpressionLightTheme : Theme
    {
        internal override Color BackgroundColor { get { return Colors.WhiteSmoke; } }

        internal override Color ForegroundColor { get { return Colors.Black; } }
    }
}
