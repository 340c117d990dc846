/*
 * Code-behind for a stocks class picker hosted either as an MDI child or inside a separate
 * product-selector window. The constructor stores the event-platform factory and reads the
 * XAML-created view model from DataContext into both the base `viewModel` field and the typed
 * `_viewModel` field. OK and Apply publish the current selection on the class-type-info channel
 * with the view model's `IsMerge` flag. OK then closes the child and hides the search mask, while
 * Cancel only closes.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using System.Windows;
using System.Windows.Controls;
using SymbolPicker.ViewModels;
namespace SymbolPicker.Views
{
    /// <summary>
    /// Interaction logic for StocksClassTypeInfoPickerView.xaml
    /// </summary>
    public partial class StocksClassTypeInfoPickerView : BaseUserControl
    {
        StocksClassTypeInfoPickerViewModel _viewModel;
        public StocksClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;

            viewModel = DataContext as StocksClassTypeInfoPickerViewModel;
            _viewModel = DataContext as StocksClassTypeInfoPickerViewModel;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // In product-selector window mode, OK closes the hosting window without publishing the
            // selection.
            if (viewModel.ProductSelectorWindowMode)
            {
                Window.GetWindow(this).Close();
                return;
            }
            var selectedSymbolInfos = viewModel.GetSelected();
            if (selectedSymbolInfos != null)
            {
                FireSymbolSelectedEvent(selectedSymbolInfos, EventPlatformChannelEnum.ChannelByClassTypeInfo, _viewModel.IsMerge);
            }
            MdiChildClose(false);
            mdiWindow.HideSearchMask();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ProductSelectorWindowMode)
            {
                // In window mode, Cancel closes both the child and the hosting window.
                MdiChildClose(true);
                Window.GetWindow(this).Close();
                return;
            }
            MdiChildClose(true);
        }
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            var selectedSymbolInfos = viewModel.GetSelected();
            if (selectedSymbolInfos != null)
            {
                FireSymbolSelectedEvent(selectedSymbolInfos, EventPlatformChannelEnum.ChannelByClassTypeInfo, _viewModel.IsMerge);
            }
        }
    }
}
