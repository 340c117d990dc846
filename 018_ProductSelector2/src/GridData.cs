/*
 * Holds up to eleven month column labels for a bound grid header, from slot 0 (NowMonth) to slot
 * 10 (Next10Month). Each label is paired with a Visibility that starts Collapsed. SetData fills
 * the slots in array order, shortens six-digit numeric labels to four digits and makes each filled
 * slot Visible. Every property setter ignores an unchanged value and otherwise raises
 * PropertyChanged with its own name through Notify. PriceData.GetChooseSymbol later reads these
 * labels and puts "20" back in front, so a slot set from "202405" holds "2405" and is rebuilt as
 * "202405".
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ProductSelector2
{
    public class GridData : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for propName only when at least one handler is attached; with
		/// none it does nothing.
		/// </summary>
		protected void Notify(string propName)
		{
			if (this.PropertyChanged != null) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
		/// <summary>
		/// Label text for slot 0; null until SetData assigns it.
		/// </summary>
		private string _NowMonth;

        /// <summary>
        /// Slots 1 to 10 follow the same pattern and are filled from SetData indexes 1 to 10.
        /// </summary>
        private string _NextMonth;

        private string _Next2Month;

        private string _Next3Month;

        private string _Next4Month;

        private string _Next5Month;

        private string _Next6Month;

        private string _Next7Month;

        private string _Next8Month;

        private string _Next9Month;

        private string _Next10Month;

        /// <summary>
        /// Every slot is hidden until SetData writes to it; nothing in this class sets a slot back
        /// to Collapsed.
        /// </summary>
        private Visibility _NowMonthVis = Visibility.Collapsed;

		private Visibility _NextMonthVis = Visibility.Collapsed;

		private Visibility _Next2MonthVis = Visibility.Collapsed;

		private Visibility _Next3MonthVis = Visibility.Collapsed;

		private Visibility _Next4MonthVis = Visibility.Collapsed;

		private Visibility _Next5MonthVis = Visibility.Collapsed;

		private Visibility _Next6MonthVis = Visibility.Collapsed;

		private Visibility _Next7MonthVis = Visibility.Collapsed;

		private Visibility _Next8MonthVis = Visibility.Collapsed;

		private Visibility _Next9MonthVis = Visibility.Collapsed;

		private Visibility _Next10MonthVis = Visibility.Collapsed;

		//===建構子===
		public GridData()
		{
		}


		//===自用函數區===
		public void SetData(string[] strlist)
		{
			// An empty array leaves every slot as it was, and a null array throws from Count()
			// before the loop starts. An array shorter than one from an earlier call leaves the
			// later slots with their old text and still Visible.
			if (strlist.Count() > 0)
			{
				for(int i = 0;i < strlist.Length;i++)
				{
					// Keeps the text after the first comma: "TXO,202405" gives "202405". With no
					// comma the whole text is kept.
					string str2 = strlist[i].Substring(strlist[i].IndexOf(',') + 1);
					int tmpcheck;
					// The parse only decides whether the six-character trim may apply; the value
					// in tmpcheck is not used afterwards.
					if (int.TryParse(str2, out tmpcheck))
					{
						// Only six-character integers lose their first two characters: "202405"
						// becomes "2405", while "20240" or "W1" stay as they are.
						if (str2.Length == 6)
						{
							str2 = str2.Substring(2);
						}
					}
					// The array index i picks the slot, so entry order matters; entries at index
					// 11 or above match no case and are skipped without error.
					switch (i)
					{
						case 0:
							// Index 0 fills the NowMonth slot, which PriceData.GetChooseSymbol
							// treats differently when its label is not a number.
							this.NowMonthVis = Visibility.Visible;
							this.NowMonth = str2;
							break;
						case 1:
							this.NextMonthVis = Visibility.Visible;
							this.NextMonth = str2;
							break;
						case 2:
							this.Next2MonthVis = Visibility.Visible;
							this.Next2Month = str2;
							break;
						case 3:
							this.Next3MonthVis = Visibility.Visible;
							this.Next3Month = str2;
							break;
						case 4:
							this.Next4MonthVis = Visibility.Visible;
							this.Next4Month = str2;
							break;
						case 5:
							this.Next5MonthVis = Visibility.Visible;
							this.Next5Month = str2;
							break;
						case 6:
							this.Next6MonthVis = Visibility.Visible;
							this.Next6Month = str2;
							break;

						case 7:
							this.Next7MonthVis = Visibility.Visible;
							this.Next7Month = str2;
							break;
						case 8:
							this.Next8MonthVis = Visibility.Visible;
							this.Next8Month = str2;
							break;
						case 9:
							this.Next9MonthVis = Visibility.Visible;
							this.Next9Month = str2;
							break;
						case 10:
							this.Next10MonthVis = Visibility.Visible;
							this.Next10Month = str2;
							break;
					}
				}
			}
		}

		//===內容物件區===
		public string NowMonth
		{
			get
			{
				return this._NowMonth;
			}
			set
			{
				// Strings compare by value with ==, so assigning equal text raises no
				// PropertyChanged.
				if (this._NowMonth == value)
				{
					return;
				}
				// The field is written before Notify, so handlers that read NowMonth during the
				// event see the new text.
				this._NowMonth = value;
				this.Notify("NowMonth");
			}
		}

		public string NextMonth
		{
			get
			{
				return this._NextMonth;
			}
			set
			{
				if (this._NextMonth == value)
				{
					return;
				}
				this._NextMonth = value;
				this.Notify("NextMonth");
			}
		}

		public string Next2Month
		{
			get
			{
				return this._Next2Month;
			}
			set
			{
				if (this._Next2Month == value)
				{
					return;
				}
				this._Next2Month = value;
				this.Notify("Next2Month");
			}
		}

		public string Next3Month
		{
			get
			{
				return this._Next3Month;
			}
			set
			{
				if (this._Next3Month == value)
				{
					return;
				}
				this._Next3Month = value;
				this.Notify("Next3Month");
			}
		}

		public string Next4Month
		{
			get
			{
				return this._Next4Month;
			}
			set
			{
				if (this._Next4Month == value)
				{
					return;
				}
				this._Next4Month = value;
				this.Notify("Next4Month");
			}
		}

		public string Next5Month
		{
			get
			{
				return this._Next5Month;
			}
			set
			{
				if (this._Next5Month == value)
				{
					return;
				}
				this._Next5Month = value;
				this.Notify("Next5Month");
			}
		}

		public string Next6Month
		{
			get
			{
				return this._Next6Month;
			}
			set
			{
				if (this._Next6Month == value)
				{
					return;
				}
				this._Next6Month = value;
				this.Notify("Next6Month");
			}
		}

		public string Next7Month
		{
			get
			{
				return this._Next7Month;
			}
			set
			{
				if (this._Next7Month == value)
				{
					return;
				}
				this._Next7Month = value;
				this.Notify("Next7Month");
			}
		}

		public string Next8Month
		{
			get
			{
				return this._Next8Month;
			}
			set
			{
				if (this._Next8Month == value)
				{
					return;
				}
				this._Next8Month = value;
				this.Notify("Next8Month");
			}
		}

		public string Next9Month
		{
			get
			{
				return this._Next9Month;
			}
			set
			{
				if (this._Next9Month == value)
				{
					return;
				}
				this._Next9Month = value;
				this.Notify("Next9Month");
			}
		}

		public string Next10Month
		{
			get
			{
				return this._Next10Month;
			}
			set
			{
				if (this._Next10Month == value)
				{
					return;
				}
				this._Next10Month = value;
				// As in every slot, the new text is stored before Notify raises PropertyChanged
				// with the property's name.
				this.Notify("Next10Month");
			}
		}

		public Visibility NowMonthVis
		{
			get
			{
				return this._NowMonthVis;
			}
			set
			{
				// Visibility is an enum, so this compares by value; setting Visible twice notifies
				// only once.
				if (this._NowMonthVis == value)
				{
					return;
				}
				this._NowMonthVis = value;
				this.Notify("NowMonthVis");
			}
		}

		public Visibility NextMonthVis
		{
			get
			{
				return this._NextMonthVis;
			}
			set
			{
				if (this._NextMonthVis == value)
				{
					return;
				}
				this._NextMonthVis = value;
				this.Notify("NextMonthVis");
			}
		}

		public Visibility Next2MonthVis
		{
			get
			{
				return this._Next2MonthVis;
			}
			set
			{
				if (this._Next2MonthVis == value)
				{
					return;
				}
				this._Next2MonthVis = value;
				this.Notify("Next2MonthVis");
			}
		}

		public Visibility Next3MonthVis
		{
			get
			{
				return this._Next3MonthVis;
			}
			set
			{
				if (this._Next3MonthVis == value)
				{
					return;
				}
				this._Next3MonthVis = value;
				this.Notify("Next3MonthVis");
			}
		}

		public Visibility Next4MonthVis
		{
			get
			{
				return this._Next4MonthVis;
			}
			set
			{
				if (this._Next4MonthVis == value)
				{
					return;
				}
				this._Next4MonthVis = value;
				this.Notify("Next4MonthVis");
			}
		}

		public Visibility Next5MonthVis
		{
			get
			{
				return this._Next5MonthVis;
			}
			set
			{
				if (this._Next5MonthVis == value)
				{
					return;
				}
				this._Next5MonthVis = value;
				this.Notify("Next5MonthVis");
			}
		}

		public Visibility Next6MonthVis
		{
			get
			{
				return this._Next6MonthVis;
			}
			set
			{
				if (this._Next6MonthVis == value)
				{
					return;
				}
				this._Next6MonthVis = value;
				this.Notify("Next6MonthVis");
			}
		}

		public Visibility Next7MonthVis
		{
			get
			{
				return this._Next7MonthVis;
			}
			set
			{
				if (this._Next7MonthVis == value)
				{
					return;
				}
				this._Next7MonthVis = value;
				this.Notify("Next7MonthVis");
			}
		}

		public Visibility Next8MonthVis
		{
			get
			{
				return this._Next8MonthVis;
			}
			set
			{
				if (this._Next8MonthVis == value)
				{
					return;
				}
				this._Next8MonthVis = value;
				this.Notify("Next8MonthVis");
			}
		}

		public Visibility Next9MonthVis
		{
			get
			{
				return this._Next9MonthVis;
			}
			set
			{
				if (this._Next9MonthVis == value)
				{
					return;
				}
				this._Next9MonthVis = value;
				this.Notify("Next9MonthVis");
			}
		}

		public Visibility Next10MonthVis
		{
			get
			{
				return this._Next10MonthVis;
			}
			set
			{
				// Same early return as the other slots; Next10MonthVis is the last column SetData
				// can make Visible, from index 10.
				if (this._Next10MonthVis == value)
				{
					return;
				}
				this._Next10MonthVis = value;
				this.Notify("Next10MonthVis");
			}
		}
	}
	
}
