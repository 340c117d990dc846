/*
 * Hosts the stock/futures and option child pickers and turns their selections into either a single
 * symbol pick or a saved order strategy. Messages arrive through OnEventPlatformMessage, filtered
 * to this picker's channel id, and drive the OK and Add buttons and the visibility of the option
 * and stock/futures panels. The exchange and class type passed in through OnOpenParameter are
 * replayed on Loaded and whenever a child requests them. In strategy mode the rows collected in
 * the static strategyItems list are written to OrderStrategy.ini under the section strategy_guid,
 * and an order tab is asked to open for that id. OK and Cancel both unsubscribe the child pickers
 * before closing the MDI child.
 */
namespace SymbolPicker.Views
{
    using SymbolPicker.DataStruct;
    using SymbolPicker.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using I4Framework;
    using static I4Framework.Define;
    using Newtonsoft.Json.Linq;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Enum;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using TCoreAPI;
    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// Interaction logic for SymbolInfoPickerView.xaml.
    /// </summary>
    public partial class SymbolInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Exchange passed in by OnOpenParameter; it stays null when no parameter was given, and
        /// then nothing is replayed for it.
        /// </summary>
        private ExchangeInfo openWidgetExchangeInfo;

        /// <summary>
        /// Class type passed in by OnOpenParameter, replayed the same way as the exchange.
        /// </summary>
        private ClassTypeInfo openWidgetClassTypeInfo;

        /// <summary>
        /// Strategy rows bound to dataGrid_strategy. The list is static, so every instance shares
        /// it, and each new picker clears it in its constructor.
        /// </summary>
        public static ObservableCollection<StrategyItem> strategyItems = new ObservableCollection<StrategyItem>();

        /// <summary>
        /// Id of the strategy being built, used as the INI section name and sent to the new order
        /// tab. It is static, so constructing another picker replaces it.
        /// </summary>
        public static string strategy_guid = "";

