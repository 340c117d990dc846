/*
 * Holds the state behind three status lights, their combined lights and the clock texts of a WPF
 * menu bar, exposed as Prism bindable properties. Callers push an integer status per channel
 * through SetLightColor, which routes "Trade", "Quote" or "Message" to the matching setter. Each
 * setter then recomputes that channel's text and brush, the combined StatusAll and its brush, and,
 * for quote and message, StatusQuoteAndMessage and its brush. Time and date texts arrive through
 * UpdateMenuTime, UpdateReplayMenuTime and UpdateMenuDate, and the server time and date are
 * mirrored into the settings object held by the view's static self instance. Texts and brushes are
 * derived only inside the channel setters, so writing a backing field directly leaves them stale.
 */
using Prism.Mvvm;
using System;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows;

namespace WidgetsContainer.ViewModels
{
    /// <summary>
    /// Derives from Prism BindableBase, whose SetProperty stores the value and raises
    /// PropertyChanged under the calling property's name.
    /// </summary>
    public class WidgetsContainerControlViewModel : BindableBase
    {
        /// <summary>
        /// Only UpdateStatusAll recomputes this, so it keeps its default 0 until one of the three
        /// channel statuses first changes.
        /// </summary>
        private int _StatusAll;
        /// <summary>
        /// Recomputed only by UpdateStatusQuoteAndMessage, and like _StatusAll it starts at 0.
        /// </summary>
        private int _StatusQuoteAndMessage;
        /// <summary>
        /// The display strings stay null until the matching channel status first changes.
        /// </summary>
        private string _StatusTradeString;
        private string _StatusQuoteString;
        private string _StatusMessageString;
        /// <summary>
        /// Channel statuses start at -100. The brush methods map any value other than 1, 0 or -1 to
        /// Gray, and a combined status is -100 only when every input it compares is -100.
        /// </summary>
        private int _StatusTrade = -100;
        private int _StatusQuote = -100;
        private int _StatusMessage = -100;
        private SolidColorBrush _BrushTrade = Brushes.Gray;
        private SolidColorBrush _BrushQuote = Brushes.Gray;
        private SolidColorBrush _BrushMessage = Brushes.Gray;
        private SolidColorBrush _BrushAll = Brushes.Gray;
        private SolidColorBrush _BrushQuoteAndMessage = Brushes.Gray;
        /// <summary>
        /// Built once per type and shared by every instance. The brush methods assign these same
        /// references, so the equality checks in the brush setters compare references.
        /// </summary>
        public static SolidColorBrush brush_red = new System.Windows.Media.BrushConverter().ConvertFromString("#D0492D") as SolidColorBrush;
        public static SolidColorBrush brush_orange = new System.Windows.Media.BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
        public static SolidColorBrush brush_green = new System.Windows.Media.BrushConverter().ConvertFromString("#68AC4E") as SolidColorBrush;
        

        public WidgetsContainerControlViewModel()
        {
        }

