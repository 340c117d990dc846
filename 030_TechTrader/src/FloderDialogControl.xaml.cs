/*
 * Lists the subfolders of a ChartTrader folder under the user's Personal folder and lets the user
 * pick one, type a new name, or delete one. The constructor creates that base folder if it is
 * missing and waits for the Loaded event to fill the list. At that point ShowNewFolder decides
 * whether the new-folder panel is shown or the remove button is hidden. Picking a list item copies
 * its name into the text box, and both OK and Remove act on that text. After the window closes,
 * callers read IsOk and SelectedPath.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using I4Framework;

namespace TechTrader
{
    /// <summary>
    /// FloderDialogControl.xaml 的互動邏輯
    /// </summary>
    public partial class FloderDialogControl : Window
    {
        /// <summary>
        /// Becomes true only after OK passes every check; closing through Exit or the template's
        /// close button leaves it false.
        /// </summary>
        public bool IsOk = false;
        /// <summary>
        /// Read in the Loaded handler, so it must be set before the window loads. True lets OK
        /// create a folder from a typed name and hides Remove. False collapses the new-folder panel
        /// and disables OK and Remove when no folders exist.
        /// </summary>
        public bool ShowNewFolder = true;
        /// <summary>
        /// Set just before IsOk becomes true, as base folder + backslash + typed name.
        /// </summary>
        public string SelectedPath = "";        

        /// <summary>
        /// Holds bare names, not paths, in the same order as folderView.Items; OK and Remove use it
        /// for Contains and IndexOf checks on the typed text.
        /// </summary>
        List<string> folderList = new List<string>();
        string fileDir = "";
        public FloderDialogControl()
        {
            this.InitializeComponent();
            // Joined with a literal backslash, for example Documents\ChartTrader. Creating the
            // folder here gives the later GetDirectories call a folder to read.
            fileDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ChartTrader";
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }
            // The list is filled on Loaded, not here, so that a ShowNewFolder value set after
            // construction is already in effect.
            this.Loaded += new RoutedEventHandler(FloderDialogControl_Loaded);
        }

        void FloderDialogControl_Loaded(object sender, RoutedEventArgs e)
        {
           
            this.folder_Expanded();
            if (!ShowNewFolder)
            {
                NewFolderPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btn_remove.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// If the window template has a part named PART_Close, that part is routed to the Exit
        /// handler, so it closes the window without setting IsOk.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button closeButton = this.Template.FindName("PART_Close", this) as Button;
            if (closeButton != null)
                closeButton.Click += new RoutedEventHandler(btn_Exit_Click);
        }
        
        /// <summary>
        /// Rebuilds both lists from scratch on every call. Each item shows the text after the last
        /// backslash and keeps the full path in Tag; for example, ...\ChartTrader\Daily is shown as
        /// Daily.
        /// </summary>
        void folder_Expanded()
        {
            this.folderView.Items.Clear();
            folderList.Clear();
            try
            {
                foreach (string dir in Directory.GetDirectories(fileDir))
                {
                    ListViewItem lvi = new ListViewItem();
                    lvi.Content = dir.Substring(dir.LastIndexOf(@"\") + 1);
                    lvi.Tag = dir;                    
                    lvi.FontWeight = FontWeights.Normal;
                    folderView.Items.Add(lvi);
                    folderList.Add(lvi.Content.ToString());
                }

                // With ShowNewFolder true and no folders listed, the buttons keep their current
                // state, since OK can still create a folder from a typed name.
                if (folderList.Count > 0)
                {
                    btn_remove.IsEnabled = true;
                    btn_ok.IsEnabled = true;
                }
                else if (!ShowNewFolder)
                {
                    btn_remove.IsEnabled = false;
                    btn_ok.IsEnabled = false;
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Checks the text box in order: empty, invalid file-name characters, trailing space. Each
        /// failure shows a message and returns with the dialog still open.
        /// </summary>
        void btn_OK_Click(object sender, RoutedEventArgs e)
        {
			if (string.IsNullOrEmpty(txtFolderName.Text))
            {
                if (ShowNewFolder)
                {
                    MessageBox.Show("Please Choice One Or Entry Name");
                }
                else
                {
                    // In pick-only mode with an empty list there is nothing to choose, so it
                    // returns without a message.
                    if (folderList.Count > 0)
                    {
                        MessageBox.Show("Please Choice One");
                    }
                }
                return;
            }

            //資料夾檢查
            if (txtFolderName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show(Func.GetResource("TechTrader.warning01", "Illegal Input").ToString());   //含有不合法字元
                return;
            }

            // Only a trailing space is rejected; a leading space passes.
            if (txtFolderName.Text.EndsWith(" "))
            {
                MessageBox.Show(Func.GetResource("TechTrader.warning02", "Illegal Input").ToString());   //結尾不能有空白
                return;
            }

            SelectedPath = fileDir + @"\" + txtFolderName.Text;
            // A folder is created only in new-folder mode, and only if the name is neither in the
            // list nor already on disk. In pick-only mode the typed path is returned as it is.
            if (ShowNewFolder && !folderList.Contains(txtFolderName.Text) && !Directory.Exists(SelectedPath))
            {
                Directory.CreateDirectory(SelectedPath);
            }
            IsOk = true;
            this.Close();
        }

        void btn_Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        
        /// <summary>
        /// Deletes the named folder and its contents after an OK/Cancel prompt. A name that is not
        /// listed, or a folder already gone, is skipped, but the selection is still cleared and the
        /// button states are refreshed.
        /// </summary>
        void btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtFolderName.Text))
            {
                if (MessageBox.Show(Func.GetResource("TechTrader.k56").ToString(), Func.GetResource("TechTrader.k51").ToString(), MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                { 
                    return; 
                }

                string deleteFloderPath = fileDir + @"\" + txtFolderName.Text;
                int deleteIndex = folderList.IndexOf(txtFolderName.Text);

                if (deleteIndex >= 0 && Directory.Exists(deleteFloderPath))
                {
                    try
                    {
                        // Removes by the listed name's index from both lists before deleting on disk,
                        // relying on the two staying aligned; a failure here or in the delete is
                        // only shown as a message.
                        folderList.RemoveAt(deleteIndex);
                        folderView.Items.RemoveAt(deleteIndex);                                               
                        Directory.Delete(deleteFloderPath, true);
                    }
                    catch (Exception eee)
                    {
                        MessageBox.Show(eee.Message);                        
                    }
                }
                // If an item was selected, this raises folderView_SelectionChanged, which empties
                // the text box.
                folderView.SelectedIndex = -1;
                
                if (folderList.Count > 0)
                {
                    btn_remove.IsEnabled = true;
                    btn_ok.IsEnabled = true;
                }
                else
                {
                    btn_remove.IsEnabled = false;
                    btn_ok.IsEnabled = false;
                }
            }
            
        }

        /// <summary>
        /// Keeps the text box in step with the list: selecting an item copies its shown name, and
        /// deselecting empties the box.
        /// </summary>
        private void folderView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (folderView.SelectedIndex != -1)
            {
                txtFolderName.Text = ((ListViewItem)folderView.SelectedItem).Content.ToString();
            }
            else
            {
                txtFolderName.Text = "";
            }
        }        
    }
}
