/*
 * Resizes the price grid's columns and cancels a symbol's quote and greeks subscriptions through
 * the quote API held by the global user control; the two helpers share no state.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using I4Framework;
using TCoreAPI;

namespace RenteTo
{
	public partial class TQuote : System.Windows.Controls.UserControl
	{
		private void FitPriceColumns()
		{
			try
			{
				// Zeroing the two Auto columns first makes Auto measure them afresh from current
				// content instead of keeping a wider earlier width; column 3 is left as it is.
				this.dataGrid_Price.Columns[2].Width = new DataGridLength(0);
				this.dataGrid_Price.Columns[4].Width = new DataGridLength(0);

				this.dataGrid_Price.Columns[0].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				this.dataGrid_Price.Columns[1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				this.dataGrid_Price.Columns[2].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
				this.dataGrid_Price.Columns[4].Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
				this.dataGrid_Price.Columns[5].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
				this.dataGrid_Price.Columns[6].Width = new DataGridLength(1, DataGridLengthUnitType.Star);

				this.dataGrid_Price.UpdateLayout();
			}
			catch (Exception e)
			{
				// Any failure, such as the grid having fewer than seven columns, is logged, and
				// widths set before it stay applied.
				Func.SystemLogger(Define.LogStatus.FAIL, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
			}
		}

		private void UnSubSymbolAndGreeks(string symbol)
		{
			Quote.UnSubSymbol(this.globalUserControl.QuoteAPI, 1, symbol);
			// The greeks subscription is cancelled separately, so the symbol stops both feeds.
			Quote.UnSubGreeks(this.globalUserControl.QuoteAPI, symbol, "");
		}
	}
}