        /// <summary>
        /// A new trade status refreshes its text and brush and the combined StatusAll and BrushAll.
        /// It does not touch StatusQuoteAndMessage, which ignores trade.
        /// </summary>
        public int StatusTrade
        {
            get => _StatusTrade;
            set
            {
                // The early return skips the four recomputations as well as the notification that
                // SetProperty would also suppress.
                if (_StatusTrade == value)
                {
                    return;
                }

                SetProperty(ref _StatusTrade, value);
                UpdateStatusTradeString();
                // UpdateStatusAll must run before UpdateBrushAll because the brush reads
                // StatusAll; swapped, the combined light would be colored from the previous
                // combined status.
                UpdateStatusAll();
                UpdateBrushTrade();
                UpdateBrushAll();
            }
        } 
        public int StatusQuote
        {
            get => _StatusQuote;
            set
            {
                if (_StatusQuote == value)
                {
                    return;
                }

                // Quote feeds both combined statuses, so both combine-then-brush pairs run below,
                // and each combine must come before its brush.
                SetProperty(ref _StatusQuote, value);
                UpdateStatusQuoteString();
                UpdateStatusAll();
                UpdateBrushQuote();
                UpdateBrushAll(); 
                UpdateStatusQuoteAndMessage();
                UpdateBrushQuoteAndMessage();
            }
        } 
        public int StatusMessage
        {
            get => _StatusMessage;
            set
            {
                if (_StatusMessage == value)
                {
                    return;
                }

                // Message feeds the same derived values as quote, in the same order.
                SetProperty(ref _StatusMessage, value);
                UpdateStatusMessageString();
                UpdateStatusAll();
                UpdateBrushMessage();
                UpdateBrushAll();
                UpdateStatusQuoteAndMessage();
                UpdateBrushQuoteAndMessage();
            }
        }
        /// <summary>
        /// Only the combine methods assign this. A value set from outside does not refresh BrushAll
        /// and is overwritten on the next channel change.
        /// </summary>
        public int StatusAll
        {
            get => _StatusAll;
            set
            {
                if (_StatusAll == value)
                {
                    return;
                }

                SetProperty(ref _StatusAll, value);
            }
        }
        /// <summary>
        /// Like StatusAll, a value set here from outside does not refresh BrushQuoteAndMessage.
        /// </summary>
        public int StatusQuoteAndMessage
        {
            get => _StatusQuoteAndMessage;
            set
            {
                if (_StatusQuoteAndMessage == value)
                {
                    return;
                }

                SetProperty(ref _StatusQuoteAndMessage, value);
            }
        }
        public string StatusTradeString
        {
            get => _StatusTradeString;
            set
            {
                if (_StatusTradeString == value)
                {
                    return;
                }

                SetProperty(ref _StatusTradeString, value);
            }
        }
        public string StatusQuoteString
        {
            get => _StatusQuoteString;
            set
            {
                if (_StatusQuoteString == value)
                {
                    return;
                }

                SetProperty(ref _StatusQuoteString, value);

            }
        }
        public string StatusMessageString
        {
            get => _StatusMessageString;
            set
            {
                if (_StatusMessageString == value)
                {
                    return;
                }

                SetProperty(ref _StatusMessageString, value);
            }
        }

        /// <summary>
        /// Assigned by UpdateBrushTrade; a brush set from outside lasts only until the next trade
        /// status change.
        /// </summary>
        public SolidColorBrush BrushTrade
        {
            get => _BrushTrade;
            set
            {
                if (_BrushTrade == value)
                {
                    return;
                }

                SetProperty(ref _BrushTrade, value);
            }
        }
        public SolidColorBrush BrushQuote
        {
            get => _BrushQuote;
            set
            {
                if (_BrushQuote == value)
                {
                    return;
                }
                SetProperty(ref _BrushQuote, value);
            }
        }
        public SolidColorBrush BrushMessage
        {
            get => _BrushMessage;
            set
            {
                if (_BrushMessage == value)
                {
                    return;
                }
                SetProperty(ref _BrushMessage, value);
            }
        }
        public SolidColorBrush BrushAll
        {
            get => _BrushAll;
            set
            {
                if (_BrushAll == value)
                {
                    return;
                }

                SetProperty(ref _BrushAll, value);
            }
        }

        public SolidColorBrush BrushQuoteAndMessage
        {
            get => _BrushQuoteAndMessage;
            set
            {
                if (_BrushQuoteAndMessage == value)
                {
                    return;
                }
                SetProperty(ref _BrushQuoteAndMessage, value);
            }
        }

