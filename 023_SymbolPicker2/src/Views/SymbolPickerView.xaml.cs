using SymbolPicker2.ViewModels;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SymbolPicker2.Views
{
    /// <summary>
    /// The call and put grids of SymbolPickerViewModel, a column per month and a row per strike,
    /// with the strikes between them. The view model follows the quotes while the view is loaded.
    /// </summary>
    public partial class SymbolPickerView : UserControl
    {
        /// <summary>The months shown, in column order.</summary>
        public List<string> list_month = new List<string>();

        private readonly SymbolPickerViewModel vm;

        public SymbolPickerView()
        {
            vm = new SymbolPickerViewModel();
            vm.view = this;
            DataContext = vm;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            vm.SetService();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            vm.UnSetService();
            vm.UnUsbUnderlyingF();
        }

        /// <summary>Scrolls the strike row at index to the fourth row from the top (rows are 25 high).</summary>
        public void ScrollContent(int index)
        {
            int adjusted = index - 3;
            if (adjusted < 0)
                return;
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                scrollViewer.ScrollToVerticalOffset(25 * adjusted);
            }));
        }
    }
}
