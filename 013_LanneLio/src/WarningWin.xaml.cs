using System.Windows;

namespace LanneLio
{
    /// <summary>A warning shown with ShowDialog; the caller sets its text in tbMsg.</summary>
    public partial class WarningWin : Window
    {
        public WarningWin()
        {
            InitializeComponent();
        }
    }
}