        /// <summary>
        /// Combines the channel statuses: the result is 1 or -1 only when every compared channel
        /// holds that value, -100 when all still hold -100, and 0 for any mix. A channel at 0
        /// therefore always yields 0.
        /// </summary>
        private void UpdateStatusAll()
        {

            // A trade status of -2 removes trade from the comparison. For example, Trade -2, Quote
            // 1, Message 1 gives 1, while Trade -2, Quote 1, Message -100 gives 0.
            if (this.StatusTrade == -2)
            {
                if (this.StatusQuote == 1 && this.StatusMessage == 1)
                {
                    this.StatusAll = 1;
                }
                else if (this.StatusQuote == -1 && this.StatusMessage == -1)
                {
                    this.StatusAll = -1;
                }
                else if (this.StatusQuote == -100 && this.StatusMessage == -100)
                {
                    this.StatusAll = -100;
                }
                else
                {
                    this.StatusAll = 0;
                }
            }
            else
            {
                // Example: Trade 1, Quote 1, Message -1 matches none of the uniform cases and
                // yields 0, which UpdateBrushAll shows as brush_orange.
                if (this.StatusTrade == 1 && this.StatusQuote == 1 && this.StatusMessage == 1)
                {
                    this.StatusAll = 1;
                }
                else if (this.StatusTrade == -1 && this.StatusQuote == -1 && this.StatusMessage == -1)
                {
                    this.StatusAll = -1;
                }
                else if (this.StatusTrade == -100 && this.StatusQuote == -100 && this.StatusMessage == -100)
                {
                    this.StatusAll = -100;
                }
                else
                {
                    this.StatusAll = 0;
                }
            }
        }

        /// <summary>
        /// Uses the same agreement rule as UpdateStatusAll over quote and message alone, with no
        /// special case for -2, so Quote -2 with Message -2 gives 0.
        /// </summary>
        private void UpdateStatusQuoteAndMessage()
        {
            if (this.StatusQuote == 1 && this.StatusMessage == 1)
            {
                this.StatusQuoteAndMessage = 1;
            }
            else if (this.StatusQuote == -1 && this.StatusMessage == -1)
            {
                this.StatusQuoteAndMessage = -1;
            }
            else if (this.StatusQuote == -100 && this.StatusMessage == -100)
            {
                this.StatusQuoteAndMessage = -100;
            }
            else
            {
                this.StatusQuoteAndMessage = 0;
            }
        }

        /// <summary>
        /// Maps the trade status to localized text through resource keys with inline fallbacks.
        /// Both 0 and -1 use the MenuBar.Status.Error text, and -2 uses MenuBar.Status.NoLogin. Any
        /// other value, including the initial -100, gives an empty string.
        /// </summary>
        private void UpdateStatusTradeString()
        {
            if (this.StatusTrade == 1)
            {
                StatusTradeString = I4Framework.Func.GetResource("MenuBar.Status.Normal", "正常").ToString();
            }
            else if (this.StatusTrade == 0)
            {
                StatusTradeString = I4Framework.Func.GetResource("MenuBar.Status.Error", "异常").ToString();
            }
            else if (this.StatusTrade == -1)
            {
                StatusTradeString = I4Framework.Func.GetResource("MenuBar.Status.Error", "异常").ToString();
            }
            else if (this.StatusTrade == -2)
            {
                StatusTradeString = I4Framework.Func.GetResource("MenuBar.Status.NoLogin", "未登入").ToString();
            }
            else
            {
                StatusTradeString = "";
            }
        }


        /// <summary>
        /// Unlike the trade text, -2 has no text here and falls through to the empty string.
        /// </summary>
        private void UpdateStatusQuoteString()
        {
            if (this.StatusQuote == 1)
            {
                StatusQuoteString = I4Framework.Func.GetResource("MenuBar.Status.Normal", "正常").ToString();
            }
            else if (this.StatusQuote == 0)
            {
                StatusQuoteString = I4Framework.Func.GetResource("MenuBar.Status.Error", "异常").ToString();
            }
            else if (this.StatusQuote == -1)
            {
                StatusQuoteString = I4Framework.Func.GetResource("MenuBar.Status.Error", "异常").ToString();
            }
            else
            {
                StatusQuoteString = "";
            }
        }

