/*
 * Shows one of two agreement texts in a themed window. The constructor stores the requested type,
 * wires the close border, loads the text through ReadFile, and then applies dark colors and a
 * title. ReadFile reads m_type, so the type must be stored before it runs. Type 0 chooses among
 * three culture-specific terms files with a matching title, and type 1 loads the user services
 * agreement file. Any other type leaves the title and text as the XAML defines them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>
    /// MemberTermsWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MemberTermsWindow : Window
    {
        // 0:系統審核條款，1:用戶服務協議
        private int m_type = 0;

        public MemberTermsWindow( int type = 0 )
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            // This assignment must come before ReadFile below, because ReadFile chooses which file
            // to load from m_type.
            m_type = type;

            border_close.MouseLeftButtonUp += border_close_MouseLeftButtonUp;

            // A missing file or a read error leaves text_terms unchanged. Errors are only logged,
            // so the window still opens.
            ReadFile();

            //Dark
            if( MainContent.AppExtendedResources == "Dark" )
            {
                this.Background = new System.Windows.Media.BrushConverter().ConvertFromString( "#2d2d30" ) as System.Windows.Media.SolidColorBrush;
                border_title.Background = new System.Windows.Media.BrushConverter().ConvertFromString( "#333337" ) as System.Windows.Media.SolidColorBrush;
                text_title.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString( "#d1d1d1" ) as System.Windows.Media.SolidColorBrush;
                
                text_terms.Background = new System.Windows.Media.BrushConverter().ConvertFromString( "#2d2d30" ) as System.Windows.Media.SolidColorBrush;
                text_terms.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString( "#d1d1d1" ) as System.Windows.Media.SolidColorBrush;
               
                // The close image takes a dark-theme style from resources, and the border behind
                // it becomes transparent so only the image shows against the dark title bar.
                img_close.Style = I4Framework.Func.GetResource( "TCoreLoginCloseImage" , null ) as Style;
                border_close.Background = Brushes.Transparent;
            }
            //Dark End

            if( type == 0 )
            {
                // In education mode, the title template's [OEM] placeholder is replaced by the app
                // name resource with a fixed substring removed and then trimmed.
                if( MainContent.EnableEdu == "1" )
                {
                    var tcSystemName = I4Framework.Func.GetResource("App.Name" , null).ToString().Replace("咏春" , "").Trim();

                    text_title.Text = I4Framework.Func.GetResource("TCoreLogin.k0341" , "").ToString().Replace("[OEM]" , tcSystemName).Trim();
                }
                else
                {
                    // Outside education mode, the title changes only when the stored system name
                    // starts with the fixed prefix. For any other name, the XAML title stays.
                    string x = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName" , "");

                    if( x.StartsWith("MCTrader") )
                    {
                        text_title.Text = I4Framework.Func.GetResource("TCoreLogin.k0341" , "").ToString().Replace("[OEM]" , "MultiCharts").Trim();
                    }
                }
            }
            else if( type == 1 )
            {
                text_title.Text = I4Framework.Func.GetResource( "MemberTermsWindow.Title2" , "用户服务协议" ).ToString();
            }
        }

        void border_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 讀檔
        /// </summary>
        void ReadFile()
        {
            try
            {
                if( m_type == 0 )
                {
                    // The path joins the root path, a fixed prefix and the culture, so each
                    // culture needs its own file next to the app.
                    string filepath = I4Framework.Prop.AppRootPath + "MemberTerms_" + I4Framework.Prop.AppCulture + ".txt";

                    string x = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "");

                    if( x.StartsWith("MCTrader") )
                    {
                        filepath = I4Framework.Prop.AppRootPath + "MemberTerms_MC_" + I4Framework.Prop.AppCulture + ".txt";
                    }

                    // This check comes after the prefix test, so education mode wins when both
                    // conditions hold and the MemberTerms2 file is read.
                    if( MainContent.EnableEdu == "1" )
                    {
                        filepath = I4Framework.Prop.AppRootPath + "MemberTerms2_" + I4Framework.Prop.AppCulture + ".txt";
                    }

                    // If the file does not exist, no text is loaded and nothing is logged.
                    if( System.IO.File.Exists(filepath) )
                    {
                        System.IO.StreamReader rd = new System.IO.StreamReader(filepath);
                        text_terms.Text = rd.ReadToEnd();
                        rd.Close();
                    }
                }
                else if( m_type == 1 )
                {
                    string filepath = I4Framework.Prop.AppRootPath + "UserServicesAgreement_" + I4Framework.Prop.AppCulture + ".txt";

                    if( System.IO.File.Exists(filepath) )
                    {
                        using( StreamReader rd = new StreamReader( filepath ) )
                        {
                            text_terms.Text = rd.ReadToEnd();
                            rd.Close();
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                // The message and stack trace are logged with this window as the source, and the
                // exception is not rethrown.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
