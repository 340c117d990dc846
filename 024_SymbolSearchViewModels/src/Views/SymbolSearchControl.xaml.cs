using Predefine.Utilities;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using SymbolSearch.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SymbolSearch.Views
{
    /// <summary>
    /// A symbol search box: typing looks symbols up page by page, and the symbol the user picks
    /// (click or Enter) goes to the widget of its channel, as a widget takes a new symbol.
    /// </summary>
    public partial class SymbolSearchControl : UserControl
    {
        /// <summary>Pin and border colours, unlocked (0) and locked (1).</summary>
        public static SolidColorBrush pin_color0 = Brushes.Gray;
        public static SolidColorBrush pin_color1 = Brushes.OrangeRed;
        public static SolidColorBrush border_color0 = Brushes.Gray;
        public static SolidColorBrush border_color1 = Brushes.OrangeRed;

        /// <summary>Whether the search box has the focus.</summary>
        public bool isFocus;

        private readonly SymbolSearchControlViewModel vm;

        private readonly IEventPlatformFactory eventPlatformFactory;

        private Guid channel = Guid.Empty;

        public SymbolSearchControl(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            this.eventPlatformFactory = eventPlatformFactory;
            vm = DataContext as SymbolSearchControlViewModel;
            vm.view = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (channel == Guid.Empty)
                channel = this.TryGetChannel();
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            isFocus = true;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            isFocus = false;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Pick();
        }

        private void ListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Pick();
        }

        /// <summary>Takes the highlighted symbol and sends it on the channel.</summary>
        private void Pick()
        {
            int index = vm.CurrentSymbolListIndex;
            if (index < 0 || index >= vm.SymbolItemsSource.Count)
                return;
            vm.SelectedSymbolInfo = vm.SymbolItemsSource[index];
            if (channel == Guid.Empty)
                return;
            var args = new AddNewTabEventPlatformArgs(this, channel) { Args = vm.SelectedSymbolInfo };
            eventPlatformFactory.FetchEventPlatform(channel.ToString()).Publish(args);
        }
    }
}
