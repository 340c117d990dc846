using System;
using System.Windows;
using I4Framework;

namespace Order
{
    /// <summary>
    /// Asks how much of a long option position to exercise and sends the request to the trade
    /// core as a general query, in the form the self-close requests take.
    /// </summary>
    public partial class ExerciseWindow : Window
    {
        private readonly PositionData positionData;

        public ExerciseWindow(PositionData pd)
        {
            InitializeComponent();
            positionData = pd;
            Owner = Application.Current.MainWindow;
            text_security.Text = pd.ProductName;
            intUpDown_qty.Maximum = pd.LongAvailable;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string msg = "SYMBOL=" + positionData.Symbol + "&VOLUME=" + intUpDown_qty.Value.GetValueOrDefault(1);
                string account = positionData.BrokerID + "-" + positionData.Account;
                ToggleButtons.TradeAPI.GeneralQuery(0, "EXERCISE", msg, 1, account);
                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "TradeAPI.GeneralQuery EXERCISE " + msg + " " + account });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            DialogResult = true;
        }
    }
}