        private void UpdateStatusMessageString()
        {
            if (this.StatusMessage == 1)
            {
                StatusMessageString = I4Framework.Func.GetResource("MenuBar.Status.Normal", "正常").ToString();
            }
            else if (this.StatusMessage == 0)
            {
                StatusMessageString = I4Framework.Func.GetResource("MenuBar.Status.Error", "异常").ToString();
            }
            else if (this.StatusMessage == -1)
            {
                StatusMessageString = I4Framework.Func.GetResource("MenuBar.Status.Error", "异常").ToString();
            }
            else
            {
                StatusMessageString = "";
            }
        }

        /// <summary>
        /// All five brush methods share this mapping: 1 to brush_green, 0 to brush_orange, -1 to
        /// brush_red and anything else to Gray. A trade status of -2 therefore shows Gray even
        /// though its text is set.
        /// </summary>
        private void UpdateBrushTrade()
        {
            if (this.StatusTrade == 1)
            {
                this.BrushTrade = brush_green;
            }
            else if (this.StatusTrade == 0)
            {
                this.BrushTrade = brush_orange;
            }
            else if (this.StatusTrade == -1)
            {
                this.BrushTrade = brush_red;

            }
            else
            {
                this.BrushTrade = Brushes.Gray;
            }
        }
        private void UpdateBrushQuote()
        {
            if (this.StatusQuote == 1)
            {
                this.BrushQuote = brush_green;
            }
            else if (this.StatusQuote == 0)
            {
                this.BrushQuote = brush_orange;
            }
            else if (this.StatusQuote == -1)
            {
                this.BrushQuote = brush_red;
            }
            else
            {
                this.BrushQuote = Brushes.Gray;
            }
        }
        private void UpdateBrushMessage()
        {
            if (this.StatusMessage == 1)
            {
                this.BrushMessage = brush_green;
            }
            else if (this.StatusMessage == 0)
            {
                this.BrushMessage = brush_orange;
            }
            else if (this.StatusMessage == -1)
            {
                this.BrushMessage = brush_red;
            }
            else
            {
                this.BrushMessage = Brushes.Gray;
            }
        }
        /// <summary>
        /// Reads StatusAll, so it is right only after UpdateStatusAll has run; for example, a
        /// StatusAll of -100 gives Gray.
        /// </summary>
        private void UpdateBrushAll()
        {
            if (this.StatusAll == 1)
            {
                this.BrushAll = brush_green;
            }
            else if (this.StatusAll == 0)
            {
                this.BrushAll = brush_orange;
            }
            else if (this.StatusAll == -1)
            {
                this.BrushAll = brush_red;
            }
            else
            {
                this.BrushAll = Brushes.Gray;
            }
        }

        /// <summary>
        /// Reads StatusQuoteAndMessage, so it must follow UpdateStatusQuoteAndMessage.
        /// </summary>
        private void UpdateBrushQuoteAndMessage()
        {
            if (this.StatusQuoteAndMessage == 1)
            {
                this.BrushQuoteAndMessage = brush_green;
            }
            else if (this.StatusQuoteAndMessage == 0)
            {
                this.BrushQuoteAndMessage = brush_orange;
            }
            else if (this.StatusQuoteAndMessage == -1)
            {
                this.BrushQuoteAndMessage = brush_red;
            }
            else
            {
                this.BrushQuoteAndMessage = Brushes.Gray;
            }
        }

