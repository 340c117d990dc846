/*
 * Supports a settings panel hosted in an owner window: Return in a text box acts as OK, and OK
 * records isOK before closing the owner so the caller can read the result afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using I4Framework;
using I4Framework.Define;

using Xceed.Wpf.Toolkit;
using MelneTec.ValleTix.Common.Method;


namespace MelneTec.ValleTix.Components.Base
{
    public partial class BaseSetting : UserControl
    {
        private List<ParamControl> controlList = new List<ParamControl>();

        public bool isMsgBox = false;

        public bool isOK = false;

        public Window Owner = null;

        public BaseControl m_valletix = null;

        public BaseSetting()
        {
            InitializeComponent();
        }

        private void ReDraw()
        {
            // The refresh is queued on the UI dispatcher; it reloads the technical data, redraws
            // only when the control asks for it, and logs the stack trace of any exception instead
            // of letting it escape.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    m_valletix.TC_SetTechData(true);

                    if (m_valletix.IsReDrawChart())
                    {
                        m_valletix.TC_DrawTech();

                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.FAIL, this, ex.StackTrace);
                }
            }));
        }

        private void text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_ok_Click(null, null);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // isOK is set before Close so it is already true when the owner's closing logic runs.
            isOK = true;
            if (Owner != null)
            {
                Owner.Close();
            }
        }
    }
}
