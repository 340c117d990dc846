/*
 * Exposes the tree's text, selection and corner colors as bindable string properties. Each setter
 * stores the value and raises PropertyChanged with the property's name through onPropertyChanged,
 * so bindings refresh.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;

namespace Quote
{
	public partial class GroupList : INotifyPropertyChanged
	{

		public event PropertyChangedEventHandler PropertyChanged;

		public void onPropertyChanged(string str)
		{
			// Does nothing when no handler is attached.
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(str));
			}
		}

		/// <summary>
		/// The backing fields are static, so every GroupList shares one palette. UserControl_Loaded
		/// writes them directly for the Dark theme, which raises no notification.
		/// </summary>
		private static String textcolor = "Black";
		private static String selectfcolor = "#FFDCEBFC";
		private static String selectbcolor = "#FFC1DBFC";
		private static String cornerfcolor = "#FFDCEBFC";
		private static String cornerbcolor = "#FFC1DBFC";


		public String TextColor
		{
			get
			{
				return textcolor;
			}
			set
			{
				textcolor = value;
				onPropertyChanged("TextColor");
			}
		}

		public String SelectFColor
		{
			get
			{
				return selectfcolor;
			}
			set
			{
				selectfcolor = value;
				onPropertyChanged("SelectFColor");
			}
		}

		public String SelectBColor
		{
			get
			{
				return selectbcolor;
			}
			set
			{
				selectbcolor = value;
				onPropertyChanged("SelectBColor");
			}
		}

		public String cornerFColor
		{
			get
			{
				return cornerfcolor;
			}
			set
			{
				cornerfcolor = value;
				onPropertyChanged("cornerFColor");
			}
		}

		public String cornerBColor
		{
			get
			{
				return cornerbcolor;
			}
			set
			{
				cornerbcolor = value;
				onPropertyChanged("cornerBColor");
			}
		}

	}
}