        public SymbolInfoPickerView(ISymbolInfoService symbolInfoService, IEventPlatformFactory eventPlatformFactory)
        {
            this.InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;
            // A GUID is 16 bytes, which is 24 Base64 characters ending in "==". Removing '/', '+'
            // and '=' leaves at most 22 characters, none of which can clash with path or INI
            // syntax.
            strategy_guid = System.Text.RegularExpressions.Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "");
            strategyItems.Clear();
            dataGrid_strategy.ItemsSource = strategyItems;
            this.Loaded += this.SymbolInfoPickerView_Loaded;
            // The view model comes from the XAML DataContext. The picker starts in normal mode,
            // and ProductSelectorWindowMode changes how OK, Cancel and the add-type panel behave.
            this.viewModel = this.DataContext as SymbolInfoPickerBaseViewModel;
            this.viewModel.ProductSelectorWindowMode = false;
        }

        private void SymbolInfoPickerView_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes first, so that replies to the messages published below, and requests from
            // the children, reach OnEventPlatformMessage.
            this.SubScribeOnEventPlatformMessage();
            if (this.openWidgetExchangeInfo != null)
            {
                // Queued at ContextIdle so it runs only after the dispatcher has finished
                // higher-priority work such as layout and rendering. Exceptions are logged inside
                // the lambda because they would not reach this handler.
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.ContextIdle,
                   new System.Threading.ThreadStart(() =>
                   {
                       try
                       {
                           var eventPlatformArgs = new EventPlatformArgs(this, this.GetChannelId());
                           eventPlatformArgs.SetChannel(EventPlatformChannelEnum.ExchangeInfoSelected);
                           eventPlatformArgs.Args = this.openWidgetExchangeInfo;
                           this.eventPlatform.Publish(eventPlatformArgs);
                           Logger.Debug(this, "[SymbolInfoPickerView_Loaded] send ExchangeInfoSelected");
                       }
                       catch (Exception ex)
                       {
                           Logger.Exception(this, ex);
                       }
                   }));
            }

            // Same replay for the class type, which switches the panels in the
            // ClassTypeInfoSelected case below.
            if (this.openWidgetClassTypeInfo != null)
            {
                this.Dispatcher.BeginInvoke(
                   System.Windows.Threading.DispatcherPriority.ContextIdle,
                   new System.Threading.ThreadStart(() =>
                   {
                       try
                       {
                           var eventPlatformArgs = new EventPlatformArgs(this, this.GetChannelId());
                           eventPlatformArgs.SetChannel(EventPlatformChannelEnum.ClassTypeInfoSelected);
                           eventPlatformArgs.Args = this.openWidgetClassTypeInfo;
                           this.eventPlatform.Publish(eventPlatformArgs);
                           Logger.Debug(this, "[SymbolInfoPickerView_Loaded] send ClassTypeInfoSelected");
                       }
                       catch (Exception ex)
                       {
                           Logger.Exception(this, ex);
                       }
                   }));
            }
        }

        /// <summary>
        /// 如果Ctrl + F或是後續可能所接不同的訊息，記得在Dispose也註銷掉.
        /// </summary>
        /// <param name="message">message.</param>
        protected override void OnEventPlatformMessage(object message)
        {
            try
            {
                var eventPlatformArgs = message as EventPlatformArgs;
                // Ignores its own messages, so republished selections do not loop back, and
                // ignores traffic on other pickers' channel ids.
                if (eventPlatformArgs != null && eventPlatformArgs.Sender != this && eventPlatformArgs.Guid == this.GetChannelId())
                {
                    switch (eventPlatformArgs.EventPlatformChannel)
                    {
                        case EventPlatformChannelEnum.SymbolSelected:
                            // Only a double-click from the stock/futures child counts. Other
                            // senders on this channel are ignored.
                            if (!(eventPlatformArgs.Sender is StockAndFuturesSymbolInfoPickerView))
                            {
                                break;
                            }

                            if (!(eventPlatformArgs.Args is SymbolInfoBase))
                            {
                                break;
                            }

                            // In strategy mode a double-click adds the symbol as a strategy row.
                            // Otherwise it confirms the pick as if OK had been pressed.
                            if (this.grid_strategy.Visibility == Visibility.Visible)
                            {
                                this.Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.Normal,
                                    new System.Threading.ThreadStart(() =>
                                    {
                                        this.btn_add_Click(this.btn_add, null);
                                    }));
                            }
                            else
                            {
                                // Raises the button's routed Click event synchronously, so the OK
                                // handling and the close run before this message handler returns.
                                this.Dispatcher.Invoke(delegate ()
                                {
                                    this.PART_OKButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                                });
                            }

                            break;
                        // A child asking for the exchange gets the stored one republished. With
                        // none stored, no reply is sent.
                        case EventPlatformChannelEnum.ExchangeInfoRequested:
                            if (this.openWidgetExchangeInfo != null)
                            {
                                var eventPlatformArgs2 = new EventPlatformArgs(this, this.GetChannelId());
                                eventPlatformArgs2.SetChannel(EventPlatformChannelEnum.ExchangeInfoSelected);
                                eventPlatformArgs2.Args = this.openWidgetExchangeInfo;
                                this.eventPlatform.Publish(eventPlatformArgs2);
                            }

                            break;
                        case EventPlatformChannelEnum.ClassTypeInfoRequested:
                            if (this.openWidgetClassTypeInfo != null)
                            {
                                var eventPlatformArgs3 = new EventPlatformArgs(this, this.GetChannelId());
                                eventPlatformArgs3.SetChannel(EventPlatformChannelEnum.ClassTypeInfoSelected);
                                eventPlatformArgs3.Args = this.openWidgetClassTypeInfo;
                                this.eventPlatform.Publish(eventPlatformArgs3);
                            }

                            break;
                        // Runs for the selection replayed from Loaded as well as for ones made
                        // later.
                        case EventPlatformChannelEnum.ClassTypeInfoSelected:
                            var classInfo = eventPlatformArgs.Args as ClassTypeInfo;
                            if (classInfo == null)
                            {
                                break;
                            }

                            // Stocks and futures show the stock/futures panel. Options show the
                            // option panel. Any other type hides both panels and the add-type
                            // panel.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                switch (classInfo.SymbolType)
                                {
                                    case Puzzle.Predefine.Domains.Services.Quote.SymbolType.Futures:
                                    case Puzzle.Predefine.Domains.Services.Quote.SymbolType.Stock:
                                        this.viewModel.OptionVisibility = Visibility.Collapsed;
                                        this.viewModel.StockFutureVisibility = Visibility.Visible;
                                        this.stackPanel_addType.Visibility = Visibility.Collapsed;
                                        break;
                                    case Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option:
                                        this.viewModel.OptionVisibility = Visibility.Visible;
                                        this.viewModel.StockFutureVisibility = Visibility.Collapsed;
                                        // The add-type choice is offered for options only when
                                        // StrategyMode is not "1" and the picker is not in product
                                        // selector mode.
                                        if (StrategyMode != "1" && !this.viewModel.ProductSelectorWindowMode)
                                        {
                                            this.stackPanel_addType.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            this.stackPanel_addType.Visibility = Visibility.Collapsed;
                                        }

                                        break;
                                    default:
                                        this.viewModel.OptionVisibility = Visibility.Collapsed;
                                        this.viewModel.StockFutureVisibility = Visibility.Collapsed;
                                        this.stackPanel_addType.Visibility = Visibility.Collapsed;
                                        break;
                                }
                            }));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Only stores the values. They are published later, from Loaded or on request.
        /// </summary>
        protected override void OnOpenParameter(SymbolInfoBase symbolInfoBase)
        {
            this.openWidgetExchangeInfo = symbolInfoBase.ExchangeInfo;
            this.openWidgetClassTypeInfo = symbolInfoBase.ClassTypeInfo;
        }

        /// <summary>
        /// Writes the rows in list order as parallel comma-separated lists. For example, rows (A,
        /// 2) and (B, -1) give Symbol "A,B" and Qty "2,-1", with Name stored beside them.
        /// </summary>
        public void SaveStrategy(string name)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                // The INI file sits in the directory of the entry assembly, and OK_Button_Click
                // reads the same path.
                string path = fileInfo.Directory.FullName + "\\OrderStrategy.ini";
                string symbols = "";
                foreach (StrategyItem item in strategyItems)
                {
                    if (symbols.Length > 0)
                        symbols += ",";
                    symbols += item.Symbol;
                }

                string qtys = "";
                foreach (StrategyItem item in strategyItems)
                {
                    if (qtys.Length > 0)
                        qtys += ",";
                    qtys += item.Qty.ToString();
                }
                // strategy_guid is the section argument here, matching how OK_Button_Click reads
                // sections and then Name in each.
                Util.WriteString(strategy_guid, "Name", name, path, "utf-8");
                Util.WriteString(strategy_guid, "Symbol", symbols, path, "utf-8");
                Util.WriteString(strategy_guid, "Qty", qtys, path, "utf-8");
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// In product selector mode this only publishes the pick and leaves the picker open.
        /// Otherwise it either saves a strategy or publishes a pick, and then closes.
        /// </summary>
        public void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.viewModel.ProductSelectorWindowMode)
                {
                    this.FireSymbolSelected();
                    return;
                }

                // A strategy needs at least one row and a non-empty name. When either is missing,
                // OK does nothing and the picker stays open.
                if (this.grid_strategy.Visibility == Visibility.Visible)
                {
                    //產生下單策略
                    if (strategyItems.Count == 0)
                        return;
                    string name = this.textBox_strategyName.Text;
                    if (String.IsNullOrEmpty(name))
                        return;

                    FileInfo fileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);
                    string path = fileInfo.Directory.FullName + "\\OrderStrategy.ini";
                    // Scans every saved strategy for the same name. If that name belongs to
                    // another section, the save is refused with a dialog. If it belongs to this
                    // strategy_guid, the scan stops and the entry is overwritten.
                    if (File.Exists(path))
                    {
                        var strategies = Util.ReadSections(path);
                        if (strategies != null)
                        {
                            foreach (var strategy in strategies)
                            {
                                var str = Util.ReadString(strategy, "Name", "", path, "utf-8");
                                if (!string.IsNullOrEmpty(str) && str == name)
                                {
                                    if (strategy_guid != strategy)
                                    {
                                        DialogWindow msgWindow = new DialogWindow(false);
                                        msgWindow.Owner = Window.GetWindow(this);
                                        msgWindow.txtBlock1.Text = Func.GetResource("StrategySetting.NameDuplicate", "策略名称重复").ToString();
                                        msgWindow.btn_no.Visibility = Visibility.Collapsed;
                                        msgWindow.ShowDialog();
                                        return;
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // Saving comes before the publish, so the order tab that receives the id can
                    // read the strategy from the file.
                    this.SaveStrategy(name);

                    AddNewTabEventPlatformArgs eventPlatformArgs = new AddNewTabEventPlatformArgs(this, this.GetChannelId());
                    eventPlatformArgs.SetChannel(EventPlatformChannelEnum.OrderTabAddNewTab);
                    // The new tab receives a compact JSON object such as {"StrategyGuid":"<id>"}
                    // as a string.
                    var o = new JObject();
                    o["StrategyGuid"] = strategy_guid;
                    eventPlatformArgs.Args = o.ToString(Newtonsoft.Json.Formatting.None);
                    if (this.eventPlatform != null)
                    {
                        this.eventPlatform.Publish(eventPlatformArgs);
                    }
                }
                else
                {
                    this.FireSymbolSelected();
                }

                (this.PART_Stock_Future.Content as StockAndFuturesSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();
                (this.PART_Option.Content as OptionsSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();
                (this.PART_Option.Content as OptionsSymbolInfoPickerView).UnSetService();
                // The child pickers are unsubscribed before closing. OK closes as confirmed,
                // while Cancel closes as cancelled.
                this.MdiChildClose(isCancel: false);
                this.mdiWindow.HideSearchMask();
            }
            catch (Exception exception)
            {
                Func.SystemLogger(LogStatus.Exception, this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// In product selector mode the host window is closed as well as the MDI child.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (this.PART_Stock_Future.Content as StockAndFuturesSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();
                (this.PART_Option.Content as OptionsSymbolInfoPickerView).UnSubScribeOnEventPlatformMessage();
                (this.PART_Option.Content as OptionsSymbolInfoPickerView).UnSetService();
                if (this.viewModel.ProductSelectorWindowMode)
                {
                    this.MdiChildClose(isCancel: true);
                    Window.GetWindow(this).Close();
                }
                else
                {
                    this.MdiChildClose(isCancel: true);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            this.FireSymbolSelected();
        }

        /// <summary>
        /// Sends the pick as a two-item list, IsAddNewTab first and AddType second. Receivers read
        /// the items by position, so the order must not change.
        /// </summary>
        private void FireSymbolSelected()
        {
            try
            {
                var eventPlatformArgs = new EventPlatformArgs(this, this.GetChannelId());
                eventPlatformArgs.SetChannel(EventPlatformChannelEnum.SymbolSelectorButtonSelected);
                var addressData = new List<object>();
                addressData.Add(this.IsAddNewTab);
                addressData.Add(this.AddType);
                eventPlatformArgs.Args = addressData;
                this.eventPlatform.Publish(eventPlatformArgs);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The radio button's Tag holds the add type as an integer. A Tag that does not parse
        /// leaves AddType unchanged.
        /// </summary>
        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            int p;
            if (int.TryParse(rb.Tag.ToString(), out p))
                this.AddType = p;

        }

        /// <summary>
        /// Uses the same channel as FireSymbolSelected but sends the string "AddAll" instead of a
        /// list, so receivers tell the two apart by the type of Args.
        /// </summary>
        private void btn_addAll_Click(object sender, RoutedEventArgs e)
        {
            var eventPlatformArgs = new EventPlatformArgs(this, this.GetChannelId());
            eventPlatformArgs.SetChannel(EventPlatformChannelEnum.SymbolSelectorButtonSelected);
            var addressData = "AddAll";
            eventPlatformArgs.Args = addressData;
            this.eventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// Sends "Add" on the same channel. It is also called from the SymbolSelected message in
        /// strategy mode, with null event args.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            var eventPlatformArgs = new EventPlatformArgs(this, this.GetChannelId());
            eventPlatformArgs.SetChannel(EventPlatformChannelEnum.SymbolSelectorButtonSelected);
            var addressData = "Add";
            eventPlatformArgs.Args = addressData;
            this.eventPlatform.Publish(eventPlatformArgs);
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItems != null)
            {
                // The selection is copied to a list first, because removing rows changes
                // SelectedItems while it is being enumerated.
                foreach (var si in dataGrid_strategy.SelectedItems.Cast<object>().ToList())
                {
                    StrategyItem p_strategyItem = si as StrategyItem;
                    if (p_strategyItem != null)
                    {
                        if (strategyItems.Contains(p_strategyItem))
                        {
                            strategyItems.Remove(p_strategyItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected row one place up. The first row (index 0), or an item that is not in
        /// the list (-1), is left where it is.
        /// </summary>
        private void btn_up_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItem != null)
            {
                StrategyItem p_strategyItem = dataGrid_strategy.SelectedItem as StrategyItem;
                int index = strategyItems.IndexOf(p_strategyItem);
                if (index > 0)
                {
                    strategyItems.Move(index, index - 1);
                }
            }
        }

        private void btn_down_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid_strategy.SelectedItem != null)
            {
                StrategyItem p_strategyItem = dataGrid_strategy.SelectedItem as StrategyItem;
                int index = strategyItems.IndexOf(p_strategyItem);
                // The last row cannot move down, and an item not in the list gives -1 and is
                // skipped.
                if (index >= 0 && index < strategyItems.Count - 1)
                {
                    strategyItems.Move(index, index + 1);
                }
            }
        }

        /// <summary>
        /// Steps Qty by QtyIncrement and jumps over zero, so a quantity never lands on 0. For
        /// example, with increment 1, decreasing from 1 gives 0 and then -1, and increasing from -1
        /// gives 0 and then 1.
        /// </summary>
        private void btn_spin(object sender, SpinEventArgs e)
        {
            StrategyItem p_strategyItem = (sender as ButtonSpinner).Tag as StrategyItem;
            int newQty = p_strategyItem.Qty;
            if (e.Direction == SpinDirection.Increase)
            {
                newQty = newQty + p_strategyItem.QtyIncrement;

                if (newQty == 0)
                {
                    newQty = newQty + p_strategyItem.QtyIncrement;
                }
            }
            else
            {
                newQty = newQty - p_strategyItem.QtyIncrement;

                if (newQty == 0)
                {
                    newQty = newQty - p_strategyItem.QtyIncrement;
                }
            }
            p_strategyItem.Qty = newQty;
        }

        /// <summary>
        /// Blocks typed input that contains anything other than digits and '-'. Text that still
        /// fails to parse is handled in textBox_qty_TextChanged.
        /// </summary>
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        private static bool IsTextAllowed_Int(string text)
        {
            // Checks characters only, not position, so input such as "1-2" passes this filter.
            var regex = new Regex("[^0-9-]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Clamps parsed values to ±9999999. For example, typing 12345678 rewrites the box to
        /// 9999999. Text that does not parse as an int, such as a lone "-", is left as it is.
        /// </summary>
        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {

            var tb = sender as TextBox;
            int p_int;
            if (int.TryParse(tb.Text, out p_int))
            {
                if (p_int > 9999999)
                {
                    p_int = 9999999;
                    tb.Text = p_int.ToString();
                }
                else if(p_int < -9999999)
                {
                    p_int = -9999999;
                    tb.Text = p_int.ToString();
                }
            }
        }

        /// <summary>
        /// Passes the checkbox state to the option child picker, which selects or clears all of its
        /// entries.
        /// </summary>
        private void checkBox_selectAll_Click(object sender, RoutedEventArgs e)
        {
            (this.PART_Option.Content as OptionsSymbolInfoPickerView).SelectAll(this.checkBox_selectAll.IsChecked.Value);
        }
    }
}
