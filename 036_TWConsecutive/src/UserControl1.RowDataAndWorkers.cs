/*
 * Defines the grid row model for conditional orders, a column comparer for sorting those rows, and
 * a family of single-thread workers that rerun one UserControl1 method on demand. ConditionRowData
 * raises PropertyChanged from most setters so bound views refresh, while SmartSorter reads rows
 * through their column-name indexer and orders them numerically or as text. Each worker owns one
 * thread that waits on an auto-reset event, calls its view method, and loops until a shutdown
 * event is set. Start must run before Resume does anything useful, and Stop must run before Stop's
 * caller disposes the events. The Properties namespace adds a lazily created resource manager for
 * the assembly's resources.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace TWConsecutive
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl, IDisposable
    {
        public partial class ConditionRowData : INotifyPropertyChanged
        {
            /// <summary>
            /// Every setter in this class returns early when the new value equals the current one,
            /// so PropertyChanged fires only on a real change and rebinding the same value costs
            /// nothing.
            /// </summary>
            public string UserKey1
            {
                get { return _UserKey1; }
                set
                {
                    if (_UserKey1 == value) return;
                    _UserKey1 = value;
                    Notify("UserKey1");
                }
            }

            public string LoginID
            {
                get { return _LoginID; }
                set
                {
                    if (_LoginID == value) return;
                    _LoginID = value;
                    Notify("LoginID");
                }
            }

            public string ReportID
            {
                get { return _ReportID; }
                set
                {
                    if (_ReportID == value) return;
                    _ReportID = value;
                    Notify("ReportID");
                }
            }

            public string OrderID
            {
                get { return _OrderID; }
                set
                {
                    if (_OrderID == value) return;
                    _OrderID = value;
                    Notify("OrderID");
                }
            }

            public string ItsOdSeq
            {
                get { return _ItsOdSeq; }
                set
                {
                    if (_ItsOdSeq == value) return;
                    _ItsOdSeq = value;
                    Notify("ItsOdSeq");
                }
            }

            /// <summary>
            /// Both constructors start this at int.MinValue, so any first real value differs from
            /// it and raises a notification.
            /// </summary>
            public int ExecType
            {
                get { return _ExecType; }
                set
                {
                    if (_ExecType == value) return;
                    _ExecType = value;
                    Notify("ExecType");
                }
            }

            public bool UserStop
            {
                get { return _UserStop; }
                set
                {
                    if (_UserStop == value) return;
                    _UserStop = value;
                    Notify("UserStop");
                }
            }

            public bool Trigger
            {
                get { return _Trigger; }
                set
                {
                    if (_Trigger == value) return;
                    _Trigger = value;
                    Notify("Trigger");
                }
            }

            public bool ChkEnable
            {
                get { return _ChkEnable; }
                set
                {
                    if (_ChkEnable == value) return;
                    _ChkEnable = value;
                    Notify("ChkEnable");
                }
            }

            /// <summary>
            /// Unlike the properties above, this setter and those of ContIOCState, priceType1,
            /// priceType2 and PriceCondition raise no PropertyChanged, so a binding is not told
            /// when they change.
            /// </summary>
            public DateTime AddTime
            {
                get { return _AddTime; }
                set
                {
                    if (_AddTime == value) return;
                    _AddTime = value;
                }
            }

            public string ContIOCState
            {
                get { return _ContIOCState; }
                set
                {
                    if (_ContIOCState == value) return;
                    _ContIOCState = value;
                }
            }

            /// <summary>
            /// Read-only here; SymbolID1 and SymbolID2 expose no setter, so bindings can only read
            /// them.
            /// </summary>
            public string SymbolID1
            {
                get { return _symbolID1; }
            }

            public string SymbolID2
            {
                get { return _symbolID2; }
            }

            public int priceType1
            {
                get { return _priceType1; }
                set
                {
                    if (_priceType1 == value) return;
                    _priceType1 = value;
                }
            }
            public int priceType2
            {
                get { return _priceType2; }
                set
                {
                    if (_priceType2 == value) return;
                    _priceType2 = value;
                }
            }
            public int PriceCondition
            {
                get
                {
                    return _priceCondition;
                }
                set
                {
                    if (_priceCondition == value) return;
                    _priceCondition = value;
                }
            }
            /// <summary>
            /// The price is kept as a string and, unlike the price-type fields, its change is
            /// announced to bindings.
            /// </summary>
            public string StrategyPrice
            {
                get
                {
                    return _strategyPrice;
                }
                set
                {
                    if (_strategyPrice == value) return;
                    _strategyPrice = value;
                    Notify("StrategyPrice");
                }
            }


            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Starts a blank row: empty strings, zero quantities, both flags false and a per-row
            /// quantity dictionary.
            /// </summary>
            public ConditionRowData()
                : base()
            {
                this._StartStatus = false;
                this._AccMask = "";
                this._AccountName = "";
                this._SymbolName = "";
                this._OrderData = "";
                this._OrderQty = 0;
                this._CumQty = 0;
                this._LeaveQty = 0;
                this._TriggerCondition = "";
                this._Memo = "";
                this._NewOrder2 = "";
                this._Section = "";
                this._UserKey1 = "";
                this._LoginID = "";
                this._ReportID = "";
                this._OrderID = "";
                this._ItsOdSeq = "";
                this._ExecType = int.MinValue;
                this._UserStop = false;
                this._Trigger = false;
                // The parameterless row is stamped with the current UTC time, while the other
                // constructor keeps whatever DateTime the caller passes, including its kind.
                this._AddTime = DateTime.UtcNow;
                this._ContIOCState = "";
                this._ShowOrderData = "";
                // Each row gets its own dictionary, so no two rows share cumulative-quantity
                // entries.
                this.Dict_CumQty = new Dictionary<string, int>();
            }

            /// <summary>
            /// Takes the display and quantity fields from the caller and resets the order-tracking
            /// fields (UserKey1 through ItsOdSeq, ExecType, flags) to the same defaults as the
            /// parameterless constructor.
            /// </summary>
            public ConditionRowData(bool StartStatus, string AccountName, string strAccMask, string SymbolName, string OrderData, int OrderQty, int CumQty, int LeaveQty, string TriggerCondition, string Memo, DateTime dt)
                : base()
            {
                this._StartStatus = StartStatus;
                this._AccountName = AccountName;
                this._AccMask = strAccMask;
                this._SymbolName = SymbolName;

                this._OrderData = OrderData;
                this._OrderQty = OrderQty;
                this._ShowOrderData = "";
                this._CumQty = CumQty;
                this._LeaveQty = LeaveQty;
                this._TriggerCondition = TriggerCondition;
                this._Memo = Memo;
                this._NewOrder2 = "";
                this._Section = "";
                this._UserKey1 = "";
                this._LoginID = "";
                this._ReportID = "";
                this._OrderID = "";
                this._ItsOdSeq = "";
                this._ExecType = int.MinValue;
                this._UserStop = false;
                this._Trigger = false;
                this._AddTime = dt;
                this._ContIOCState = "";
                this.Dict_CumQty = new Dictionary<string, int>();
            }

            /// <summary>
            /// Raises PropertyChanged only when at least one handler is attached; with none, a
            /// change is silent.
            /// </summary>
            protected void Notify(string propName)
            {
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        ///// <summary>
        ///// 比較排序使用
        ///// </summary>
        public class SmartSorter : System.Collections.IComparer
        {
            /// <summary>
            /// Column key handed to the row indexer for both rows on every comparison.
            /// </summary>
            private string _colName;
            public System.ComponentModel.ListSortDirection _direction { get; private set; }

            /// <summary>
            /// Direction and column are fixed for the sorter's lifetime; a new sort order needs a
            /// new instance.
            /// </summary>
            public SmartSorter(System.ComponentModel.ListSortDirection direction, string colName)
            {
                this._direction = direction; this._colName = colName;
            }

            /// <summary>
            /// Reads the column from both rows, strips rank arrows and a percent sign, then puts
            /// empty or "-" values last, compares numerically if either side parses as a decimal,
            /// and otherwise compares text.
            /// </summary>
            public int Compare(object x, object y)
            {
                try
                {
                    // The as casts yield null for any object that is not a ConditionRowData; the
                    // indexer call below then throws, the catch logs it and the pair compares as
                    // equal.
                    ConditionRowData CD1 = x as ConditionRowData;
                    ConditionRowData CD2 = y as ConditionRowData;

                    // A null value sorts before a non-null one in both directions; two nulls
                    // compare as equal.
                    if (CD1[_colName] == null)
                        return CD2[_colName] == null ? 0 : -1;
                    else if (CD2[_colName] == null)
                        return 1;

                    // Values are compared as their string forms, so numbers, text and symbols all
                    // go through the same parsing below.
                    string CD1Value = CD1[_colName].ToString();
                    string CD2Value = CD2[_colName].ToString();

                    //去除排行用的▲▼
                    if (CD1Value.Contains("▲"))
                        CD1Value = (CD1Value.Split('▲'))[1];
                    else if (CD1Value.Contains("▼"))
                        CD1Value = ("-" + (CD1Value.Split('▼'))[1]);

                    // When a percent sign appears anywhere, the final character is dropped, so
                    // "2.5%" becomes "2.5".
                    if (CD1Value.Contains("%"))
                        CD1Value = CD1Value.Remove(CD1Value.Length - 1, 1);

                    if (CD2Value.Contains("▲"))
                        CD2Value = (CD2Value.Split('▲'))[1];
                    else if (CD2Value.Contains("▼"))
                        CD2Value = ("-" + (CD2Value.Split('▼'))[1]);

                    if (CD2Value.Contains("%"))
                        CD2Value = CD2Value.Remove(CD2Value.Length - 1, 1);

                    // TryParse writes 0 to its output when parsing fails, and it uses the current
                    // culture's number format.
                    decimal iCD1, iCD2 = 0;
                    bool isCD1 = decimal.TryParse(CD1Value, out iCD1);
                    bool isCD2 = decimal.TryParse(CD2Value, out iCD2);

                    //代表無結果
                    if (CD1Value.Equals("-") || CD1Value.Equals(""))
                        return (CD2Value.Equals("-") || CD2Value.Equals("")) ? 0 : 1;

                    if (CD2Value.Equals("-") || CD2Value.Equals(""))
                        return -1;


                    // Text is compared only when neither value parses; string CompareTo is
                    // culture-sensitive, and descending order just swaps the operands.
                    if (!isCD1 && !isCD2) //比較文字
                    {
                        if (_direction == ListSortDirection.Ascending)
                            return CD1Value.CompareTo(CD2Value);
                        else
                            return CD2Value.CompareTo(CD1Value);
                    }
                    else                  //比較數值    
                    {
                        // This branch also runs when only one side parses, and the unparsed side
                        // counts as 0; for example "abc" against "5" ascending compares 0 with 5
                        // and returns -1.
                        if (_direction == ListSortDirection.Ascending)
                            return iCD1.CompareTo(iCD2);
                        else
                            return iCD2.CompareTo(iCD1);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception during comparison is logged through the framework logger
                    // rather than thrown to the sorting caller.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                // Reached only after a caught exception, making the failed pair compare as equal.
                return 0;
            }

        }
    }

    /// <summary>
    /// 一次只開啟一個執行緒，用來更新下單使用的price
    /// </summary>
    /// 
    class Widget_UpdateStrategyPrice : IDisposable
    {
        /// <summary>
        /// The control whose doUpdateStrategyPrice method the worker thread calls.
        /// </summary>
        UserControl1 view;
        private System.Threading.Thread _thread;
        // This flag will help us stop the thread
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        // This flag will help us pause the thread
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Widget_UpdateStrategyPrice(UserControl1 view)
        {
            this.view = view;
        }


        /// <summary>
        /// Each pass blocks until the pause event is signaled, runs one update, then checks the
        /// shutdown event without waiting; the loop ends only after an update finishes with
        /// shutdown set.
        /// </summary>
        public void Job()
        {
            do
            {
                // The auto-reset event starts signaled, so the first pass runs immediately after
                // Start; WaitOne then resets it and later passes wait for Resume.
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);
                view.doUpdateStrategyPrice(null);
            } while (_shutdownEvent.WaitOne(0) == false);
        }


        /// <summary>
        /// The thread is created with default settings, so it is a foreground thread that keeps the
        /// process alive until Stop ends the loop; Start is meant to be called once.
        /// </summary>
        public void Start()
        {
            // Construct a thread with our Job function and start it.
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(Job));
            _thread.Start();
        }

        /// <summary>
        /// Several Resume calls made while an update is running collapse into one signal, so they
        /// cause a single further update rather than one each.
        /// </summary>
        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Setting the pause event wakes a thread blocked in Job; it then runs the view method once
        /// more before seeing shutdown and exiting, and Join waits for that call to finish, so Stop
        /// must not be called from the worker thread itself.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
        /// <summary>
        /// Releases both events; Job waits on them, so Stop should complete first.
        /// </summary>
        public void Dispose()
        {
            _shutdownEvent.Dispose();
            _pauseEvent.Dispose();
        }
    }


    /// <summary>
    ///  定時取消即時訂閱的KillThread
    /// </summary>
    /// 
    class Widget_CheckUnSub : IDisposable
    {
        /// <summary>
        /// Same structure as Widget_UpdateStrategyPrice, driving doCheckUnsub instead.
        /// </summary>
        UserControl1 view;
        private System.Threading.Thread _thread;
        // This flag will help us stop the thread
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        // This flag will help us pause the thread
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Widget_CheckUnSub(UserControl1 view)
        {
            this.view = view;
        }


        /// <summary>
        /// Runs doCheckUnsub once at start and then once per Resume signal until Stop sets the
        /// shutdown event.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);
                // The view method receives null as its argument on every pass.
                view.doCheckUnsub(null);
            } while (_shutdownEvent.WaitOne(0) == false);
        }


        public void Start()
        {
            // Construct a thread with our Job function and start it.
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(Job));
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            // Shutdown is set before the pause event so the woken thread sees it after its final
            // pass and leaves the loop.
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
        public void Dispose()
        {
            _shutdownEvent.Dispose();
            _pauseEvent.Dispose();
        }
    }







    /// <summary>
    /// Same pause-and-shutdown worker, repeatedly running doChangeSymbolOPT2 on its own thread.
    /// </summary>
    class Widget_ChangeSymbolOPT2 : IDisposable
    {
        UserControl1 view;
        private System.Threading.Thread _thread;
        // This flag will help us stop the thread
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        // This flag will help us pause the thread
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Widget_ChangeSymbolOPT2(UserControl1 view)
        {
            this.view = view;
        }


        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);
                // Calls the view method on this worker thread, not the UI thread.
                view.doChangeSymbolOPT2(null);
            } while (_shutdownEvent.WaitOne(0) == false);
        }


        public void Start()
        {
            // Construct a thread with our Job function and start it.
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(Job));
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            // Blocks the caller until the current or final doChangeSymbolOPT2 pass returns.
            _thread.Join();
        }
        public void Dispose()
        {
            _shutdownEvent.Dispose();
            _pauseEvent.Dispose();
        }
    }


    /// <summary>
    /// Same worker pattern, running DoLoadStrategy on each signal.
    /// </summary>
    class Worker_LoadStrategy : IDisposable
    {
        UserControl1 view;
        private System.Threading.Thread _thread;
        // This flag will help us stop the thread
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        // This flag will help us pause the thread
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Worker_LoadStrategy(UserControl1 view)
        {
            this.view = view;
        }


        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);
                // Each pass passes null; a pass runs only after Start or a Resume signal.
                view.DoLoadStrategy(null);
            } while (_shutdownEvent.WaitOne(0) == false);
        }


        public void Start()
        {
            // Construct a thread with our Job function and start it.
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(Job));
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            // Join waits until the last DoLoadStrategy call returns and the loop exits.
            _thread.Join();
        }
        public void Dispose()
        {
            _shutdownEvent.Dispose();
            _pauseEvent.Dispose();
        }
    }

    /// <summary>
    /// Same worker pattern, running DoExecutionReport on each signal.
    /// </summary>
    class Worker_ExecutionReport : IDisposable
    {
        UserControl1 view;
        private System.Threading.Thread _thread;
        // This flag will help us stop the thread
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        // This flag will help us pause the thread
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Worker_ExecutionReport(UserControl1 view)
        {
            this.view = view;
        }


        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);
                // Requests arriving while a report pass is running merge into one pending pass
                // because the auto-reset event holds at most one signal.
                view.DoExecutionReport(null);
            } while (_shutdownEvent.WaitOne(0) == false);
        }


        public void Start()
        {
            // Construct a thread with our Job function and start it.
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(Job));
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            // Blocks until the final DoExecutionReport pass completes.
            _thread.Join();
        }
        public void Dispose()
        {
            _shutdownEvent.Dispose();
            _pauseEvent.Dispose();
        }
    }
    /// <summary>
    /// 一次只開啟一個執行緒，避免同時間大量行情資料進來時更改GridViewSize當機
    /// </summary>
    /// 
    public class Widget_ColumnSizeChange
    {
        /// <summary>
        /// The control whose doColumnSizeChange is run; column resizing happens only on this one
        /// thread, one pass at a time.
        /// </summary>
        UserControl1 view;
        private System.Threading.Thread _thread;

        // This flag will help us stop the thread
        private System.Threading.ManualResetEvent _shutdownEvent = new System.Threading.ManualResetEvent(false);
        // This flag will help us pause the thread
        private System.Threading.AutoResetEvent _pauseEvent = new System.Threading.AutoResetEvent(true);

        public Widget_ColumnSizeChange(UserControl1 view)
        {
            this.view = view;
        }


        /// <summary>
        /// A burst of Resume calls yields at most one extra doColumnSizeChange pass after the
        /// current one, because the auto-reset event holds at most one signal.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(System.Threading.Timeout.Infinite);
                view.doColumnSizeChange(null);

            } while (_shutdownEvent.WaitOne(0) == false);
        }


        public void Start()
        {
            // Construct a thread with our Job function and start it.
            _thread = new System.Threading.Thread(new System.Threading.ThreadStart(Job));
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            // Blocks until the last doColumnSizeChange pass returns and the loop exits.
            _thread.Join();
        }

    }
}

    namespace TWConsecutive.Properties
    {
        /// <summary>
        ///   代表強型別資源類別，用於查閱當地語系化的字串等等。
        /// </summary>
        // 這個類別是自動利用 StronglyTypedResourceBuilder
        // 這類工具透過類似 ResGen 或 Visual Studio 的工具，從
        // .ResX 檔建立。
        // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
        // (以 /str 作為命令列選項)，或重建您的 VS 專案。
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal class Resources
        {

            /// <summary>
            /// Cached manager, created on first read of ResourceManager and reused afterwards.
            /// </summary>
            private static global::System.Resources.ResourceManager resourceMan;

            /// <summary>
            /// Culture override stored by the Culture property; it stays null until a caller sets
            /// it.
            /// </summary>
            private static global::System.Globalization.CultureInfo resourceCulture;

            [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            internal Resources()
            {
            }

            /// <summary>
            ///   傳回這個類別使用的快取 ResourceManager 執行個體。
            /// </summary>
            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Resources.ResourceManager ResourceManager
            {
                get
                {
                    // Created lazily so the manager is built only when a resource is first looked
                    // up.
                    if ((resourceMan == null))
                    {
                        // Resources are looked up under the base name
                        // TWConsecutive.Properties.Resources in the assembly that contains this
                        // class.
                        global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TWConsecutive.Properties.Resources", typeof(Resources).Assembly);
                        resourceMan = temp;
                    }
                    return resourceMan;
                }
            }

            /// <summary>
            ///   覆寫目前執行緒的 CurrentUICulture 屬性，對
            ///   所有使用這個強類型資源類別的資源查閱執行緒。
            /// </summary>
            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Globalization.CultureInfo Culture
            {
                get
                {
                    // Returns the stored override, or null when none has been set.
                    return resourceCulture;
                }
                set
                {
                    resourceCulture = value;
                }
            }
        }
    }
