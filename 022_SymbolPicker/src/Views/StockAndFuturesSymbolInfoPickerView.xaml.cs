/*
 * Lists stock and futures symbols and, when an entry is double-clicked, publishes that symbol on
 * the event platform's SymbolSelected channel for the enclosing picker to act on.
 */
namespace SymbolPicker.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Enum;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using SymbolPicker.ViewModels;

    /// <summary>
    /// StockAndFuturesSymbolInfoPickerView.xaml 的互動邏輯
    /// </summary>
    public partial class StockAndFuturesSymbolInfoPickerView : SymbolInfoPickerBaseView
    {
        public StockAndFuturesSymbolInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            this.InitializeComponent();

            // The view model comes from the DataContext set in the XAML, so it can only be read
            // after InitializeComponent has run.
            this.viewModel = this.DataContext as StockAndFuturesSymbolInfoPickerViewModel;
            this.eventPlatformFactory = eventPlatformFactory;
        }

        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a click whose source element is bound to a SymbolInfoBase publishes; clicks on
            // empty space or on parts of the list with another DataContext do nothing.
            if (e.OriginalSource is FrameworkElement frameworkElement)
            {
                if (frameworkElement.DataContext is SymbolInfoBase symbolInfoBase)
                {
                    var eventPlatformArgs = new EventPlatformArgs(this, channel);
                    eventPlatformArgs.SetChannel(EventPlatformChannelEnum.SymbolSelected);
                    eventPlatformArgs.Args = symbolInfoBase;
                    this.eventPlatform.Publish(eventPlatformArgs);
                }
            }
        }
    }
}
