/*
 * Modal time-entry window around an M2TimePicker control that keeps the last entered time and
 * input mode in static properties, so each new window opens with them. It returns a time through
 * DateTime with DialogResult true only when the user confirms a readable time. Cancel and a
 * mouse-up on the grid close the window with false, but they still save any readable time.
 */
using M2TimePicker;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace M2UIControl.Views
{
    /// <summary>
    /// TimePickerWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TimePickerWindow : Window
    {
        public DateTime DateTime { get; private set; }

        public static DateTime HoldTime { get; private set; }
        public static TimeInputType HoldTimeInputType { get; private set; } = TimeInputType.TwelveHrAndMin;

        public TimePickerWindow()
        {
            InitializeComponent();
            Loaded += TimePickerWindow_Loaded;
            timePicker.WeekendEnabled = false;
        }

        private void TimePickerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // default(DateTime) means no time has been held yet, so the picker keeps its own
            // initial value.
            if (HoldTime != default(DateTime))
            {
                timePicker.SetDateTime(HoldTime);
            }

            timePicker.TimeInputType = HoldTimeInputType;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                 DragMove();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (timePicker.TryGetTime(out DateTime dateTime))
            {
                HoldTime = dateTime;
            }

            HoldTimeInputType = timePicker.TimeInputType;
            this.DialogResult = false;
            Close();
        }

        private void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // An unreadable time keeps the window open and shows a message, and nothing is saved.
            if (timePicker.TryGetTime(out DateTime dateTime))
            {
                HoldTime = dateTime;

                DateTime = dateTime;
                HoldTimeInputType = timePicker.TimeInputType;
                this.DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("TimeError");
            }

            
        }

        private void Grid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any mouse release in this grid closes the window as cancelled, keeping a readable
            // time for the next window.
            if (timePicker.TryGetTime( out DateTime dateTime))
            {
                HoldTime = dateTime;
            }

            HoldTimeInputType = timePicker.TimeInputType;

            this.DialogResult = false;
            Close();
        }
    }
}
