using Puzzle.Predefine.Enum.Menu;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Puzzle.Predefine.Domains.Menu
{
    /// <summary>
    /// What a module registers for one widget in a menu (IMenuManager.UpdateMenuItem): its menu
    /// place, the view type the host builds (RegionType), and the window the host opens it in.
    /// </summary>
    public class MenuContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>A copy of this context with the same settings.</summary>
        public MenuContext GetClone()
        {
            return (MenuContext)MemberwiseClone();
        }

        public string RegionName { get; set; }

        /// <summary>Widgets of one group share one window as tabs.</summary>
        public string RegionTypeGroup { get; set; }

        /// <summary>Builds the views of a window itself (argument: how many); null lets the host build RegionType.</summary>
        public Func<int, List<FrameworkElement>> ResolveAction { get; set; }

        public bool IsToolWindow { get; set; }

        /// <summary>The widget is in the user's favourites list (the container's widget menu).</summary>
        public bool IsFavorite { get; set; }

        public int MinTabCount { get; set; }

        public bool EnableFilterAccount { get; set; }

        /// <summary>Symbol picker options the host sends to the picker in the widget's window.</summary>
        public bool EnableSymbolPickerMerge { get; set; }

        public bool CheckSymbolPickerMerge { get; set; }

        public bool SymbolPickerMergeUsePortfolio { get; set; }

        public bool SymbolPickerFilterByTradableTime { get; set; }

        public string WindowTitle { get; set; }

        public MenuGroup Group { get; set; }

        public MenuGroupItems WidgetType { get; set; }

        public int MenuGroupItemIndex { get; set; }

        /// <summary>Matched against the first field of the widget_menu.txt entries.</summary>
        public string ControlName { get; set; }

        public Type RegionType { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double MinWidth { get; set; }

        public double MinHeight { get; set; }

        public bool SingleInstance { get; set; }

        public bool EnableMaximize { get; set; } = true;

        public bool Topmost { get; set; }

        public bool AutoHideTitle { get; set; }

        /// <summary>Region names of the title and mask content the host adds to the widget's window.</summary>
        public string MdiChildTitleRegionType { get; set; }

        public string MdiChildMaskRegionType { get; set; }
    }

    /// <summary>
    /// One module load as the module manager reported it.
    /// </summary>
    public class ModuleLoadedStatus
    {
        public string ModuleName { get; set; }

        public string ModuleType { get; set; }

        public string ModuleFile { get; set; }

        public string ModuleStatus { get; set; }

        public List<string> DependsOn { get; set; } = new List<string>();

        public bool IsErrorHandled { get; set; }

        public string ErrorMsg { get; set; }
    }
}
