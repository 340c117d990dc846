/*
 * Fills listBox_layouts by type, with layout names from workSpaceSettings for types 1 and 2 or
 * page_* files from the WorkSpace folder for type 3, each as a LayoutItem whose Tag keeps the key.
 * The OK button settles viewModel.SelectLayout, and the caller reads viewModel once DialogResult
 * is true.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using WidgetsContainer.ViewModels;
using WidgetsContainer.Views;

namespace WidgetsContainer
{
    /// <summary>
    /// Picks or names a layout or a page. Type 1 saves a layout (an existing one, or a new name),
    /// 2 loads a layout, 3 opens a page, 4 names the page being saved. The choice is
    /// viewModel.SelectLayout (its Tag is the layout name or the page file) or NewLayoutName.
    /// </summary>
    public partial class LayoutSettingWindow : Window
    {
        public LayoutSettingWindowViewModel viewModel { get; } = new LayoutSettingWindowViewModel();
        private readonly int type;

        public LayoutSettingWindow(int type)
        {
            InitializeComponent();
            this.type = type;
            DataContext = viewModel;
            // Only the saving types (1 and 4) take a typed name.
            text_window_name.Visibility = type == 1 || type == 4 ? Visibility.Visible : Visibility.Collapsed;
            if (type == 1 || type == 2)
            {
                // Without workspace settings the list stays empty.
                if (WidgetsContainerControl.workSpaceSettings != null)
                {
                    foreach (string name in WidgetsContainerControl.workSpaceSettings.AllWorkSpace)
                    {
                        AddItem(name, name);
                    }
                }
            }
            else if (type == 3)
            {
                string folder = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName + "\\WorkSpace";
                if (Directory.Exists(folder))
                {
                    // Files sort by full path, and the shown name drops the prefix, so
                    // "WorkSpace\page_Main" lists as "Main" with the full path as its Tag.
                    foreach (string file in Directory.GetFiles(folder, "page_*").OrderBy(f => f))
                    {
                        AddItem(Path.GetFileName(file).Substring("page_".Length), file);
                    }
                }
            }
            else
            {
                // Type 4, and any other number, shows no list.
                listBox_layouts.Visibility = Visibility.Collapsed;
            }
        }

        private void AddItem(string name, string key)
        {
            LayoutItem item = new LayoutItem { Tag = key };
            item.text_name.Text = name;
            listBox_layouts.Items.Add(item);
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string newName = (viewModel.NewLayoutName ?? "").Trim();
            // For a save, a typed name wins over any selected item.
            if (type == 1 && newName.Length > 0)
            {
                viewModel.SelectLayout = new LayoutItem { Tag = newName };
                viewModel.SelectLayout.text_name.Text = newName;
            }
            // Loading or opening needs a selected item; returning leaves the window open.
            if ((type == 2 || type == 3) && viewModel.SelectLayout == null)
            {
                return;
            }
            DialogResult = true;
        }
    }
}
