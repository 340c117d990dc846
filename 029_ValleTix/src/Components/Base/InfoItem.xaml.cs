/*
 * A title-and-value display control that serves as its own data context, so XAML bindings on C0
 * refresh through PropertyChanged. Callers choose the text colors: the value can follow a Path's
 * Stroke or a global chart font color, and the title can take a named style or a global title
 * color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

using System.ComponentModel;
using System.Runtime.CompilerServices;

using ValleTix.Controller;

namespace ValleTix.Components.Base
{
    /// <summary>
    /// InfoItem.xaml 的互動邏輯
    /// </summary>
    public partial class InfoItem : UserControl, INotifyPropertyChanged
    {
        public InfoItem()
        {
            InitializeComponent();
            // Setting DataContext to itself lets bindings in the XAML resolve C0 against this
            // instance.
            this.DataContext = this;
        }

        String _Cval;
        public String C0
        {
            get { return _C0; }
            set
            {
                // The setter checks _Cval and the getter returns _C0, but both are always written
                // together, so PropertyChanged fires only on a real change.
                if (this._Cval != value)
                {
                    this._Cval = value;
                    this._C0 = value;
                    this.Notify("C0");
                }
            }
        }

        String _C0;
        public string m_symbol;
        public int line_type;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public void ClearValue()
        {
            // _Cval starts null, so the first clear still notifies, while clearing an already
            // empty value does not.
            C0 = "";
        }

        public void SetPathColorBinding(Path drawPath)
        {
            Binding binding = new Binding("Stroke");
            binding.Source = drawPath;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            text_value.SetBinding(TextBlock.ForegroundProperty, binding);
        }

        public void SetTextBinding(MainControlInterface main)
        {
            main.TC_SetGlobalBinding(
                this.text_value,
                Control.ForegroundProperty,
                GlobalSettingKey.ChartFontColor,
                null);
        }

        public void SetTitleStyle(string styleKey)
        {
            // If the lookup result is not a Style, the as cast gives null and the title loses its
            // style.
            this.text_title.Style = I4Framework.Func.GetResource(styleKey, null) as Style;
        }

        public void SetTitleBinding(MainControlInterface main)
        {
            main.TC_SetGlobalBinding(
                this.text_title,
                Control.ForegroundProperty,
                GlobalSettingKey.TitleColor,
                null);
        }
    }
}
