/*
 * Handles the buttons and check boxes of a picker that shows class-type entries as a tree of
 * groups, optional exchange containers and classes. It reports the chosen entries through
 * FireSymbolSelectedEvent on the QuoteSymbolPicker channel. The constructor takes the view model
 * from the DataContext. Handlers read the selection through viewModel.GetSelected, and the tree,
 * the merge flag and the trading-hours filter through the typed _viewModel. Outside
 * product-selector window mode, OK and Apply publish the selection, and OK also closes the MDI
 * child, while Cancel only closes. A check-box click first filters the tree by trading hours when
 * that option is on, then copies the clicked check state to every node holding the same class.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Enum;
using System.Windows.Threading;
using SymbolPicker.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using CommonServiceLocator;

namespace SymbolPicker.Views
{
    /// <summary>
    /// FutOptClassTypeInfoPickerView.xaml 的交互逻辑
    /// </summary>
    public partial class FutOptClassTypeInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Set from the same DataContext cast as viewModel, but kept with its concrete type so the
        /// handlers can reach IsMerge, FilterByTradableTime and ItemsSource.
        /// </summary>
        private FutOptClassTypeInfoPickerViewModel _viewModel;

        public FutOptClassTypeInfoPickerView(
            IEventPlatformFactory eventPlatformFactory)
        {
            // DataContext is read only after InitializeComponent, so a view model the XAML assigns
            // is already in place; precondition: it must be a FutOptClassTypeInfoPickerViewModel,
            // otherwise both fields are null.
            InitializeComponent();

            this.eventPlatformFactory = eventPlatformFactory;

            this.viewModel = this.DataContext as FutOptClassTypeInfoPickerViewModel;
            this._viewModel = this.DataContext as FutOptClassTypeInfoPickerViewModel;
        }

        /// <summary>
        /// Any exception, whether from GetSelected, the event or the closing calls, is logged and
        /// not rethrown, and the picker stays in whatever state it reached.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In product-selector window mode the host window is closed and the method returns
                // before GetSelected, so no selection event fires and neither MdiChildClose nor
                // HideSearchMask runs.
                if (viewModel.ProductSelectorWindowMode)
                {
                    Window.GetWindow(this).Close();
                    return;
                }

                // A null selection skips the event but still closes the child, so OK with nothing
                // chosen still closes with false, where Cancel passes true.
                var selected = viewModel.GetSelected();
                if (selected != null)
                {
                    // IsMerge is passed along with the selection unchanged; Apply publishes on the
                    // same channel with the same flag.
                    FireSymbolSelectedEvent(selected, EventPlatformChannelEnum.EventPlatform_Channel_QuoteSymbolPicker, _viewModel.IsMerge);
                }

                // The child is closed before HideSearchMask is called, and only this OK path hides
                // the search mask; Cancel never calls it.
                MdiChildClose(false);
                mdiWindow.HideSearchMask();
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Cancel never publishes; it always calls MdiChildClose(true), and in window mode it also
        /// closes the host window after that call.
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.ProductSelectorWindowMode)
            {
                MdiChildClose(true);
                Window.GetWindow(this).Close();
                return;
            }

            MdiChildClose(true);
        }

        /// <summary>
        /// Publishes like OK but leaves the picker open, and it does not test window mode, so Apply
        /// fires the event in product-selector mode as well.
        /// </summary>
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            var selected = viewModel.GetSelected();
            if (selected != null)
            {
                FireSymbolSelectedEvent(selected, EventPlatformChannelEnum.EventPlatform_Channel_QuoteSymbolPicker, _viewModel.IsMerge);
            }
        }

        /// <summary>
        /// Runs in two phases on every check-box click: an optional trading-hours filter over the
        /// whole tree, then copying the clicked state to duplicate class nodes. The filter reads
        /// GetSelected before this handler copies the clicked state to duplicates.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The whole handler sits in a try whose catch discards exceptions without logging, and
            // node states changed before a throw remain as set.
            try
            {
                // The filter runs only while FilterByTradableTime is true; otherwise only the
                // propagation phase further down runs.
                if (_viewModel.FilterByTradableTime)
                {
                    var res = viewModel.GetSelected();
                    // GetSelected may return something other than a list; anything other than a
                    // non-empty List<ClassTypeInfo>, including null, goes to the re-enable branch
                    // below.
                    var lstClassTypeInfo = res as List<ClassTypeInfo>;
                    if (lstClassTypeInfo != null && lstClassTypeInfo.Count > 0)
                    {
                        foreach (var item in lstClassTypeInfo)
                        {
                            var exCode = item.ExchangeInfo.Code + "," + item.Code;
                            // Only the first selected entry with a non-null TradableTime drives
                            // the filter: entries with null TradableTime are skipped, and the
                            // break leaves the loop after the first that has one. Example:
                            // selection [A without hours, B with hours H] filters by B's
                            // SymbolType and H.
                            if (item.TradableTime != null)
                            {
                                //group
                                foreach (var folder in _viewModel.ItemsSource)
                                {
                                    // Reset for each group, so a match under one group never
                                    // re-enables another group.
                                    var groupEnabled = false;
                                    //class
                                    foreach (var subfolder in folder.Items)
                                    {
                                        // A node at this level is either a class, whose Info is a
                                        // ClassTypeInfo, or a container searched in the else
                                        // branch; nodes with null Info are treated as containers.
                                        if (subfolder.Info != null && subfolder.Info is ClassTypeInfo)
                                        {
                                            var comp = subfolder.Info as ClassTypeInfo;
                                            // A class stays enabled only if it has the same
                                            // SymbolType and its TradableTime equals the filter's
                                            // by ==; other classes are disabled and unchecked,
                                            // which can remove them from the selection.
                                            if (item.SymbolType == comp.SymbolType)
                                            {
                                                if (comp.TradableTime != null)
                                                {
                                                    if (item.TradableTime == comp.TradableTime)
                                                    {
                                                        subfolder.IsEnabled = true;
                                                        // The group's IsEnabled is overwritten by every
                                                        // class visited beneath it; after the loop the group
                                                        // is enabled again if any class beneath it matched.
                                                        folder.IsEnabled = true;
                                                        groupEnabled = true;
                                                    }
                                                    else
                                                    {
                                                        subfolder.IsEnabled = false;
                                                        folder.IsEnabled = false;
                                                        subfolder.IsChecked = false;
                                                    }
                                                }
                                                else
                                                {
                                                    subfolder.IsEnabled = false;
                                                    folder.IsEnabled = false;
                                                    subfolder.IsChecked = false;
                                                }
                                            }
                                            else
                                            {
                                                subfolder.IsEnabled = false;
                                                folder.IsEnabled = false;
                                                subfolder.IsChecked = false;
                                            }
                                        }
                                        else
                                        {
                                            //class exchange
                                            foreach (var subsubfolder in subfolder.Items)
                                            {
                                                // The same test one level deeper, for classes placed
                                                // under an exchange node; folder and groupEnabled
                                                // still refer to the outer group.
                                                if (subsubfolder.Info != null && subsubfolder.Info is ClassTypeInfo)
                                                {
                                                    var comp = subsubfolder.Info as ClassTypeInfo;
                                                    if (item.SymbolType == comp.SymbolType)
                                                    {
                                                        if (comp.TradableTime != null)
                                                        {
                                                            if (item.TradableTime == comp.TradableTime)
                                                            {
                                                                subsubfolder.IsEnabled = true;
                                                                folder.IsEnabled = true;
                                                                groupEnabled = true;
                                                            }
                                                            else
                                                            {
                                                                subsubfolder.IsEnabled = false;
                                                                folder.IsEnabled = false;
                                                                subsubfolder.IsChecked = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            subsubfolder.IsEnabled = false;
                                                            folder.IsEnabled = false;
                                                            subsubfolder.IsChecked = false;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        subsubfolder.IsEnabled = false;
                                                        folder.IsEnabled = false;
                                                        subsubfolder.IsChecked = false;
                                                    }
                                                }
                                                else
                                                {
                                                    // Deepest level the filter visits; nodes below the
                                                    // third level under a group are not touched.
                                                    foreach (var subsubsubfolder in subsubfolder.Items)
                                                    {
                                                        if (subsubsubfolder.Info != null && subsubsubfolder.Info is ClassTypeInfo)
                                                        {
                                                            var comp = subsubsubfolder.Info as ClassTypeInfo;
                                                            if (item.SymbolType == comp.SymbolType)
                                                            {
                                                                if (comp.TradableTime != null)
                                                                {
                                                                    if (item.TradableTime == comp.TradableTime)
                                                                    {
                                                                        subsubsubfolder.IsEnabled = true;
                                                                        folder.IsEnabled = true;
                                                                        groupEnabled = true;
                                                                    }
                                                                    else
                                                                    {
                                                                        subsubsubfolder.IsEnabled = false;
                                                                        folder.IsEnabled = false;
                                                                        subsubsubfolder.IsChecked = false;
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                subsubsubfolder.IsEnabled = false;
                                                                folder.IsEnabled = false;
                                                                subsubsubfolder.IsChecked = false;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            subsubsubfolder.IsEnabled = false;
                                                            folder.IsEnabled = false;
                                                            subsubsubfolder.IsChecked = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (groupEnabled)
                                        folder.IsEnabled = true;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Nothing selected: classes under a group that have trading hours, down to
                        // the fourth level, are enabled again, together with their group.
                        foreach (var folder in _viewModel.ItemsSource)
                        {
                            //class
                            foreach (var subfolder in folder.Items)
                            {
                                // This branch only ever sets IsEnabled to true, so a class without
                                // trading hours that an earlier filter pass disabled stays
                                // disabled. A class node that is re-enabled is not descended into,
                                // because of the continue.
                                if (subfolder.Info != null)
                                {
                                    var comp = subfolder.Info as ClassTypeInfo;
                                    if (comp != null)
                                    {
                                        if (comp.TradableTime != null)
                                        {
                                            subfolder.IsEnabled = true;
                                            folder.IsEnabled = true;
                                            continue;
                                        }
                                    }
                                }
                                // Any node whose Info is not a ClassTypeInfo, including null Info,
                                // is searched as a container; a class without trading hours falls
                                // through to here and is skipped.
                                if (!(subfolder.Info is ClassTypeInfo))
                                {
                                    foreach (var subsubfolder in subfolder.Items)
                                    {
                                        var subComp = subsubfolder.Info as ClassTypeInfo;
                                        if (subComp != null)
                                        {
                                            if (subComp.TradableTime != null)
                                            {
                                                subsubfolder.IsEnabled = true;
                                                folder.IsEnabled = true;
                                            }
                                        }
                                        else
                                        {
                                            foreach (var subsubsubfolder in subsubfolder.Items)
                                            {
                                                var deepComp = subsubsubfolder.Info as ClassTypeInfo;
                                                if (deepComp != null && deepComp.TradableTime != null)
                                                {
                                                    subsubsubfolder.IsEnabled = true;
                                                    folder.IsEnabled = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The propagation phase runs whether or not filtering is on. A null IsChecked, the
                // indeterminate state of a three-state box, ends the handler here, after any
                // filtering has run.
                var cbx = sender as CheckBox;

                if (!cbx.IsChecked.HasValue)
                    return;

                var change = cbx.IsChecked.Value;
                // Collects the classes the clicked row stands for: the row itself if it is a Class
                // node; otherwise Class nodes among its children and, under non-class children,
                // its grandchildren. Deeper descendants are not collected.
                var exCodes = new List<ClassTypeInfo>();

                // A box without a DataContext, or whose DataContext is not a
                // SymbolInfoTreeViewItemModel, collects nothing, and the loop below then has
                // nothing to do.
                if (cbx.DataContext != null)
                {
                    var rowViewModel = cbx.DataContext as SymbolInfoTreeViewItemModel;
                    if (rowViewModel != null)
                    {
                        if (rowViewModel.NodeType == NodeTypeEnum.Class && rowViewModel.Info is ClassTypeInfo)
                        {
                            exCodes.Add((ClassTypeInfo)(rowViewModel.Info));
                        }
                        else
                        {
                            //class
                            foreach (var subfolder in rowViewModel.Items)
                            {
                                if (subfolder.NodeType == NodeTypeEnum.Class && subfolder.Info is ClassTypeInfo)
                                {
                                    exCodes.Add((ClassTypeInfo)(subfolder.Info));
                                }
                                else
                                {
                                    foreach (var subsubfolder in subfolder.Items)
                                    {
                                        if (subsubfolder.NodeType == NodeTypeEnum.Class && subsubfolder.Info is ClassTypeInfo)
                                        {
                                            exCodes.Add((ClassTypeInfo)(subsubfolder.Info));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Each collected class is matched across the whole tree, so a class shown under
                // several groups gets the same check state everywhere. Example: clicking a group
                // row holding classes A and B sets IsChecked on every node, at any of three
                // depths, whose Info matches A or B.
                foreach (var item in exCodes)
                {
                    TCoreAPI.Logger.Debug(this, "[CheckBox_Click] " + item.SymbolType.ToString() + " " + item.ExchangeInfo.Code + " " + item.Code);

                    //group
                    foreach (var folder in _viewModel.ItemsSource)
                    {
                        //class
                        foreach (var subfolder in folder.Items)
                        {
                            if (subfolder.Info != null && subfolder.Info is ClassTypeInfo)
                            {
                                var comp = subfolder.Info as ClassTypeInfo;
                                // The match tests Info only, not NodeType, and requires exchange
                                // code, code and SymbolType all to be equal.
                                if (item.ExchangeInfo.Code == comp.ExchangeInfo.Code && item.Code == comp.Code && item.SymbolType == comp.SymbolType)
                                {
                                    subfolder.IsChecked = change;
                                }
                            }
                            else
                            {
                                //class exchange
                                foreach (var subsubfolder in subfolder.Items)
                                {
                                    if (subsubfolder.Info != null && subsubfolder.Info is ClassTypeInfo)
                                    {
                                        var comp = subsubfolder.Info as ClassTypeInfo;
                                        if (item.ExchangeInfo.Code == comp.ExchangeInfo.Code && item.Code == comp.Code && item.SymbolType == comp.SymbolType)
                                        {
                                            subsubfolder.IsChecked = change;
                                        }
                                    }
                                    else
                                    {
                                        foreach (var subsubsubfolder in subsubfolder.Items)
                                        {
                                            if (subsubsubfolder.Info != null && subsubsubfolder.Info is ClassTypeInfo)
                                            {
                                                var comp = subsubsubfolder.Info as ClassTypeInfo;
                                                if (item.ExchangeInfo.Code == comp.ExchangeInfo.Code && item.Code == comp.Code && item.SymbolType == comp.SymbolType)
                                                {
                                                    subsubsubfolder.IsChecked = change;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