        /// <summary>
        /// The type string must equal "Trade", "Quote" or "Message" exactly, since C# string == is
        /// ordinal and case-sensitive; for any other type only the log line is written. Exceptions
        /// from the log call or from the chained updates go to Trace and do not propagate.
        /// </summary>
        public void SetLightColor(string type, int status)
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "[SetLightColor] type=" + type + " status=" + status);
                if (type == "Trade")
                {
                    this.StatusTrade = status;
                }
                else if (type == "Quote")
                {
                    this.StatusQuote = status;
                }
                else if (type == "Message")
                {
                    this.StatusMessage = status;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts empty and is set by UpdateMenuTime.
        /// </summary>
        private string _LocalTime = "";
        public string LocalTime
        {

            get => _LocalTime;
            set
            {
                if (_LocalTime == value)
                {
                    return;
                }

                SetProperty(ref _LocalTime, value);
            }
        }

        private string _ServerTime = "";
        public string ServerTime
        {
            get => _ServerTime;
            set
            {
                if (_ServerTime == value)
                {
                    return;
                }

                SetProperty(ref _ServerTime, value);
                // Runs after the value is stored and notified, so if the static self or its
                // _gobalSetting is null, the throw leaves this property updated but not mirrored.
                WidgetsContainer.Views.WidgetsContainerControl.self._gobalSetting.ServerTime = _ServerTime;
            }
        }

        private string _ServerDate = "";
        public string ServerDate
        {
            get => _ServerDate;
            set
            {
                if (_ServerDate == value)
                {
                    return;
                }
                SetProperty(ref _ServerDate, value);
                // Mirrors the date the same way ServerTime mirrors the time, with the same
                // dependence on the static self instance.
                WidgetsContainer.Views.WidgetsContainerControl.self._gobalSetting.ServerDate = _ServerDate;
            }
        }
        /// <summary>
        /// Derives the server clock from the local clock plus an offset in seconds. With timeDiff
        /// -30 at local 10:00:00, ServerTime becomes 09:59:30 and LocalTime 10:00:00, both in
        /// 24-hour HH:mm:ss.
        /// </summary>
        public void UpdateMenuTime(int timeDiff)
        {
            try
            {
                // AddSeconds throws ArgumentOutOfRangeException if the result leaves the DateTime
                // range; the catch below logs it.
                DateTime serverTime = DateTime.Now.AddSeconds(timeDiff);
                ServerTime = serverTime.ToString("HH:mm:ss");

                LocalTime = DateTime.Now.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                WidgetsContainerModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the replay text as given, with no parsing or formatting, and the ServerTime setter
        /// still mirrors it.
        /// </summary>
        public void UpdateReplayMenuTime(string replayTime)
        {
            try
            {
                ServerTime = replayTime;
            }
            catch (Exception ex)
            {
                WidgetsContainerModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Takes the date text as given; the ServerDate setter mirrors it into the shared settings.
        /// </summary>
        public void UpdateMenuDate(string replayDate)
        {
            try
            {
                ServerDate = replayDate;
            }
            catch (Exception ex)
            {
                WidgetsContainerModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Resolved once when the instance is created, so the title follows a later resource change
        /// only if the setter is called.
        /// </summary>
        private string _WebSiteTitle = I4Framework.Func.GetResource("MenuBar.WebSite", "官网").ToString();
        public string WebSiteTitle
        {
            get => _WebSiteTitle;
            set
            {
                if (_WebSiteTitle == value)
                {
                    return;
                }
                SetProperty(ref _WebSiteTitle, value);
            }
        }
        /// <summary>
        /// The three visibility flags start Collapsed and change only through their setters.
        /// </summary>
        private Visibility _PageItemVisibility = Visibility.Collapsed;
        public Visibility PageItemVisibility
        {
            get => _PageItemVisibility;
            set
            {
                if (_PageItemVisibility == value)
                {
                    return;
                }
                SetProperty(ref _PageItemVisibility, value);
            }
        }
        private Visibility _SystemUpdateVisibility = Visibility.Collapsed;
        public Visibility SystemUpdateVisibility
        {
            get => _SystemUpdateVisibility;
            set
            {
                if (_SystemUpdateVisibility == value)
                {
                    return;
                }
                SetProperty(ref _SystemUpdateVisibility, value);
            }
        }
        private Visibility _ErrorReportListUpdateVisibility = Visibility.Collapsed;
        public Visibility ErrorReportListUpdateVisibility
        {
            get => _ErrorReportListUpdateVisibility;

            set
            {
                if (_ErrorReportListUpdateVisibility == value)
                {
                    return;
                }
                SetProperty(ref _ErrorReportListUpdateVisibility, value);
            }
        }
    }
}
