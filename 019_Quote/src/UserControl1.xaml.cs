using System.Collections.Generic;
using System.Windows.Controls;

namespace Quote
{
    /// <summary>
    /// The quote page's symbol list (the page's "u1"): the symbols of the category chosen in the
    /// GroupList, each shown by name.
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public static UserControl1 self = null;

        public UserControl1()
        {
            InitializeComponent();
            self = this;
        }

        /// <summary>
        /// Shows a category's symbols ("symbol,name" each); with reset the list is replaced,
        /// otherwise added to. The target symbol, when given, is selected and brought into view.
        /// Called from any thread.
        /// </summary>
        public void SubList(List<string> symbols, string category, bool reset, string targetSymbol)
        {
            Dispatcher.BeginInvoke(() =>
            {
                text_category.Text = category;
                if (reset) listBox.Items.Clear();
                foreach (string entry in symbols)
                {
                    string[] parts = entry.Split(',');
                    if (parts[0] == "") continue;
                    ListBoxItem item = new ListBoxItem { Content = parts.Length > 1 ? parts[1] : parts[0], Tag = parts[0] };
                    listBox.Items.Add(item);
                    if (parts[0] == targetSymbol)
                    {
                        listBox.SelectedItem = item;
                        listBox.ScrollIntoView(item);
                    }
                }
            });
        }
    }
}
