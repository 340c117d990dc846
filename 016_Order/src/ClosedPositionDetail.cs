/*
 * Shows the closed-position rows that match one broker, account and symbol in a grid. Once loaded,
 * the control listens for two framework messages: the clear message empties the grid, and the show
 * message empties it and starts a background thread. That thread scans Common.closedPositionDatas
 * and posts each match back to the UI thread. A generation counter, checked inside each posted
 * delegate, drops rows that belong to an earlier search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;


namespace Order
{
    /// <summary>
    /// ClosedPositionDetail.xaml 的互動邏輯
    /// </summary>
    public partial class ClosedPositionDetail : UserControl
    {
        /// <summary>
        /// Bound to the grid. It is changed only on the UI thread: Clear runs in the message
        /// handler and Add runs in dispatcher delegates.
        /// </summary>
        ObservableCollection<ClosedPositionData> DetailData = new ObservableCollection<ClosedPositionData>();

        /// <summary>
        /// Counts show requests on the UI thread, so rows queued by an earlier search are dropped.
        /// </summary>
        int searchGeneration = 0;

        public ClosedPositionDetail()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(ClosedPositionDetail_Loaded);

            myDataGrid.ItemsSource = DetailData;
        }

        void ClosedPositionDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // The show channel carries the ToggleButtons.groupID suffix, so only show requests for
            // this group arrive here. The clear channel has no suffix, so every instance shares
            // it.
            I4Framework.Func.RegisterMessage(this, "OrderManager_ShowClosedPositionDetail" + ToggleButtons.groupID);
            I4Framework.Func.RegisterMessage(this, "OrderManager_ClearClosedPositionDetail");
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "OrderManager_ClearClosedPositionDetail")
                {
                    DetailData.Clear();
                }
                else if (Group.ToString() == "OrderManager_ShowClosedPositionDetail" + ToggleButtons.groupID)
                {
                    DetailData.Clear();
                    // The generation is bumped before the worker starts, and the worker captures
                    // the new value. Example: search A captures 1; search B then sets
                    // searchGeneration to 2, so any queued adds from A compare 1 against 2 and are
                    // skipped.
                    int generation = ++searchGeneration;

                    ClosedPositionData ref_data = MsgData as ClosedPositionData;

                    // If MsgData is not a ClosedPositionData, no search starts and the grid stays
                    // empty.
                    if (ref_data != null)
                    {
                        System.Threading.Thread th = new System.Threading.Thread(
                                new System.Threading.ThreadStart(() =>
                                {
                                    try
                                    {
                                        // This loop runs on the worker thread. Its exceptions are
                                        // caught by the inner handler, because the outer try only
                                        // covers the UI-thread part.
                                        foreach (ClosedPositionData data in Common.closedPositionDatas)
                                        {
                                            if (data.BrokerID == ref_data.BrokerID && data.Account == ref_data.Account && data.Symbol == ref_data.Symbol)
                                            {
                                                // Each match is queued on its own at ContextIdle
                                                // priority, so rows are added only after
                                                // higher-priority dispatcher work has run.
                                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                                                    (System.Threading.ThreadStart)delegate()
                                                    {
                                                        if (generation == searchGeneration)
                                                            DetailData.Add(data);
                                                    });
                                            }
                                        }
                                    }
                                    catch (System.Exception err)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + System.Environment.NewLine + err.StackTrace);
                                    }
                                }));

                        th.Start();
                    }                                                                                                                                                                                                                                                                                                                                                                                                                                                
                }
            }
            catch (System.Exception err)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, err.Message + System.Environment.NewLine + err.StackTrace);
            }            
        }
    }
}
