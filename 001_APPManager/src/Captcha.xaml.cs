/*
 * Draws a four-digit numeric captcha in four text blocks and keeps the expected answer in the
 * public code field. Reset picks the digits, then gives each block a random colour, margin and
 * tilt. It runs when the control loads and again whenever the grid is clicked, so user input
 * should be compared against code as set by the latest Reset.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager
{
    /// <summary>
    /// Captcha.xaml 的互動邏輯
    /// </summary>
    public partial class Captcha : UserControl
    {
        /// <summary>
        /// Holds the digits last drawn by Reset, e.g. "3071"; it stays empty until the control has
        /// loaded.
        /// </summary>
        public string code = "";
        public Captcha()
        {
            InitializeComponent();
            this.Loaded += Captcha_Loaded;
        }

        private void Captcha_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
        }

        public void Reset()
        {
            try
            {
                int c1 = 0;
                int c2 = 0;
                int c3 = 0;
                int c4 = 0;
                int b = 0;
                int g = 0;
                int r = 0;
                int max = 0;
                int x = 0;//offset
                int y = 0;//offset
                int t = 0;//offset
                int bottom = 0;//offset
                int angle = 0;
                Random oRM = new Random();
                // Next(10) yields 0 to 9, so each digit is a single character and code is four
                // characters long.
                c1 = oRM.Next(10);
                c2 = oRM.Next(10);
                c3 = oRM.Next(10);
                c4 = oRM.Next(10);
                code = c1.ToString() + c2.ToString() + c3.ToString() + c4.ToString();
                // Each pass styles one text block; the loop index selects which of text1 to text4
                // gets the digit and its styling.
                for (int i = 0; i < 4; i++)
                {
                    // Each colour value is Next(max), where max itself comes from Next(255), so
                    // values run from 0 to 253 and lean toward dark; when max is 0, Next(0)
                    // returns 0.
                    max = oRM.Next(255);
                    b = oRM.Next(max);
                    max = oRM.Next(255);
                    g = oRM.Next(max);
                    max = oRM.Next(255);
                    r = oRM.Next(max);
                    // Offsets use the same two-step draw: max is 0 to 19, so each margin side ends
                    // up between -18 and 0, shifting the digit by up to 18 pixels on that side.
                    max = oRM.Next(20);
                    x = -oRM.Next(max);
                    max = oRM.Next(20);
                    y = -oRM.Next(max);
                    max = oRM.Next(20);
                    t = -oRM.Next(max);
                    max = oRM.Next(20);
                    bottom = -oRM.Next(max);
                    // Next(40) - 20 gives a rotation from -20 to 19 degrees.
                    angle = oRM.Next(40) - 20;
                    if (i == 0)
                    {
                        text1.Text = c1.ToString();
                        text1.Margin = new Thickness(x, t, y, bottom);
                        text1.Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)b, (byte)g, (byte)r));
                        text1.RenderTransform = new RotateTransform(angle);
                    }
                    else if (i == 1)
                    {
                        text2.Text = c2.ToString();
                        text2.Margin = new Thickness(x, t, y, bottom);
                        text2.Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)b, (byte)g, (byte)r));
                        text2.RenderTransform = new RotateTransform(angle);
                    }
                    else if (i == 2)
                    {
                        text3.Text = c3.ToString();
                        text3.Margin = new Thickness(x, t, y, bottom);
                        text3.Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)b, (byte)g, (byte)r));
                        text3.RenderTransform = new RotateTransform(angle);
                    }
                    else if (i == 3)
                    {
                        text4.Text = c4.ToString();
                        text4.Margin = new Thickness(x, t, y, bottom);
                        text4.Foreground = new SolidColorBrush(Color.FromArgb(255, (byte)b, (byte)g, (byte)r));
                        text4.RenderTransform = new RotateTransform(angle);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
