/*
 * Shows one execution report as a row: its leaves quantity, a type label and optional number
 * parsed from UserKey1, and a coloured path whose brush comes from CombatFlashView. Clicking the
 * row's button sends a cancel for the report ID through the module's order service. It then
 * removes the row from its parent ListBox and closes the view's floating report tip once that list
 * is empty. Exceptions raised in the click handler are logged, not rethrown.
 */
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CombatFlash.Views
{
    public partial class ReportListItem : UserControl
    {
        ExecutionReport m_report;
        CombatFlashView m_view;
        private readonly Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs = CombatFlashModule.CommonLogs;
        public ReportListItem(ExecutionReport report, CombatFlashView view)
        {
            InitializeComponent();
            m_report = report;
            m_view = view;
            this.text_qty.Text = report.LeavesQty.ToString();
            // Only keys starting with "CombatFlash" set type, number and colour; other reports
            // show just the quantity. For example, "CombatFlash.SL#12" gives type "SL" and number
            // 12.
            if (report.UserKey1 != null && report.UserKey1.StartsWith("CombatFlash"))
            {
                string[] source = report.UserKey1.Split('#');
                string text = source[0].Replace("CombatFlash.", "");
                this.text_type.Text = text;
                int num = 0;
                if (report.UserKey1.Split('#').Length > 1)
                {
                    // A failed parse leaves num at 0, so no number is shown.
                    int.TryParse(report.UserKey1.Split('#')[1], out num);
                }
                if (num > 0)
                {
                    this.text_id.Text = num.ToString();
                }
                // Limited orders are always shown as "L", whatever type the key holds.
                if (report.OrderType == Puzzle.Predefine.Enum.Services.Order.OrderType.Limited)
                {
                    this.text_type.Text = "L";
                    this.path.Fill = CombatFlashView.brush_L;
                }
                else
                {
                    switch (text)
                    {
                        case "SL":
                            this.path.Fill = CombatFlashView.brush_SL;
                            // Each return ends the constructor, skipping the "L" fallback below.
                            return;
                        case "SP":
                            this.path.Fill = CombatFlashView.brush_SP;
                            return;
                        case "TS":
                            this.path.Fill = CombatFlashView.brush_TS;
                            return;
                        case "O":
                            this.path.Fill = CombatFlashView.brush_O;
                            return;
                        case "T":
                            this.path.Fill = CombatFlashView.brush_T;
                            return;
                        case "sm":
                            this.path.Fill = CombatFlashView.brush_sm;
                            return;
                        case "sl":
                            this.path.Fill = CombatFlashView.brush_sl;
                            return;
                    }
                    // Any type not listed above is displayed as "L".
                    this.path.Fill = CombatFlashView.brush_L;
                    this.text_type.Text = "L";
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.CommonLogs.Debug(this, "[Button_Click] ReportID=" + m_report.ReportID);
                CombatFlashModule.OrderService.CancelOrder(m_report.ReportID, "");
                // If the parent is not a ListBox, the cancel is still sent but the row stays.
                ListBox listBox = base.Parent as ListBox;
                if (listBox != null)
                {
                    if (listBox.Items.Contains(this))
                    {
                        listBox.Items.Remove(this);
                    }
                    // This runs after the removal, so the tip closes when the last row goes.
                    if (listBox.Items.Count == 0)
                    {
                        m_view.floatingTipReport.IsOpen = false;
                    }
                }
            }
            catch (Exception exception)
            {
                this.CommonLogs.Error(this, exception);
            }
        }
    }
}
