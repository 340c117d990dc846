/*
 * A list entry for one opened widget view, shown in the parent OpenedWidgetItem's combo box. It
 * tracks which MDI child of the shared WidgetsContainerControl.self hosts the view, looking it up
 * again whenever the view is loaded or unloaded. While hosted, the close-eyes button's visibility
 * is bound to the child's WindowState, and a one-second timer re-enables the eye buttons after
 * each click. Closing removes the entry from the combo box, then on the UI thread detaches the
 * view from the child holding it and reports the change back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WidgetsContainer.Views;
using WPF.MDI;
using Timer = System.Timers.Timer;

namespace WidgetsContainer
{
    public partial class WidgetListItem : UserControl, IDisposable
    {
        /// <summary>
        /// Set only by UpdateMdiChild; it stays null until the view is found inside an MDI child.
        /// </summary>
        public MdiChild MdiChild { get; private set; }
        private string RegionType = "";
        private FrameworkElement View;
        private OpenedWidgetItem parent;
        private Timer resetEyesButtonTimer;
        /// <summary>
        /// An eye-button click sets this to false; the timer's Elapsed handler, which runs on a
        /// thread-pool thread, sets it back to true on each one-second tick.
        /// </summary>
        private bool canClickEyesButton = true;
        /// <summary>
        /// Lets Dispose run its cleanup once per attached MDI child; UpdateMdiChild sets it to true
        /// again after attaching a new child.
        /// </summary>
        private bool canDispose = true;
        public WidgetListItem(string regionType, FrameworkElement view, OpenedWidgetItem _parent)
        {
            InitializeComponent();
            RegionType = regionType;
            View = view;
            parent = _parent;
            // Resolves the hosting child at once, so the eye buttons are correct before the view
            // raises Loaded.
            UpdateMdiChild(view);

            if (view != null)
            {
                // Loaded and Unloaded repeat the lookup, because the view can be moved into or out
                // of an MDI child after this entry is created.
                view.Loaded += View_Loaded;
                view.Unloaded += View_Unloaded;
            }
        }

        private void View_Unloaded(object sender, RoutedEventArgs e)
        {
            UpdateMdiChild(View);
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMdiChild(View);
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Without a parent the item is not removed from the list and the search below does
            // not run.
            if (parent != null)
            {
                parent.comboBox.Items.Remove(this);
                Dispose();
            }
            else
            {
                return;
            }
            
            // The new STA thread only queues the search back onto this control's Dispatcher with
            // BeginInvoke, so the detach runs on the UI thread after this click handler has
            // returned.
            Thread thread = new Thread(() =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    // ToList takes a snapshot of the children; the loop stops at the first child
                    // that holds the view and then reports it to UpdateOpenedWidgetItem with null.
                    foreach (MdiChild mdiChild in WidgetsContainerControl.self.PART_MdiContainer.Children.Cast<MdiChild>().ToList())
                    {
                        if (mdiChild.ItemsSource.Contains(View))
                        {
                            mdiChild.ReleaseTabItem(View);
                            mdiChild.ItemsSource.Remove(View);
                            WidgetsContainerControl.self.UpdateOpenedWidgetItem(parent.MdiChildTitle, RegionType, null, "");

                            return;
                        }

                        // A TempWidget can sit in a child's tabs itself or through its
                        // RealContent; only the RealContent case also calls ReleaseTabItem.
                        if (View is TempWidget tempWidget)
                        {
                            if (mdiChild.ItemsSource.Contains(tempWidget))
                            {
                                mdiChild.ItemsSource.Remove(tempWidget);
                                WidgetsContainerControl.self.UpdateOpenedWidgetItem(parent.MdiChildTitle, RegionType, null, "");
                                return;
                            }

                            if (mdiChild.ItemsSource.Contains(tempWidget.RealContent))
                            {
                                mdiChild.ReleaseTabItem(tempWidget.RealContent);
                                mdiChild.ItemsSource.Remove(tempWidget.RealContent);
                                WidgetsContainerControl.self.UpdateOpenedWidgetItem(parent.MdiChildTitle, RegionType, null, "");
                                return;
                            }
                        }
                    }

                    // Reached only when no child holds the view; the parent's entry is then
                    // updated directly with null.
                    parent.UpdateItem(null, parent.MdiChildTitle);
                }));
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void btn_CloseEyes_Click(object sender, RoutedEventArgs e)
        {
            if (canClickEyesButton)
            {
                canClickEyesButton = false;
                // The flag is cleared before the call, so further clicks are ignored until the
                // next timer tick.
                WidgetsContainerControl.self.ShowTopMdiChild(View, parent);
            }
        }

        private void btn_OpenEyes_Click(object sender, RoutedEventArgs e)
        {
            if (canClickEyesButton)
            {
                canClickEyesButton = false;
                MdiChild?.minimizeButton_Click(null, null);
            }
        }
        public void UpdateMdiChild(FrameworkElement view)
        {
            // If the same child is found again, returning keeps the current binding, subscription
            // and timer rather than creating them a second time.
            if (WidgetsContainerControl.self.TryGetMdiChild(view, out MdiChild mdiChild))
            {
                if (MdiChild == mdiChild)
                {
                   return;
                }

                // Disposing first clears the binding to the old child and stops its timer;
                // canDispose is then set to true so the next Dispose cleans up this child.
                Dispose();
                canDispose = true;
                MdiChild = mdiChild;
                grid_EyesButton.Visibility = Visibility.Visible;
                Binding binding = new Binding("WindowState");
                binding.Source = MdiChild;
                binding.Converter = new WindowStateToVisibilityConverter();
                btn_CloseEyes.SetBinding(Button.VisibilityProperty, binding);
                if (parent != null)
                {
                    MdiChild.WindowStateChanged += parent.WindowStateChanged;
                }

                // AutoReset makes the timer fire every 1000 ms, so a blocked eye button becomes
                // usable again within at most one second.
                resetEyesButtonTimer = new Timer(1000);
                resetEyesButtonTimer.Elapsed += (object s, ElapsedEventArgs e) => { canClickEyesButton = true; };
                resetEyesButtonTimer.AutoReset = true;
                resetEyesButtonTimer.Start();
            }
            else
            {
                grid_EyesButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Clears the binding and stops and disposes the timer; repeated calls do nothing until
        /// UpdateMdiChild sets canDispose again.
        /// </summary>
        public void Dispose()
        {
            if (canDispose)
            {
                BindingOperations.ClearBinding(btn_CloseEyes, Button.VisibilityProperty);
                resetEyesButtonTimer?.Stop();
                resetEyesButtonTimer?.Dispose();
                canDispose = false;
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering over the entry shows the hosting child's preview box, and leaving clears
            // it; both do nothing when no child is attached.
            MdiChild?.ShowPreviewBox();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            MdiChild?.ClearPreviewBox();
        }
    }
}
