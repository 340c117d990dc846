/*
 * Confirmation dialog that takes its font size from the owning UserControl1 and reports the choice
 * through DialogResult. When OK is pressed with the checkbox ticked, it stores a common
 * application property before closing; Cancel only sets DialogResult to false.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Diagnostics; // For StackTrace
using TCoreAPI;
using System.Drawing;
using I4Framework;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Window = System.Windows.Window;
using Size = System.Windows.Size;
using Application = System.Windows.Application;
using Exception = System.Exception;
using System.Windows.Input;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using System.Runtime.CompilerServices;


namespace TWConsecutive
{
    /// <summary>
    /// ConfirmWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        /// <summary>
        /// Set only by the constructor that takes a parent; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private UserControl1 p;

        public ConfirmWindow()
        {
            InitializeComponent();
        }

        public ConfirmWindow(UserControl1 parent)
        {
            InitializeComponent();
            p = parent;

            // Copies the parent's dbFontsize onto the window and onto each button and text
            // element.
            this.FontSize = p.dbFontsize;
            btnCancel.FontSize = p.dbFontsize;
            btnOk.FontSize = p.dbFontsize;
            tbChkbox.FontSize = p.dbFontsize;
            tbMsg.FontSize = p.dbFontsize;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing with true treats an indeterminate state
            // as unchecked.
            if (this.chkBox.IsChecked == true)
            {
                // Add settings
                I4Framework.Func.SetAppCommonProperty("TWConsecutive_ShowDelWarning", "1", false, null);
            }
            // For a window opened with ShowDialog, setting DialogResult closes it and returns true
            // to the caller.
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
    
}
