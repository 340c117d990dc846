/*
 * A WPF settings panel that lets the user pick chart colors and K-bar display options, and writes
 * each choice into app-wide common properties as strings. The constructor fills the color pickers'
 * palettes and attaches change handlers, but those handlers act only once loadValue has set
 * valletix from a chart. loadValue also binds each control to a global setting key through
 * mainCtrl. The option handlers redraw mainCtrl and broadcast it on the "TopicForKBarSetting"
 * topic. The default buttons reset controls from the default properties, so color resets are
 * stored by the same color handlers.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValleTix;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Controller;
using static I4Framework.Define;
using ColorPicker = Xceed.Wpf.Toolkit.ColorPicker;

namespace TechTrader
{
	/// <summary>
	/// TechSettingControl.xaml 的互動邏輯
	/// </summary>
	public partial class TechSettingControl : UserControl
	{
		/// <summary>
		/// Chart returned by GetMainKBarChart; while it is null, every change handler skips its
		/// work.
		/// </summary>
		private BaseControl valletix;
		/// <summary>
		/// Controller whose TC_ members hold the offset and bindings, and which is redrawn and
		/// broadcast after option changes.
		/// </summary>
		private MultiMainControl mainCtrl;
		/// <summary>
		/// Set once loadValue has found a chart, so that the bindings in loadValue are added only
		/// once.
		/// </summary>
		private bool isInit;

		public TechSettingControl()
		{
			InitializeComponent();
			//事件
			upColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(upColor_SelectedColorChanged);
			upColor.AvailableColors = TempColors.GetAvailableColorList();
			upColor.StandardColors = TempColors.GetStandardColorList();

			dnColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(dnColor_SelectedColorChanged);
			dnColor.AvailableColors = TempColors.GetAvailableColorList();
			dnColor.StandardColors = TempColors.GetStandardColorList();

			parColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(parColor_SelectedColorChanged);
			parColor.AvailableColors = TempColors.GetAvailableColorList();
			parColor.StandardColors = TempColors.GetStandardColorList();

			ChartBackground.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartBackground_SelectedColorChanged);
			ChartBackground.AvailableColors = TempColors.GetAvailableColorList();
			ChartBackground.StandardColors = TempColors.GetStandardColorList();

			ChartFontColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartFontColor_SelectedColorChanged);
			ChartFontColor.AvailableColors = TempColors.GetAvailableColorList();
			ChartFontColor.StandardColors = TempColors.GetStandardColorList();

			ChartBorderColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartBorderColor_SelectedColorChanged);
			ChartBorderColor.AvailableColors = TempColors.GetAvailableColorList();
			ChartBorderColor.StandardColors = TempColors.GetStandardColorList();

			GridLineColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(GridLineColor_SelectedColorChanged);
			GridLineColor.AvailableColors = TempColors.GetAvailableColorList();
			GridLineColor.StandardColors = TempColors.GetStandardColorList();

			CrossLineColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(CrossLineColor_SelectedColorChanged);
			CrossLineColor.AvailableColors = TempColors.GetAvailableColorList();
			CrossLineColor.StandardColors = TempColors.GetStandardColorList();

			ChartTitleColor.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(ChartTitleColor_SelectedColorChanged);
			ChartTitleColor.AvailableColors = TempColors.GetAvailableColorList();
			ChartTitleColor.StandardColors = TempColors.GetStandardColorList();

			txt_kbar.ValueChanged += new RoutedPropertyChangedEventHandler<object>(txt_kbar_ValueChanged);


			// The resource text is split on both ':' and ',', so every fragment becomes one
			// combobox item; for example, text "a:b,c" yields three items. The stored KbarType is
			// the selected index, so item order must match the stored values.
			foreach (string item in Func.GetResource("ValleTix.KBar.k02", "").ToString().Split(new char[] { ':', ',' }))
			{
				cbo_kType.Items.Add(item);
			}

			cbo_kType.SelectionChanged += new SelectionChangedEventHandler(cbo_kType_SelectionChanged);
			chk_MinMax.Click += new RoutedEventHandler(chk_MinMax_Click);
			chk_LastPrice.Click += new RoutedEventHandler(chk_LastPrice_Click);

			// With AppColorStyle "NO", the light and deep default buttons are hidden and only
			// btn_default4, which chooses by theme, remains; any other value hides btn_default4
			// instead.
			if (Func.GetAppCommonProperty("AppColorStyle", "").ToString() == "NO")
			{
				btn_default1.Visibility = System.Windows.Visibility.Collapsed;
				btn_default3.Visibility = System.Windows.Visibility.Collapsed;
			}
			else
			{
				btn_default4.Visibility = System.Windows.Visibility.Collapsed;
			}

            // The tab background brush follows the theme: dark gray for "Dark", light gray for
            // anything else.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Resources["TabControlBG"] = new SolidColorBrush(Color.FromRgb(55, 55, 55));
            }
            else
            {
                this.Resources["TabControlBG"] = new SolidColorBrush(Color.FromRgb(206, 206, 206));
            }
		}

		void CrossLineColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				// Color settings are stored as prefix 4, a colon, then the picker's color text;
				// for example, text #FF00FF00 is stored as 4:#FF00FF00.
				string value = string.Format("{0}:{1}", 4, CrossLineColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.CrossLineColor.ToString(), value);
			}
		}

		void txt_kbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// A cleared spin box (no value) is ignored rather than stored.
			if (!txt_kbar.Value.HasValue)
				return;

			// mainCtrl is read here before the valletix check, so this handler relies on loadValue
			// having already run.
			if (mainCtrl.TC_KbarOffset == txt_kbar.Value.Value)
				return;

			if (valletix != null)
			{
				// Order matters: the offset is set first, then the view range is recomputed, the
				// tech data rebuilt and the chart drawn, all before the broadcast. The offset is
				// persisted as a bare number (5 is stored as "5"), with no prefix, unlike the
				// other settings.
				mainCtrl.TC_KbarOffset = txt_kbar.Value.Value;
				mainCtrl.GetViewMaxMin();
				mainCtrl.SetTechData(false);
				mainCtrl.DrawTechs(false, false);
				Func.SendMessage(this, MessageType.Parallel, mainCtrl, "TopicForKBarSetting");
				Func.SetAppCommonProperty("KbarOffset", txt_kbar.Value.Value.ToString());
			}
		}

		void chk_LastPrice_Click(object sender, RoutedEventArgs e)
		{
			if (valletix != null)
			{
				// The redraw and broadcast happen only while the panel is visible, but the setting
				// is stored either way.
				if (this.IsVisible)
				{
					mainCtrl.DrawTechs(false, false);
					Func.SendMessage(this, MessageType.Parallel, mainCtrl, "TopicForKBarSetting");
				}

				// Boolean settings use prefix 3 and 1 or 0, so a checked box is stored as "3:1".
				string value = string.Format("{0}:{1}", 3, chk_LastPrice.IsChecked.Value ? 1 : 0);
				Func.SetAppCommonProperty(GlobalSettingKey.KbarLastPrice.ToString(), value);

			}
		}

		void chk_MinMax_Click(object sender, RoutedEventArgs e)
		{
			if (valletix != null)
			{
				if (this.IsVisible)
				{
					mainCtrl.DrawTechs(false, false);
					Func.SendMessage(this, MessageType.Parallel, mainCtrl, "TopicForKBarSetting");
				}

				string value = string.Format("{0}:{1}", 3, chk_MinMax.IsChecked.Value ? 1 : 0);
				Func.SetAppCommonProperty(GlobalSettingKey.KbarMinMax.ToString(), value);
			}
		}

		void cbo_kType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (valletix != null)
			{
				if (this.IsVisible)
				{
					// Unlike the check-box handlers, this redraw passes true as the first
					// DrawTechs argument.
					mainCtrl.DrawTechs(true, false);
					Func.SendMessage(this, MessageType.Parallel, mainCtrl, "TopicForKBarSetting");
				}

				// The type is stored as prefix 1 plus the selected index; for example, the third
				// item gives "1:2", and no selection gives "1:-1".
				string value = string.Format("{0}:{1}", 1, cbo_kType.SelectedIndex);
				Func.SetAppCommonProperty(GlobalSettingKey.KbarType.ToString(), value);
			}
		}

		void ChartTitleColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, ChartTitleColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.TitleColor.ToString(), value);
			}
		}

		void GridLineColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, GridLineColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.GridLineColor.ToString(), value);
			}
		}

		void ChartBorderColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, ChartBorderColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.ChartBorderColor.ToString(), value);
			}
		}

		void ChartFontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, ChartFontColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.ChartFontColor.ToString(), value);
			}
		}

		void ChartBackground_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, ChartBackground.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.ChartBackground.ToString(), value);
			}
		}

		void parColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, parColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.ChartParColor.ToString(), value);
			}
		}

		void dnColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, dnColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.ChartDnColor.ToString(), value);
			}
		}

		void upColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
		{
			if (valletix != null)
			{
				string value = string.Format("{0}:{1}", 4, upColor.SelectedColorText);
				Func.SetAppCommonProperty(GlobalSettingKey.ChartUpColor.ToString(), value);
			}
		}

		/// <summary>
		/// Runs its one-time setup only on the first call that finds a chart. Later calls only
		/// refresh valletix and mainCtrl, so the bindings are never added twice.
		/// </summary>
		public void loadValue(TechControl obj)
		{
			// Both fields are refreshed on every call, even after setup, so the handlers always
			// act on the latest chart and controller.
			valletix = obj.GetMainKBarChart();
			mainCtrl = obj.GetMainCtrl;

			if (!isInit && valletix != null)
			{
				isInit = true;
				// Setting Value here raises txt_kbar_ValueChanged, which returns at its equality
				// check because the value already equals TC_KbarOffset. The maximum is one less
				// than TC_defaultViews, so 100 views allow offsets up to 99.
				txt_kbar.Value = mainCtrl.TC_KbarOffset;
				txt_kbar.Maximum = mainCtrl.TC_defaultViews - 1;
				// Each control property is tied to its global key. The color pickers go through
				// BrushToColorValueConverter, while the combobox and check boxes bind without a
				// converter.
				mainCtrl.TC_SetGlobalBinding(upColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartUpColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(dnColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartDnColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(parColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartParColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(ChartBackground, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartBackground, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(ChartFontColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartFontColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(ChartTitleColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.TitleColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(ChartBorderColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.ChartBorderColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(GridLineColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.GridLineColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(CrossLineColor, ColorPicker.SelectedColorProperty, GlobalSettingKey.CrossLineColor, new BrushToColorValueConverter());
				mainCtrl.TC_SetGlobalBinding(cbo_kType, Selector.SelectedIndexProperty, GlobalSettingKey.KbarType, null);
				mainCtrl.TC_SetGlobalBinding(chk_MinMax, ToggleButton.IsCheckedProperty, GlobalSettingKey.KbarMinMax, null);
				mainCtrl.TC_SetGlobalBinding(chk_LastPrice, ToggleButton.IsCheckedProperty, GlobalSettingKey.KbarLastPrice, null);
			}
		}

		public void saveValue()
		{
			// Only the two check-box settings are written here, in the same "3:1"/"3:0" form the
			// click handlers use.
			string value = string.Format("{0}:{1}", 3, chk_MinMax.IsChecked.Value ? 1 : 0);
			Func.SetAppCommonProperty(GlobalSettingKey.KbarMinMax.ToString(), value);

			value = string.Format("{0}:{1}", 3, chk_LastPrice.IsChecked.Value ? 1 : 0);
			Func.SetAppCommonProperty(GlobalSettingKey.KbarLastPrice.ToString(), value);

			Func.SystemLogger(LogStatus.Info, this, "TechSetting-saveValue-End");
		}

		private void setDefaultColr(string strKey)
		{
			try
			{
				// The default property under the key must be a colon-separated list of at least
				// nine color strings, in this order: up, down, par, background, font, border,
				// title, grid line, cross line. Note that border is read before title.
				string[] strArray = Func.GetAppCommonDefaultProperty(strKey, "").ToString().Split(':');

				// Each assignment raises the picker's SelectedColorChanged, and that handler
				// stores the new color once valletix is set.
				upColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[0]);
				dnColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[1]);
				parColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[2]);

				ChartBackground.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[3]);
				ChartFontColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[4]);
				ChartBorderColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[5]);
				ChartTitleColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[6]);
				GridLineColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[7]);
				CrossLineColor.SelectedColor = (Color)ColorConverter.ConvertFromString(strArray[8]);
			}
			catch (Exception ex)
			{
				// If the list is short or a color fails to parse, the exception stops the loop
				// here; colors already assigned stay set and the stack trace is logged.
				Func.SystemLogger(LogStatus.RunFail, this, ex.StackTrace);
			}
		}

		private void btn_default1_Click(object sender, RoutedEventArgs e)
		{
			// The reset runs only if the confirmation dialog does not return Cancel.
			if (MessageBox.Show(Func.GetResource("TechTrader.k52", null).ToString(), Func.GetResource("TechTrader.k51", null).ToString(), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
				return;
			setDefaultColr("LightColor");
		}

		private void btn_default2_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show(Func.GetResource("TechTrader.k53", null).ToString(), Func.GetResource("TechTrader.k51", null).ToString(), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
				return;
			try
			{
				// A default offset that is not an integer throws, which skips every later reset in
				// this block. Setting Value raises txt_kbar_ValueChanged, which applies and stores
				// the offset.
				txt_kbar.Value = int.Parse(Func.GetAppCommonDefaultProperty("KbarOffset", "0").ToString());

				// Default values look like "3:1"; the part after the colon decides the check
				// state, and only "1" means checked. A value with no colon throws and is caught
				// below.
				string strComp = Func.GetAppCommonDefaultProperty(GlobalSettingKey.KbarMinMax.ToString(), "").ToString().Split(':')[1];
				if (strComp == "1")
				{
					// Setting IsChecked from code does not raise Click, so chk_MinMax_Click and
					// chk_LastPrice_Click do not run for these resets.
					chk_MinMax.IsChecked = true;
				}
				else
				{
					chk_MinMax.IsChecked = false;
				}

				strComp = Func.GetAppCommonDefaultProperty(GlobalSettingKey.KbarLastPrice.ToString(), "").ToString().Split(':')[1];
				if (strComp == "1")
				{
					chk_LastPrice.IsChecked = true;
				}
				else
				{
					chk_LastPrice.IsChecked = false;
				}

				strComp = Func.GetAppCommonDefaultProperty(GlobalSettingKey.KbarType.ToString(), "").ToString().Split(':')[1];
				// Setting SelectedIndex raises cbo_kType_SelectionChanged, which stores the type
				// as "1:n".
				cbo_kType.SelectedIndex = int.Parse(strComp);
				// The redraw and broadcast are done here explicitly, because the check-box changes
				// above did not go through their click handlers.
				mainCtrl.DrawTechs(false, false);
				Func.SendMessage(this, MessageType.Parallel, mainCtrl, "TopicForKBarSetting");
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.RunFail, this, ex.StackTrace);
			}
		}

		private void btn_default3_Click(object sender, RoutedEventArgs e)
		{
			// Same confirmation text as the light reset, with a different title, before loading
			// the deep palette.
			if (MessageBox.Show(Func.GetResource("TechTrader.k52", null).ToString(), Func.GetResource("TechTrader.k57", null).ToString(), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
				return;
			setDefaultColr("DeepColor");
		}

		private void btn_default4_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show(Func.GetResource("TechTrader.k52", null).ToString(), Func.GetResource("TechTrader.k62", null).ToString(), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
				return;
			// Chooses the palette that matches the current theme: deep for "Dark", light for
			// anything else.
			if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
			{
				setDefaultColr("DeepColor");
			}
			else
			{
				setDefaultColr("LightColor");
			}
		}
	}
}
