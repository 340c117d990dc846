// Stand-in for M2TimePicker's TimePicker: a date picker and a time box, with an enabled date range,
// disabled time ranges and a weekend switch, read back through TryGetTime.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace M2TimePicker
{
    public enum TimeInputType
    {
        /// <summary>Date with a 24-hour time, e.g. 13:45.</summary>
        DateAndTime,
        /// <summary>Date with a 12-hour time and minutes, e.g. 1:45 PM.</summary>
        TwelveHrAndMin
    }

    public class TimePicker : UserControl
    {
        private readonly ComboBox modeBox = new ComboBox { Margin = new Thickness(4), MinWidth = 110 };
        private readonly DatePicker datePicker = new DatePicker { Margin = new Thickness(4), MinWidth = 120 };
        private readonly TextBox timeBox = new TextBox { Margin = new Thickness(4), MinWidth = 80, VerticalContentAlignment = VerticalAlignment.Center };
        private readonly List<Tuple<DateTime, DateTime>> disabledRanges = new List<Tuple<DateTime, DateTime>>();
        private TimeInputType timeInputType = TimeInputType.TwelveHrAndMin;

        public TimePicker()
        {
            modeBox.Items.Add(TimeInputType.DateAndTime);
            modeBox.Items.Add(TimeInputType.TwelveHrAndMin);
            modeBox.SelectedItem = timeInputType;
            modeBox.SelectionChanged += (s, e) => TimeInputType = (TimeInputType)modeBox.SelectedItem;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(modeBox);
            panel.Children.Add(datePicker);
            panel.Children.Add(timeBox);
            Content = panel;
            SetDateTime(DateTime.Now);
        }

        public bool WeekendEnabled { get; set; } = true;

        /// <summary>Switching the mode rewrites a readable time in the new format.</summary>
        public TimeInputType TimeInputType
        {
            get { return timeInputType; }
            set
            {
                if (timeInputType == value) return;
                bool readable = TryParseTime(out TimeSpan time);
                timeInputType = value;
                modeBox.SelectedItem = value;
                if (readable) timeBox.Text = FormatTime(time);
            }
        }

        public void SetDateTime(DateTime dateTime)
        {
            datePicker.SelectedDate = dateTime.Date;
            timeBox.Text = FormatTime(dateTime.TimeOfDay);
        }

        /// <summary>Only dates from start to end (whole days) can be picked.</summary>
        public void SetEnabledTimeRange(DateTime start, DateTime end)
        {
            datePicker.DisplayDateStart = start.Date;
            datePicker.DisplayDateEnd = end.Date;
        }

        /// <summary>Times from start to end can't be picked; days it covers whole are blacked out in the calendar.</summary>
        public void SetDisableTimeRange(DateTime start, DateTime end)
        {
            disabledRanges.Add(Tuple.Create(start, end));
            DateTime firstWholeDay = start.TimeOfDay == TimeSpan.Zero ? start.Date : start.Date.AddDays(1);
            DateTime lastWholeDay = end.AddTicks(1).Date.AddDays(-1);
            if (firstWholeDay > lastWholeDay) return;
            DateTime? selected = datePicker.SelectedDate;
            if (selected.HasValue && selected.Value >= firstWholeDay && selected.Value <= lastWholeDay) datePicker.SelectedDate = null;
            datePicker.BlackoutDates.Add(new CalendarDateRange(firstWholeDay, lastWholeDay));
        }

        /// <summary>False when no date is picked, the time does not parse, or the result is outside the enabled range, in a disabled range or on a disabled weekend.</summary>
        public bool TryGetTime(out DateTime dateTime)
        {
            dateTime = default(DateTime);
            DateTime? date = datePicker.SelectedDate;
            if (!date.HasValue || !TryParseTime(out TimeSpan time)) return false;
            DateTime result = date.Value.Date + time;
            if (datePicker.DisplayDateStart.HasValue && result.Date < datePicker.DisplayDateStart.Value.Date) return false;
            if (datePicker.DisplayDateEnd.HasValue && result.Date > datePicker.DisplayDateEnd.Value.Date) return false;
            if (!WeekendEnabled && (result.DayOfWeek == DayOfWeek.Saturday || result.DayOfWeek == DayOfWeek.Sunday)) return false;
            foreach (var range in disabledRanges)
            {
                if (result >= range.Item1 && result <= range.Item2) return false;
            }
            dateTime = result;
            return true;
        }

        private string TimeFormat
        {
            get { return timeInputType == TimeInputType.TwelveHrAndMin ? "h:mm tt" : "HH:mm"; }
        }

        private string FormatTime(TimeSpan time)
        {
            return DateTime.Today.Add(time).ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        private bool TryParseTime(out TimeSpan time)
        {
            time = TimeSpan.Zero;
            if (!DateTime.TryParseExact(timeBox.Text.Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed)) return false;
            time = parsed.TimeOfDay;
            return true;
        }
    }
}
