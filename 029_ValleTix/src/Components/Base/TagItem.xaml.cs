/*
 * User control showing one value label in black text at font size 11 on a background brush that
 * can be changed. Callers change the text through getValueTxt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValleTix.Components.Base {
    public partial class TagItem : UserControl {
        public double TxtValue;
        public TagItem(int itype=0) {
            InitializeComponent();
            text_value.Foreground=Brushes.Black;
            text_value.FontSize=11;

        }
        public TextBlock getValueTxt() {
            return this.text_value;
        }
        public void SetBackground(Brush scb) {
            this.Bvalue.Background=scb;
        }
    }
}
