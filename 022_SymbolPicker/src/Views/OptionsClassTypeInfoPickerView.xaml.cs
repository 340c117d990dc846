/*
 * Code-behind for an options class picker that works like the futures and stocks pickers for OK,
 * Cancel and Apply. It adds a checkbox handler that keeps the class tree consistent. When the view
 * model's `FilterByTradableTime` is on, each click enables or disables class nodes by comparing
 * their `TradableTime` with that of the selection. Every click then copies the clicked box's
 * checked state to every class node in the tree with the same exchange code, class code and symbol
 * type. The tree is walked from the roots in `ItemsSource` down to the fourth level, and a node
 * holding a `ClassTypeInfo` ends the descent on its branch.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum;
using SymbolPicker.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace SymbolPicker.Views
{
    /// <summary>
    /// Interaction logic for OptionsClassTypeInfoPickerView.xaml
    /// </summary>
    public partial class OptionsClassTypeInfoPickerView : BaseUserControl
    {
        /// <summary>
        /// Typed view model taken from the same DataContext as the base `viewModel` field. It is
        /// used for `IsMerge`, `FilterByTradableTime` and `ItemsSource`.
        /// </summary>
        OptionsClassTypeInfoPickerViewModel _viewModel;

        public OptionsClassTypeInfoPickerView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            
            this.eventPlatformFactory = eventPlatformFactory;

            viewModel = DataContext as OptionsClassTypeInfoPickerViewModel;
            _viewModel = DataContext as OptionsClassTypeInfoPickerViewModel;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            // Exceptions from selecting, publishing or closing are logged and not rethrown. A
            // failure partway through leaves the later steps undone, for example the child stays
            // open.
            try
            {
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
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
            
        }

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
        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            var selectedSymbolInfos = viewModel.GetSelected();
            if (selectedSymbolInfos != null)
            {
                FireSymbolSelectedEvent(selectedSymbolInfos, EventPlatformChannelEnum.ChannelByClassTypeInfo, _viewModel.IsMerge);
            }
        }

        /// <summary>
        /// Runs in two phases. First comes the optional tradable-time filtering, then propagation
        /// of the clicked checked state. Nodes are named `s1` for a root down to `s4` for the
        /// fourth level.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Class nodes whose TradableTime differs from the reference are disabled and
                // unchecked. The top-level node stays enabled if any class under it matches.
                if(_viewModel.FilterByTradableTime)
                {
                    // Only a non-empty `List<ClassTypeInfo>` drives the filter. A null result, an
                    // empty list or any other shape falls through to the re-enable branch below.
                    var selectedSymbolInfos = viewModel.GetSelected();
                    var classTypeInfos = selectedSymbolInfos as List<ClassTypeInfo>;
                    if (classTypeInfos != null && classTypeInfos.Count > 0)
                    {
                        foreach (var ci in classTypeInfos)
                        {
                            var eqCode = ci.ExchangeInfo.Code + "," + ci.Code;
                            // Selected classes with a null `TradableTime` are skipped and cannot
                            // serve as the reference.
                            if (ci.TradableTime != null)
                            {
                                foreach (SymbolInfoTreeViewItemModel s1 in _viewModel.ItemsSource)
                                {
                                    // Records whether any class already visited under this root
                                    // matched. A match always enables the root, while a mismatch
                                    // sets the root to this flag. With children [match, mismatch]
                                    // the root stays enabled. With [mismatch] alone it is
                                    // disabled, and with [mismatch, match] it ends enabled.
                                    bool s1Matched = false;
                                    foreach (SymbolInfoTreeViewItemModel s2 in s1.Items)
                                    {
                                        if (s2.Info != null && s2.Info is ClassTypeInfo)
                                        {
                                            ClassTypeInfo classTypeInfo = (s2.Info as ClassTypeInfo);
                                            // Class nodes with a null `TradableTime` are left as
                                            // they are, neither enabled nor disabled.
                                            if (classTypeInfo.TradableTime != null)
                                            {
                                                if (ci.TradableTime == classTypeInfo.TradableTime)
                                                {
                                                    s2.IsEnabled = true;
                                                    s1.IsEnabled = true;
                                                    s1Matched = true;
                                                }
                                                else
                                                {
                                                    s2.IsEnabled = false;
                                                    s1.IsEnabled = s1Matched;
                                                    // A disabled class is also unchecked, so it drops
                                                    // out of what is checked even though it was checked
                                                    // before.
                                                    s2.IsChecked = false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A second-level node that is not a class, including
                                            // one whose `Info` is null, is searched one level
                                            // deeper with the same rules.
                                            foreach (SymbolInfoTreeViewItemModel s3 in s2.Items)
                                            {
                                                if (s3.Info != null && s3.Info is ClassTypeInfo)
                                                {
                                                    ClassTypeInfo classTypeInfo = (s3.Info as ClassTypeInfo);
                                                    if (classTypeInfo.TradableTime != null)
                                                    {
                                                        if (ci.TradableTime == classTypeInfo.TradableTime)
                                                        {
                                                            s3.IsEnabled = true;
                                                            s1.IsEnabled = true;
                                                            s1Matched = true;
                                                        }
                                                        else
                                                        {
                                                            s3.IsEnabled = false;
                                                            s1.IsEnabled = s1Matched;
                                                            s3.IsChecked = false;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The fourth level is the deepest searched. Class
                                                    // nodes below it are never enabled, disabled or
                                                    // unchecked by this filter.
                                                    foreach (SymbolInfoTreeViewItemModel s4 in s3.Items)
                                                    {
                                                        if (s4.Info != null && s4.Info is ClassTypeInfo)
                                                        {
                                                            ClassTypeInfo classTypeInfo = (s4.Info as ClassTypeInfo);
                                                            if (classTypeInfo.TradableTime != null)
                                                            {
                                                                if (ci.TradableTime == classTypeInfo.TradableTime)
                                                                {
                                                                    s4.IsEnabled = true;
                                                                    s1.IsEnabled = true;
                                                                    s1Matched = true;
                                                                }
                                                                else
                                                                {
                                                                    s4.IsEnabled = false;
                                                                    s1.IsEnabled = s1Matched;
                                                                    s4.IsChecked = false;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Ends the outer loop after the first selected class that has a
                                // `TradableTime`. That one class is the only reference, so other
                                // selected classes with different tradable times do not widen the
                                // enabled set.
                                break;
                            }


                        }
                    }
                    else
                    { 
                        // With nothing selected, classes at the second, third and fourth levels that
                        // have a TradableTime are enabled again. Cleared checks are not restored here.
                        foreach(SymbolInfoTreeViewItemModel s1 in _viewModel.ItemsSource)
                        {
                            // Re-enables every class at levels two to four that has a
                            // `TradableTime`, together with its root. Classes with a null
                            // `TradableTime` keep whatever enabled state they had.
                            foreach (SymbolInfoTreeViewItemModel s2 in s1.Items)
                            {
                                if(s2.Info != null)
                                {
                                    ClassTypeInfo classTypeInfo = s2.Info as ClassTypeInfo;
                                    if (classTypeInfo != null && classTypeInfo.TradableTime != null)
                                    {
                                        s2.IsEnabled = true;
                                        s1.IsEnabled = true;
                                    }
                                }
                                // Descends only through nodes whose `Info` is not a
                                // `ClassTypeInfo`, so a class at level two ends the search on that
                                // branch.
                                if (!(s2.Info is ClassTypeInfo))
                                {
                                    foreach (SymbolInfoTreeViewItemModel s3 in s2.Items)
                                    {
                                        ClassTypeInfo classTypeInfo3 = s3.Info as ClassTypeInfo;
                                        if (classTypeInfo3 != null && classTypeInfo3.TradableTime != null)
                                        {
                                            s3.IsEnabled = true;
                                            s1.IsEnabled = true;
                                        }
                                        else if (classTypeInfo3 == null)
                                        {
                                            // Reached only when `s3` is not a class. A class at
                                            // level three without a `TradableTime` is left alone
                                            // and not descended into.
                                            foreach (SymbolInfoTreeViewItemModel s4 in s3.Items)
                                            {
                                                ClassTypeInfo classTypeInfo4 = s4.Info as ClassTypeInfo;
                                                if (classTypeInfo4 != null && classTypeInfo4.TradableTime != null)
                                                {
                                                    s4.IsEnabled = true;
                                                    s1.IsEnabled = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                // This phase runs whether or not filtering is on. An indeterminate checkbox, whose
                // `IsChecked` is null, ends the handler without propagating anything.
                var chk = sender as CheckBox;
                if (!chk.IsChecked.HasValue)
                {
                    return;
                }
                var IsChecked = chk.IsChecked.Value;

                // Collects the classes the click applies to. A clicked class node contributes
                // itself. Any other node contributes the classes among its children and
                // grandchildren, two levels down only. For example, a click on a root whose
                // children are groups collects the class nodes inside those groups.
                var scs = new List<ClassTypeInfo>();
                if (chk.DataContext != null)
                {
                    var symbolInfoTreeViewItemModel = chk.DataContext as SymbolInfoTreeViewItemModel;
                    if (symbolInfoTreeViewItemModel != null)
                    {
                        // A node counts as a class only when both its `NodeType` is `Class` and
                        // its `Info` really is a `ClassTypeInfo`.
                        if (symbolInfoTreeViewItemModel.NodeType == NodeTypeEnum.Class && (symbolInfoTreeViewItemModel.Info is ClassTypeInfo))
                        {
                            scs.Add((ClassTypeInfo)symbolInfoTreeViewItemModel.Info);
                        }
                        else
                        {
                            foreach (var c in symbolInfoTreeViewItemModel.Items)
                            {
                                if (c.NodeType == NodeTypeEnum.Class && (c.Info is ClassTypeInfo))
                                {
                                    scs.Add((ClassTypeInfo)c.Info);
                                }
                                else
                                {
                                    foreach (SymbolInfoTreeViewItemModel cc in c.Items)
                                    {
                                        if (cc.NodeType == NodeTypeEnum.Class && (cc.Info is ClassTypeInfo))
                                        {
                                            scs.Add((ClassTypeInfo)cc.Info);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Each collected class is matched against the whole tree by exchange code, class
                // code and symbol type. The same class listed under several branches is therefore
                // checked or unchecked together. `IsEnabled` is not consulted, so a matching
                // disabled node also receives the new state.
                foreach (var sc in scs)
                {
                    TCoreAPI.Logger.Debug(this, "[CheckBox_Click] " + sc.SymbolType.ToString() + " " + sc.ExchangeInfo.Code + " " + sc.Code);
                    foreach (SymbolInfoTreeViewItemModel s1 in _viewModel.ItemsSource)
                    {
                        foreach (SymbolInfoTreeViewItemModel s2 in s1.Items)
                        {
                            if (s2.Info != null && (s2.Info is ClassTypeInfo ))
                            {
                                ClassTypeInfo classTypeInfo = (s2.Info as ClassTypeInfo);
                                if (sc.ExchangeInfo.Code == classTypeInfo.ExchangeInfo.Code && sc.Code == classTypeInfo.Code && sc.SymbolType == classTypeInfo.SymbolType)
                                {
                                    s2.IsChecked = IsChecked;
                                }
                            }
                            else
                            {
                                foreach (SymbolInfoTreeViewItemModel s3 in s2.Items)
                                {
                                    if (s3.Info != null && (s3.Info is ClassTypeInfo))
                                    {
                                        ClassTypeInfo classTypeInfo = (s3.Info as ClassTypeInfo);
                                        if (sc.ExchangeInfo.Code == classTypeInfo.ExchangeInfo.Code && sc.Code == classTypeInfo.Code && sc.SymbolType == classTypeInfo.SymbolType)
                                        {
                                            s3.IsChecked = IsChecked;
                                        }
                                    }
                                    else
                                    {
                                        foreach (SymbolInfoTreeViewItemModel s4 in s3.Items)
                                        {
                                            if (s4.Info != null && (s4.Info is ClassTypeInfo))
                                            {
                                                ClassTypeInfo classTypeInfo = (s4.Info as ClassTypeInfo);
                                                if (sc.ExchangeInfo.Code == classTypeInfo.ExchangeInfo.Code && sc.Code == classTypeInfo.Code && sc.SymbolType == classTypeInfo.SymbolType)
                                                {
                                                    s4.IsChecked = IsChecked;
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
            catch (Exception ex)
            {
            }
        }
    }
}
