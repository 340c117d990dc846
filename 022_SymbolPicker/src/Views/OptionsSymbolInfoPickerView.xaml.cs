/*
 * Drives a WPF options picker laid out as two grids of check-box cells, one for calls
 * (CallItemsSource) and one for puts (PutItemsSource), each made of outer items that hold lists of
 * cells. The constructor builds the view model, sets it as DataContext before the XAML loads,
 * starts its services and gives it a reference back to this view. In product-selector window mode,
 * CheckBox_Click enforces one of three selection rules chosen by SelectionType, setting IsChecked
 * and IsEnabled on the other cells. ScrollContent, SelectAll and the two forwarding methods are
 * public entry points that act on the grids or pass calls to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Windows.Threading;
using System.Threading;
using Puzzle.Predefine.Domains;
using CommonServiceLocator;
using Puzzle.Predefine.Enum;

namespace SymbolPicker.Views
{
    /// <summary>
    /// OptionsSymbolInfoPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class OptionsSymbolInfoPickerView : SymbolInfoPickerBaseView
    {
        /// <summary>
        /// Points to the object created in the constructor and used as DataContext, typed so the
        /// code can reach CallItemsSource, PutItemsSource, view and the service calls.
        /// </summary>
        private OptionsSymbolInfoPickerViewModel vm;

        public OptionsSymbolInfoPickerView(ISymbolInfoService symbolInfoService, IEventPlatformFactory eventPlatformFactory)
        {
            // The view model is assigned to DataContext before InitializeComponent, so bindings
            // created while the XAML loads resolve against it from the start.
            viewModel = new OptionsSymbolInfoPickerViewModel(symbolInfoService);

            this.DataContext = viewModel;
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;

            // The cast yields the instance just created, and SetService runs before the back
            // reference view is assigned.
            vm = this.DataContext as OptionsSymbolInfoPickerViewModel;
            vm.SetService();
            vm.view = this;
        }

        /// <summary>
        /// Forwards to the view model and does nothing while vm is null; UnSubUnderlyingF below
        /// follows the same pattern.
        /// </summary>
        public void UnSetService()
        {
            if (vm != null)
                vm.UnSetService();
        }

        public void UnSubUnderlyingF()
        {
            if (vm != null)
                vm.UnSubUnderlyingF();
        }

        /// <summary>
        /// Outside product-selector window mode this handler changes nothing. Any exception is
        /// logged, and cells updated before it keep their new state; a cell whose SymbolInfoBase is
        /// not a SettlementSymbolInfo is one source of such an exception.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (viewModel.ProductSelectorWindowMode)
                {
                    //只要做Exchagne Radio Check
                    if (viewModel.SelectionType == (int)SymbolInfoPickerViewModel.EnumSelectionType.All)
                    {
                        var cb = sender as CheckBox;
                        // The cell model comes from the check box's Tag; a box whose Tag is not a
                        // SymbolInfo2DArrayViewItemModel is ignored in every mode.
                        var vmSelect = cb.Tag as SymbolInfo2DArrayViewItemModel;
                        if (vmSelect != null)
                        {
                            //勾選項目
                            if (cb.IsChecked == true)
                            {
                                if (vm != null)
                                {
                                    //Call
                                    for (int i = 0; i < vm.CallItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.CallItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            // Cells are compared by reference, so only the clicked
                                            // cell object keeps its check state.
                                            if (vm.CallItemsSource[i].ItemsSource[j] != vmSelect)
                                            {
                                                vm.CallItemsSource[i].ItemsSource[j].IsChecked = false;
                                            }
                                        }
                                    }
                                    //Put
                                    for (int i = 0; i < vm.PutItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.PutItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            if (vm.PutItemsSource[i].ItemsSource[j] != vmSelect)
                                            {
                                                vm.PutItemsSource[i].ItemsSource[j].IsChecked = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //只要做開放月份一致
                    else if (viewModel.SelectionType == (int)SymbolInfoPickerViewModel.EnumSelectionType.OpenInterest)
                    {
                        // OpenInterest: at most one call and one put stay checked, and enabled
                        // cells share the clicked cell's Month. Example: checking a call in month
                        // M unchecks the other calls, leaves checked puts checked, and disables
                        // every call or put whose Month is not M; disabled cells keep their
                        // IsChecked value.
                        var cb = sender as CheckBox;
                        var vmSelect = cb.Tag as SymbolInfo2DArrayViewItemModel;
                        if (vmSelect != null)
                        {
                            // The clicked cell must hold a SettlementSymbolInfo; any other type
                            // throws InvalidCastException here, before any cell has been changed.
                            var month = ((SettlementSymbolInfo)vmSelect.SymbolInfoBase).Month;
                            CallPutTypeEnum callPutType = vmSelect.SymbolInfoBase.CallPutType;

                            //勾選項目
                            if (cb.IsChecked == true)
                            {
                                if (vm != null)
                                {
                                    //Call
                                    for (int i = 0; i < vm.CallItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.CallItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            // The IsChecked reset applies only to cells on the
                                            // clicked side, while the month test that follows
                                            // disables cells in both grids; cells with a null
                                            // SymbolInfoBase are never disabled.
                                            if (vm.CallItemsSource[i].ItemsSource[j] != vmSelect)
                                            {
                                                //同 Call / Put 只可以 CHeck 一個
                                                if (callPutType == CallPutTypeEnum.Call)
                                                {
                                                    vm.CallItemsSource[i].ItemsSource[j].IsChecked = false;
                                                }

                                                if (vm.CallItemsSource[i].ItemsSource[j].SymbolInfoBase != null && ((SettlementSymbolInfo)vm.CallItemsSource[i].ItemsSource[j].SymbolInfoBase).Month != month)
                                                {
                                                    vm.CallItemsSource[i].ItemsSource[j].IsEnabled = false;
                                                }
                                            }
                                        }
                                    }
                                    //Put
                                    for (int i = 0; i < vm.PutItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.PutItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            if (vm.PutItemsSource[i].ItemsSource[j] != vmSelect)
                                            {
                                                //同 Call / Put 只可以 CHeck 一個
                                                if (callPutType == CallPutTypeEnum.Put)
                                                {
                                                    vm.PutItemsSource[i].ItemsSource[j].IsChecked = false;
                                                }

                                                if (vm.PutItemsSource[i].ItemsSource[j].SymbolInfoBase != null && ((SettlementSymbolInfo)vm.PutItemsSource[i].ItemsSource[j].SymbolInfoBase).Month != month)
                                                {
                                                    vm.PutItemsSource[i].ItemsSource[j].IsEnabled = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            //取消勾選
                            else
                            {
                                // On uncheck, cells are re-enabled only when no cell in either
                                // grid is still checked; while one call or put stays checked, the
                                // month restriction remains. The break leaves only the inner loop,
                                // which does not change the result.
                                bool hasOtherSelected = false;

                                //Call
                                for (int i = 0; i < vm.CallItemsSource.Count; i++)
                                {
                                    for (int j = 0; j < vm.CallItemsSource[i].ItemsSource.Count; j++)
                                    {
                                        if (vm.CallItemsSource[i].ItemsSource[j].IsChecked == true)
                                        {
                                            hasOtherSelected = true;
                                            break;
                                        }
                                    }
                                }

                                if (hasOtherSelected == false)
                                {
                                    //Put
                                    for (int i = 0; i < vm.PutItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.PutItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            if (vm.PutItemsSource[i].ItemsSource[j].IsChecked == true)
                                            {
                                                hasOtherSelected = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (hasOtherSelected == false)
                                {
                                    //Call
                                    for (int i = 0; i < vm.CallItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.CallItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            vm.CallItemsSource[i].ItemsSource[j].IsEnabled = true;
                                        }
                                    }

                                    if (hasOtherSelected == false)
                                    {
                                        //Put
                                        for (int i = 0; i < vm.PutItemsSource.Count; i++)
                                        {
                                            for (int j = 0; j < vm.PutItemsSource[i].ItemsSource.Count; j++)
                                            {
                                                vm.PutItemsSource[i].ItemsSource[j].IsEnabled = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //Exchagne 開放月份 Strike一致
                    else if (viewModel.SelectionType == (int)SymbolInfoPickerViewModel.EnumSelectionType.Exercise)
                    {
                        // Exercise: after a check, the clicked cell and every other cell with the
                        // same Month and Strike are checked, all others are unchecked, and cells
                        // of other months are disabled. Example: checking the call at month M,
                        // strike K unchecks everything else and checks the put at M and K,
                        // selecting a call-put pair.
                        var cb = sender as CheckBox;
                        var vmSelect = cb.Tag as SymbolInfo2DArrayViewItemModel;
                        if (vmSelect != null)
                        {
                            var month = ((SettlementSymbolInfo)vmSelect.SymbolInfoBase).Month;
                            // Strike is compared with ==, so pairing needs the two values to be
                            // exactly equal.
                            var strike = vmSelect.SymbolInfoBase.Strike;

                            //勾選項目
                            if (cb.IsChecked == true)
                            {
                                if (vm != null)
                                {
                                    //Call
                                    for (int i = 0; i < vm.CallItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.CallItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            if (vm.CallItemsSource[i].ItemsSource[j] != vmSelect)
                                            {
                                                // Each other cell is unchecked first and rechecked
                                                // only if it matches month and strike, so the result
                                                // depends on the clicked cell alone, not on what was
                                                // checked before.
                                                vm.CallItemsSource[i].ItemsSource[j].IsChecked = false;
                                                if (vm.CallItemsSource[i].ItemsSource[j].SymbolInfoBase != null)
                                                {
                                                    if (((SettlementSymbolInfo)vm.CallItemsSource[i].ItemsSource[j].SymbolInfoBase).Month != month)
                                                    {
                                                        vm.CallItemsSource[i].ItemsSource[j].IsEnabled = false;
                                                    }

                                                    if (((SettlementSymbolInfo)vm.CallItemsSource[i].ItemsSource[j].SymbolInfoBase).Month == month && vm.CallItemsSource[i].ItemsSource[j].SymbolInfoBase.Strike == strike)
                                                    {
                                                        vm.CallItemsSource[i].ItemsSource[j].IsChecked = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //Put
                                    for (int i = 0; i < vm.PutItemsSource.Count; i++)
                                    {
                                        for (int j = 0; j < vm.PutItemsSource[i].ItemsSource.Count; j++)
                                        {
                                            if (vm.PutItemsSource[i].ItemsSource[j] != vmSelect)
                                            {
                                                vm.PutItemsSource[i].ItemsSource[j].IsChecked = false;

                                                if (vm.PutItemsSource[i].ItemsSource[j].SymbolInfoBase != null)
                                                {
                                                    if (((SettlementSymbolInfo)vm.PutItemsSource[i].ItemsSource[j].SymbolInfoBase).Month != month)
                                                    {
                                                        vm.PutItemsSource[i].ItemsSource[j].IsEnabled = false;
                                                    }

                                                    if (((SettlementSymbolInfo)vm.PutItemsSource[i].ItemsSource[j].SymbolInfoBase).Month == month && vm.PutItemsSource[i].ItemsSource[j].SymbolInfoBase.Strike == strike)
                                                    {
                                                        vm.PutItemsSource[i].ItemsSource[j].IsChecked = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            //取消勾選
                            else
                            {
                                //Call
                                for (int i = 0; i < vm.CallItemsSource.Count; i++)
                                {
                                    // Unchecking clears every other cell, including the
                                    // counterpart checked by the pairing above, and enables them
                                    // all again, since no month restriction is left.
                                    for (int j = 0; j < vm.CallItemsSource[i].ItemsSource.Count; j++)
                                    {
                                        if (vm.CallItemsSource[i].ItemsSource[j] != vmSelect)
                                        {
                                            vm.CallItemsSource[i].ItemsSource[j].IsChecked = false;
                                            vm.CallItemsSource[i].ItemsSource[j].IsEnabled = true;
                                        }
                                    }
                                }
                                //Put
                                for (int i = 0; i < vm.PutItemsSource.Count; i++)
                                {
                                    for (int j = 0; j < vm.PutItemsSource[i].ItemsSource.Count; j++)
                                    {
                                        if (vm.PutItemsSource[i].ItemsSource[j] != vmSelect)
                                        {
                                            vm.PutItemsSource[i].ItemsSource[j].IsChecked = false;
                                            vm.PutItemsSource[i].ItemsSource[j].IsEnabled = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Scrolls to the vertical offset 25 * (index - 3). Example: index 10 gives offset 175,
        /// indexes 0 to 2 and negative indexes return without scrolling, and index 3 scrolls to 0.
        /// </summary>
        public void ScrollContent(int index)
        {
            if (index < 0)
                return;

            var adjusted = index - 3;

            if (adjusted < 0)
                return;

            // Queued at ContextIdle, so pending layout and rendering, which run at higher
            // priority, finish before the offset is applied; any exception from the scroll is
            // discarded.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    scrollViewer.ScrollToVerticalOffset(25 * adjusted);
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// Sets IsChecked on every cell in both grids directly. CheckBox_Click does not run for
        /// these changes, so no SelectionType rule is applied and IsEnabled stays unchanged.
        /// </summary>
        public void SelectAll(bool value)
        {
            for (int i = 0; i < vm.CallItemsSource.Count; i++)
            {
                for (int j = 0; j < vm.CallItemsSource[i].ItemsSource.Count; j++)
                {
                    vm.CallItemsSource[i].ItemsSource[j].IsChecked = value;
                }
            }

            for (int i = 0; i < vm.PutItemsSource.Count; i++)
            {
                for (int j = 0; j < vm.PutItemsSource[i].ItemsSource.Count; j++)
                {
                    vm.PutItemsSource[i].ItemsSource[j].IsChecked = value;
                }
            }
        }
    }
}
