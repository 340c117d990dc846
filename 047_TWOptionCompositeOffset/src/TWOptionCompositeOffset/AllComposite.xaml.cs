/*
 * Shows allCompositeData items in a grid bound directly to the collection the caller passes in,
 * and on OK hands that same collection back to the owning UserControl1 to process. The constructor
 * applies the user's font size setting, wires the two buttons and binds the grid. OK sets the
 * control's ProcessingCompositeOrderNo to 1 before calling DoAllComposite, then closes the window.
 */
using I4Framework;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TWOptionCompositeOffset
{
    /// <summary>
    /// AllComposite.xaml 的互動邏輯
    /// </summary>
    public partial class AllComposite : Window
    {
        private UserControl1 mainUserControl;
        private ObservableCollection<UserControl1.allCompositeData> allComposites;

        public AllComposite(System.Collections.ObjectModel.ObservableCollection<UserControl1.allCompositeData> AllComposites,UserControl1 userControl1)
        {
            this.InitializeComponent();
            if(allComposites != null)
            {
                allComposites.Clear();
            }
            allComposites = AllComposites;
            mainUserControl = userControl1;
            // Insert code required on object creation below this point.
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;

            // Font sizing runs only when EnableFontSize is "1", which is also its default. A
            // FontSize of "1", "2" or "3" picks the small, medium or large common property, and
            // any other value keeps 13.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString() == "1")
            {
                string nFontSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();

                double nDefaultFontsize = 13;
                if (nFontSize == "1")
                {
                    double.TryParse((Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11")).ToString(), out nDefaultFontsize);
                }
                else if (nFontSize == "2")
                {
                    double.TryParse((Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13")).ToString(), out nDefaultFontsize);
                }
                else if (nFontSize == "3")
                {
                    double.TryParse((Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15")).ToString(), out nDefaultFontsize);
                }
                this.FontSize = nDefaultFontsize;
                btnAllCompotieOK.FontSize = this.FontSize;
                btnAllCompotieCancel.FontSize = this.FontSize;
            }

            this.btnAllCompotieOK.Click += new RoutedEventHandler(btnAllCompotieOK_Click);
            this.btnAllCompotieCancel.Click += new RoutedEventHandler(btnAllCompotieCancel_Click);

            // The grid shows the caller's own collection instance, so changes made through the
            // grid are visible to the caller and to DoAllComposite.
            this.AllCompositeDataGrid.ItemsSource = allComposites;
        }

		public override void OnApplyTemplate()
		{
			Button btnClose = this.GetTemplateChild("PART_Close") as Button;
			if (btnClose != null)
			{
				btnClose.Click += new RoutedEventHandler(btn_close_Click);
			}

			Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
			if (titlebar != null)
			{
				titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
			}
		}

		private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}
		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

        private void btnAllCompotieCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnAllCompotieOK_Click(object sender, RoutedEventArgs e)
        {
            // Set before DoAllComposite so the value is already in place when that call runs.
            mainUserControl.ProcessingCompositeOrderNo = 1;

            mainUserControl.DoAllComposite(allComposites);
            this.Close();
        }
    }
}
