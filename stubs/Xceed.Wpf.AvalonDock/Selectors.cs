// Stand-in for the AvalonDock title template selector: holds the title font size type that 002 sets.
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Selectors
{
    public class AnchorableTitleDataTemplateSelector : DataTemplateSelector
    {
        public static int TitleFontSizeType { get; set; }
    }
}
