/*
 * Models one price row of a selection grid: a price string, an optional suffix (SetPRIADJ), and
 * for each of eleven month columns an Enable flag plus call and put check flags. The constructor
 * parses the price into PriceDecimal once. SetPriceCheckBox turns columns on or off by a one-based
 * number, and GetChooseSymbol combines the checked, enabled columns with a GridData's month labels
 * into symbol strings. PriceShow derives a formatted price from Price, SetPRIADJ and
 * MainWindow.digit_len. All properties except dataobj and PriceShow skip equal values and raise
 * PropertyChanged with their own name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ProductSelector2
{
    public class PriceData: INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises nothing when no handler is attached; otherwise passes this row and the property
		/// name.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
		//===宣告變數區===
		private string _Price = " ";

		/// <summary>
		/// Suffix text carried on the price string; empty means the price is parsed as a plain
		/// number.
		/// </summary>
		private string _SetPRIADJ = "";

		/// <summary>
		/// Parsed once in the constructor; later Price changes do not recompute it, and only the
		/// PriceDecimal setter changes it.
		/// </summary>
		private decimal _PriceDecimal;

		private string _RowTitle;

		/// <summary>
		/// Call and put flags for each month column; GetChooseSymbol reads them only where the
		/// matching Enable flag is true.
		/// </summary>
		private bool _NowMonthCallCheck;

		private bool _NowMonthPutCheck;

		private bool _NextMonthCallCheck;

		private bool _NextMonthPutCheck;

		private bool _Next2MonthCallCheck;

		private bool _Next2MonthPutCheck;

		private bool _Next3MonthCallCheck;

		private bool _Next3MonthPutCheck;

		private bool _Next4MonthCallCheck;

		private bool _Next4MonthPutCheck;

		private bool _Next5MonthCallCheck;

		private bool _Next5MonthPutCheck;

		private bool _Next6MonthCallCheck;

		private bool _Next6MonthPutCheck;

		private bool _Next7MonthCallCheck;

		private bool _Next7MonthPutCheck;

		private bool _Next8MonthCallCheck;

		private bool _Next8MonthPutCheck;

		private bool _Next9MonthCallCheck;

		private bool _Next9MonthPutCheck;

		private bool _Next10MonthCallCheck;

		private bool _Next10MonthPutCheck;

		/// <summary>
		/// Column enable flags, set through SetPriceCheckBox or directly; all start false, so a new
		/// row produces no symbols.
		/// </summary>
		private bool _EnableNowMonth;

		private bool _EnableNextMonth;

		private bool _EnableNext2Month;

		private bool _EnableNext3Month;

		private bool _EnableNext4Month;

		private bool _EnableNext5Month;

		private bool _EnableNext6Month;

		private bool _EnableNext7Month;

		private bool _EnableNext8Month;

		private bool _EnableNext9Month;

		private bool _EnableNext10Month;

		/// <summary>
		/// Points back at this row unless it is replaced through the dataobj setter.
		/// </summary>
		private object _dataobj;

		//===建構子===
		public PriceData(string price, string setpriadj, int digitLen = 1)
		{
			this._dataobj = this;
			// The raw price is stored unchanged with its suffix included; Price, PriceShow and the
			// symbols all work from this string.
			this._Price = price;
			this._SetPRIADJ = setpriadj;
			// A non-empty suffix is removed wherever it occurs before parsing: price "150.5X" with
			// suffix "X" gives 150.5. A null suffix also passes this test and makes Replace throw.
			if (this._SetPRIADJ != "")
			{
				// decimal.Parse uses the current culture and throws FormatException if the
				// remaining text is not a number, so construction fails for an unparsable price.
				this._PriceDecimal = decimal.Parse(price.Replace(this._SetPRIADJ, ""));
				// Returning here keeps the plain parse below from running on text that still
				// contains the suffix.
				return;
			}
			this._PriceDecimal = decimal.Parse(price);
		}


		//===自用函數區===
		public void SetPriceCheckBox(int month, bool boolset = true)
		{
			// Columns are numbered from 1: 1 is NowMonth and 11 is Next10Month, one above the
			// index GridData.SetData uses for the same column. Any other number, including 0,
			// changes nothing.
			switch (month)
			{
				case 1:
					this.EnableNowMonth = boolset;
					return;
				case 2:
					this.EnableNextMonth = boolset;
					return;
				case 3:
					// Example: SetPriceCheckBox(3) enables Next2Month because boolset defaults to
					// true, and SetPriceCheckBox(3, false) disables it.
					this.EnableNext2Month = boolset;
					return;
				case 4:
					this.EnableNext3Month = boolset;
					return;
				case 5:
					this.EnableNext4Month = boolset;
					return;
				case 6:
					this.EnableNext5Month = boolset;
					return;
				case 7:
					this.EnableNext6Month = boolset;
					return;
				case 8:
					this.EnableNext7Month = boolset;
					return;
				case 9:
					this.EnableNext8Month = boolset;
					return;
				case 10:
					this.EnableNext9Month = boolset;
					return;
				case 11:
					this.EnableNext10Month = boolset;
					return;
				default:
					return;
					
			}
		}

		/// <summary>
		/// GD is read only when an enabled column has a checked box, so a null GD throws
		/// NullReferenceException only in that case.
		/// </summary>
		public List<string> GetChooseSymbol(GridData GD)
		{
			// Symbols are added column by column from NowMonth to Next10Month, with call before
			// put inside a column, so the list order is fixed; if nothing is both enabled and
			// checked, the list is empty.
			List<string> list = new List<string>();
			// Check flags in a disabled column are ignored even when true.
			if (this.EnableNowMonth)
			{
				int tmpint;
				if (this.NowMonthCallCheck)
				{
					// A numeric NowMonth label gets "20" put back in front: label "2405" with
					// Price "17000" gives "202405.C.17000". Any other label, null included, gives
					// "HOT.C." followed by the price.
					if (int.TryParse(GD.NowMonth, out tmpint))
					{
						// Price is used as stored, suffix included, rather than PriceShow, so
						// digit_len has no effect on the symbol.
						list.Add("20" + GD.NowMonth + ".C." + this.Price);
					}
					else
					{
						list.Add("HOT.C." + this.Price);
					}
				}
				if (this.NowMonthPutCheck)
				{
					// The put branch repeats the same test and yields "202405.P.17000" or "HOT.P."
					// followed by the price.
					if (int.TryParse(GD.NowMonth, out tmpint))
					{
						list.Add("20" + GD.NowMonth + ".P." + this.Price);
					}
					else
					{
						list.Add("HOT.P." + this.Price);
					}
				}
			}
			if (this.EnableNextMonth)
			{
				if (this.NextMonthCallCheck)
				{
					// The later columns always prepend "20" without checking the label; a null
					// label gives "20.C." plus the price, because concatenation treats null as
					// empty.
					list.Add("20" + GD.NextMonth + ".C." + this.Price);
				}
				if (this.NextMonthPutCheck)
				{
					list.Add("20" + GD.NextMonth + ".P." + this.Price);
				}
			}
			if (this.EnableNext2Month)
			{
				if (this.Next2MonthCallCheck)
				{
					list.Add("20" + GD.Next2Month + ".C." + this.Price);
				}
				if (this.Next2MonthPutCheck)
				{
					list.Add("20" + GD.Next2Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext3Month)
			{
				if (this.Next3MonthCallCheck)
				{
					list.Add("20" + GD.Next3Month + ".C." + this.Price);
				}
				if (this.Next3MonthPutCheck)
				{
					list.Add("20" + GD.Next3Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext4Month)
			{
				if (this.Next4MonthCallCheck)
				{
					list.Add("20" + GD.Next4Month + ".C." + this.Price);
				}
				if (this.Next4MonthPutCheck)
				{
					list.Add("20" + GD.Next4Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext5Month)
			{
				if (this.Next5MonthCallCheck)
				{
					list.Add("20" + GD.Next5Month + ".C." + this.Price);
				}
				if (this.Next5MonthPutCheck)
				{
					list.Add("20" + GD.Next5Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext6Month)
			{
				if (this.Next6MonthCallCheck)
				{
					list.Add("20" + GD.Next6Month + ".C." + this.Price);
				}
				if (this.Next6MonthPutCheck)
				{
					list.Add("20" + GD.Next6Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext7Month)
			{
				if (this.Next7MonthCallCheck)
				{
					list.Add("20" + GD.Next7Month + ".C." + this.Price);
				}
				if (this.Next7MonthPutCheck)
				{
					list.Add("20" + GD.Next7Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext8Month)
			{
				if (this.Next8MonthCallCheck)
				{
					list.Add("20" + GD.Next8Month + ".C." + this.Price);
				}
				if (this.Next8MonthPutCheck)
				{
					list.Add("20" + GD.Next8Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext9Month)
			{
				if (this.Next9MonthCallCheck)
				{
					list.Add("20" + GD.Next9Month + ".C." + this.Price);
				}
				if (this.Next9MonthPutCheck)
				{
					list.Add("20" + GD.Next9Month + ".P." + this.Price);
				}
			}
			if (this.EnableNext10Month)
			{
				if (this.Next10MonthCallCheck)
				{
					list.Add("20" + GD.Next10Month + ".C." + this.Price);
				}
				if (this.Next10MonthPutCheck)
				{
					list.Add("20" + GD.Next10Month + ".P." + this.Price);
				}
			}
			// Each call builds and returns a new list; the row keeps no reference to it.
			return list;
		}


		//===內容物件區===

		public string SetPRIADJ
		{
			get
			{
				return this._SetPRIADJ;
			}
			set
			{
				// Changing SetPRIADJ raises only SetPRIADJ; PriceShow is re-announced by the Price
				// setter, and PriceDecimal is not recomputed.
				if (this._SetPRIADJ == value)
				{
					return;
				}
				this._SetPRIADJ = value;
				this.Notify("SetPRIADJ");
			}
		}

		public string Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				if (this._Price == value)
				{
					return;
				}
				this._Price = value;
				this.Notify("Price");
				// PriceShow is derived from Price, so this second event tells bindings to read it
				// again.
				this.Notify("PriceShow");
			}
		}

		public string PriceShow
		{
			get
			{
				// A failed TryParse leaves value at 0, so unparsable text shows as zero in the
				// chosen format instead of throwing.
				decimal value = default(decimal);
				if (this.SetPRIADJ != "")
				{
					// Removes every occurrence of the suffix before parsing, as the constructor
					// does.
					decimal.TryParse(this.Price.Replace(this.SetPRIADJ, ""), out value);
				}
				else
				{
					decimal.TryParse(this.Price, out value);
				}
				// The format string is built on each read: digit_len 2 gives "{0:F2}", so "150.5X"
				// with suffix "X" shows as "150.50X". A changed digit_len appears only when
				// PriceShow is read again.
				return string.Format("{0:F" + MainWindow.digit_len.ToString() + "}", value) + this.SetPRIADJ;
			}
			// Assignments are discarded and raise no event; the shown text changes only through
			// Price.
			set
			{
				
			}
		}

		public decimal PriceDecimal
		{
			get
			{
				return this._PriceDecimal;
			}
			set
			{
				// Setting PriceDecimal does not touch Price or PriceShow; after construction the
				// number and the text stay independent.
				if (this._PriceDecimal == value)
				{
					return;
				}
				this._PriceDecimal = value;
				this.Notify("PriceDecimal");
			}
		}

		public string RowTitle
		{
			get
			{
				return this._RowTitle;
			}
			set
			{
				// RowTitle is only stored and announced; nothing in this class reads it.
				if (this._RowTitle == value)
				{
					return;
				}
				this._RowTitle = value;
				this.Notify("RowTitle");
			}
		}

		public bool NowMonthCallCheck
		{
			get
			{
				return this._NowMonthCallCheck;
			}
			set
			{
				// Every check flag uses this pattern: an equal value returns early, and otherwise
				// the field changes and PropertyChanged carries the property's name.
				if (this._NowMonthCallCheck == value)
				{
					return;
				}
				this._NowMonthCallCheck = value;
				this.Notify("NowMonthCallCheck");
			}
		}

		public bool NowMonthPutCheck
		{
			get
			{
				return this._NowMonthPutCheck;
			}
			set
			{
				if (this._NowMonthPutCheck == value)
				{
					return;
				}
				this._NowMonthPutCheck = value;
				this.Notify("NowMonthPutCheck");
			}
		}

		public bool NextMonthCallCheck
		{
			get
			{
				return this._NextMonthCallCheck;
			}
			set
			{
				if (this._NextMonthCallCheck == value)
				{
					return;
				}
				this._NextMonthCallCheck = value;
				this.Notify("NextMonthCallCheck");
			}
		}

		public bool NextMonthPutCheck
		{
			get
			{
				return this._NextMonthPutCheck;
			}
			set
			{
				if (this._NextMonthPutCheck == value)
				{
					return;
				}
				this._NextMonthPutCheck = value;
				this.Notify("NextMonthPutCheck");
			}
		}

		public bool Next2MonthCallCheck
		{
			get
			{
				return this._Next2MonthCallCheck;
			}
			set
			{
				if (this._Next2MonthCallCheck == value)
				{
					return;
				}
				this._Next2MonthCallCheck = value;
				this.Notify("Next2MonthCallCheck");
			}
		}

		public bool Next2MonthPutCheck
		{
			get
			{
				return this._Next2MonthPutCheck;
			}
			set
			{
				if (this._Next2MonthPutCheck == value)
				{
					return;
				}
				this._Next2MonthPutCheck = value;
				this.Notify("Next2MonthPutCheck");
			}
		}

		public bool Next3MonthCallCheck
		{
			get
			{
				return this._Next3MonthCallCheck;
			}
			set
			{
				if (this._Next3MonthCallCheck == value)
				{
					return;
				}
				this._Next3MonthCallCheck = value;
				this.Notify("Next3MonthCallCheck");
			}
		}

		public bool Next3MonthPutCheck
		{
			get
			{
				return this._Next3MonthPutCheck;
			}
			set
			{
				if (this._Next3MonthPutCheck == value)
				{
					return;
				}
				this._Next3MonthPutCheck = value;
				this.Notify("Next3MonthPutCheck");
			}
		}

		public bool Next4MonthCallCheck
		{
			get
			{
				return this._Next4MonthCallCheck;
			}
			set
			{
				if (this._Next4MonthCallCheck == value)
				{
					return;
				}
				this._Next4MonthCallCheck = value;
				this.Notify("Next4MonthCallCheck");
			}
		}

		public bool Next4MonthPutCheck
		{
			get
			{
				return this._Next4MonthPutCheck;
			}
			set
			{
				if (this._Next4MonthPutCheck == value)
				{
					return;
				}
				this._Next4MonthPutCheck = value;
				this.Notify("Next4MonthPutCheck");
			}
		}

		public bool Next5MonthCallCheck
		{
			get
			{
				return this._Next5MonthCallCheck;
			}
			set
			{
				if (this._Next5MonthCallCheck == value)
				{
					return;
				}
				this._Next5MonthCallCheck = value;
				this.Notify("Next5MonthCallCheck");
			}
		}

		public bool Next5MonthPutCheck
		{
			get
			{
				return this._Next5MonthPutCheck;
			}
			set
			{
				if (this._Next5MonthPutCheck == value)
				{
					return;
				}
				this._Next5MonthPutCheck = value;
				this.Notify("Next5MonthPutCheck");
			}
		}

		public bool Next6MonthCallCheck
		{
			get
			{
				return this._Next6MonthCallCheck;
			}
			set
			{
				if (this._Next6MonthCallCheck == value)
				{
					return;
				}
				this._Next6MonthCallCheck = value;
				this.Notify("Next6MonthCallCheck");
			}
		}

		public bool Next6MonthPutCheck
		{
			get
			{
				return this._Next6MonthPutCheck;
			}
			set
			{
				if (this._Next6MonthPutCheck == value)
				{
					return;
				}
				this._Next6MonthPutCheck = value;
				this.Notify("Next6MonthPutCheck");
			}
		}

		public bool Next7MonthCallCheck
		{
			get
			{
				return this._Next7MonthCallCheck;
			}
			set
			{
				if (this._Next7MonthCallCheck == value)
				{
					return;
				}
				this._Next7MonthCallCheck = value;
				this.Notify("Next7MonthCallCheck");
			}
		}

		public bool Next7MonthPutCheck
		{
			get
			{
				return this._Next7MonthPutCheck;
			}
			set
			{
				if (this._Next7MonthPutCheck == value)
				{
					return;
				}
				this._Next7MonthPutCheck = value;
				this.Notify("Next7MonthPutCheck");
			}
		}

		public bool Next8MonthCallCheck
		{
			get
			{
				return this._Next8MonthCallCheck;
			}
			set
			{
				if (this._Next8MonthCallCheck == value)
				{
					return;
				}
				this._Next8MonthCallCheck = value;
				this.Notify("Next8MonthCallCheck");
			}
		}

		public bool Next8MonthPutCheck
		{
			get
			{
				return this._Next8MonthPutCheck;
			}
			set
			{
				if (this._Next8MonthPutCheck == value)
				{
					return;
				}
				this._Next8MonthPutCheck = value;
				this.Notify("Next8MonthPutCheck");
			}
		}

		public bool Next9MonthCallCheck
		{
			get
			{
				return this._Next9MonthCallCheck;
			}
			set
			{
				if (this._Next9MonthCallCheck == value)
				{
					return;
				}
				this._Next9MonthCallCheck = value;
				this.Notify("Next9MonthCallCheck");
			}
		}

		public bool Next9MonthPutCheck
		{
			get
			{
				return this._Next9MonthPutCheck;
			}
			set
			{
				if (this._Next9MonthPutCheck == value)
				{
					return;
				}
				this._Next9MonthPutCheck = value;
				this.Notify("Next9MonthPutCheck");
			}
		}

		public bool Next10MonthCallCheck
		{
			get
			{
				return this._Next10MonthCallCheck;
			}
			set
			{
				if (this._Next10MonthCallCheck == value)
				{
					return;
				}
				this._Next10MonthCallCheck = value;
				this.Notify("Next10MonthCallCheck");
			}
		}

		public bool Next10MonthPutCheck
		{
			get
			{
				return this._Next10MonthPutCheck;
			}
			set
			{
				// Next10MonthPutCheck is the last check flag and counts only while
				// EnableNext10Month is true.
				if (this._Next10MonthPutCheck == value)
				{
					return;
				}
				this._Next10MonthPutCheck = value;
				this.Notify("Next10MonthPutCheck");
			}
		}

		public bool EnableNowMonth
		{
			get
			{
				return this._EnableNowMonth;
			}
			set
			{
				// The enable flags use the same pattern, so SetPriceCheckBox calls that repeat the
				// current value raise no event.
				if (this._EnableNowMonth == value)
				{
					return;
				}
				this._EnableNowMonth = value;
				this.Notify("EnableNowMonth");
			}
		}

		public bool EnableNextMonth
		{
			get
			{
				return this._EnableNextMonth;
			}
			set
			{
				if (this._EnableNextMonth == value)
				{
					return;
				}
				this._EnableNextMonth = value;
				this.Notify("EnableNextMonth");
			}
		}

		public bool EnableNext2Month
		{
			get
			{
				return this._EnableNext2Month;
			}
			set
			{
				if (this._EnableNext2Month == value)
				{
					return;
				}
				this._EnableNext2Month = value;
				this.Notify("EnableNext2Month");
			}
		}

		public bool EnableNext3Month
		{
			get
			{
				return this._EnableNext3Month;
			}
			set
			{
				if (this._EnableNext3Month == value)
				{
					return;
				}
				this._EnableNext3Month = value;
				this.Notify("EnableNext3Month");
			}
		}

		public bool EnableNext4Month
		{
			get
			{
				return this._EnableNext4Month;
			}
			set
			{
				if (this._EnableNext4Month == value)
				{
					return;
				}
				this._EnableNext4Month = value;
				this.Notify("EnableNext4Month");
			}
		}

		public bool EnableNext5Month
		{
			get
			{
				return this._EnableNext5Month;
			}
			set
			{
				if (this._EnableNext5Month == value)
				{
					return;
				}
				this._EnableNext5Month = value;
				this.Notify("EnableNext5Month");
			}
		}

		public bool EnableNext6Month
		{
			get
			{
				return this._EnableNext6Month;
			}
			set
			{
				if (this._EnableNext6Month == value)
				{
					return;
				}
				this._EnableNext6Month = value;
				this.Notify("EnableNext6Month");
			}
		}

		public bool EnableNext7Month
		{
			get
			{
				return this._EnableNext7Month;
			}
			set
			{
				if (this._EnableNext7Month == value)
				{
					return;
				}
				this._EnableNext7Month = value;
				this.Notify("EnableNext7Month");
			}
		}

		public bool EnableNext8Month
		{
			get
			{
				return this._EnableNext8Month;
			}
			set
			{
				if (this._EnableNext8Month == value)
				{
					return;
				}
				this._EnableNext8Month = value;
				this.Notify("EnableNext8Month");
			}
		}

		public bool EnableNext9Month
		{
			get
			{
				return this._EnableNext9Month;
			}
			set
			{
				if (this._EnableNext9Month == value)
				{
					return;
				}
				this._EnableNext9Month = value;
				this.Notify("EnableNext9Month");
			}
		}

		public bool EnableNext10Month
		{
			get
			{
				return this._EnableNext10Month;
			}
			set
			{
				// EnableNext10Month gates both Next10 check flags in GetChooseSymbol and is the
				// flag that SetPriceCheckBox sets for month 11.
				if (this._EnableNext10Month == value)
				{
					return;
				}
				this._EnableNext10Month = value;
				this.Notify("EnableNext10Month");
			}
		}

		public object dataobj
		{
			get
			{
				return this._dataobj;
			}
			// Unlike the other setters, this one neither compares values nor raises
			// PropertyChanged, so bindings to dataobj do not see changes.
			set
			{
				this._dataobj = value;
			}
		}
	}
	
}
