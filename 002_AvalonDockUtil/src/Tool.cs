/*
 * Builds and manages AvalonDock layouts for a WPF control. It creates anchorable panes whose
 * content is loaded from component XAML files, and it rebuilds a whole DockingManager from a saved
 * layout XML by rewriting that XML into XAML text and parsing it. Other methods walk the layout
 * tree (pane groups hold groups or panes, panes hold anchorables) to dock, hide, tear down, find
 * or focus hosted controls. The link between an anchorable and its hosted control is the content
 * Grid's Tag, which the creation paths set and UpdateUserSetting and UpdateTitle read back from a
 * UserControl's parent Grid. Many methods catch exceptions and log them through Func.SystemLogger
 * instead of letting them propagate.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Selectors;
using System.Xml;
using System.Diagnostics;


namespace AvalonDockUtil
{
    /// <summary>
    /// Tool.xaml 的互動邏輯
    /// </summary>
    public partial class Tool : UserControl
    {
        /// <summary>
        /// Advances by one on each AddLayoutAnchorableComponent call and wraps with modulo, so it
        /// cycles 0, 1, … 9, 0.
        /// </summary>
        int m_nPopCnt = 0;

        /// <summary>
        /// 以預設大小新增浮動元件視窗
        /// </summary>
        /// <param name="dm"></param>
        /// <param name="title"></param>
        /// <param name="comName"></param>
        public LayoutAnchorable AddLayoutAnchorableComponent2(DockingManager dm, string title, string comName, string param = "")
        {
            // Forwards with bDockIn false, so the new anchorable floats, and with the 640x480
            // floating size unless the component's Grid Tag overrides it.
            return AddLayoutAnchorableComponent(dm, title, comName, param);
        }
        /// <summary>
        /// 新增元件視窗
        /// </summary>
        /// <param name="dm"></param>
        /// <param name="title"></param>
        /// <param name="comName"></param>
        public LayoutAnchorable AddLayoutAnchorableComponent(DockingManager dm, string title, string comName, string param = "", bool bDockIn = false, double dbWidth = 640, double dbHeight = 480)
        {
            // Start time for the Begin/End/Diff log lines at the end. They are written whether or
            // not the body threw.
            DateTime dtStrart = DateTime.Now;
            // Created before the try and returned regardless. If a later step throws, for example
            // a missing component file, the caller still gets this anchorable, possibly already in
            // the layout but with no content.
            LayoutAnchorable lada = new LayoutAnchorable();
            try
            {
                // Every call adds a fresh pane group under the root panel, holding one pane
                // holding just this anchorable. Nothing is merged into existing panes.
                LayoutAnchorablePaneGroup lga = new LayoutAnchorablePaneGroup();
                LayoutAnchorablePane lap = new LayoutAnchorablePane();
                dm.Layout.RootPanel.Children.Add(lga);
                lga.Children.Add(lap);
                lap.Children.Add(lada);
                // ContentId is the decimal text of this instance's hash code.
                lada.ContentId = lada.GetHashCode().ToString();
                lada.Title = title;
                lada.ComponentName = comName;
                // The file path is Prop.AppCulturePath + "DockComs\" + comName + ".xaml".
                // FileMode.Open throws when the file is missing, which jumps to the catch and
                // leaves Content null.
                using (var fs = new System.IO.FileStream(Prop.AppCulturePath + "DockComs\\" + comName + ".xaml", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // The root element of the component file becomes the anchorable's content. The
                    // Tag handling below expects that root to be a Grid.
                    lada.Content = System.Windows.Markup.XamlReader.Load(fs);
                }
                // The caller's size is the default. A valid size in the component Grid's Tag
                // replaces it below.
                lada.FloatingWidth = dbWidth;
                lada.FloatingHeight = dbHeight;
                if (lada.Content != null)
                {
                    var gd = lada.Content as Grid;
                    if (gd != null)
                    {
                        if (gd.Tag != null)
                        {
                            // The Tag is read as "width,height". For example, "800,600" gives
                            // 800x600. A value that fails TryParse becomes 0, so either value at
                            // 50 or below keeps the caller's size. Fields after the second are
                            // ignored.
                            var sa = gd.Tag.ToString().Split(',');
                            if (sa.Length > 1)
                            {
                                double dw = 0;
                                double dh = 0;
                                double.TryParse(sa[0], out dw);
                                double.TryParse(sa[1], out dh);
                                if (dw > 50 && dh > 50)
                                {
                                    lada.FloatingWidth = dw;
                                    lada.FloatingHeight = dh;
                                }
                            }
                        }
                        // NaN width and height make the Grid size to its pane instead of keeping a
                        // fixed design size from the file.
                        gd.Width = double.NaN;
                        gd.Height = double.NaN;
                    }
                }
                // With the modulo below, a counter at 9 goes to 0.
                m_nPopCnt++;
                m_nPopCnt %= 10;
                // The System.Windows.Forms screen holding the main window. Its WorkingArea is in
                // device pixels and excludes the taskbar.
                var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                var dpiMatrix = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow);
                // M11 of TransformFromDevice converts device pixels to WPF units. At 150% scaling
                // it is 1/1.5, about 0.667. Without a presentation source the factor is 1.0.
                double dDisplayFactor = dpiMatrix != null && dpiMatrix.CompositionTarget != null ? dpiMatrix.CompositionTarget.TransformFromDevice.M11 : 1.0;
                var rcBounds = screen.WorkingArea;
                // The working area is converted to WPF units and truncated. For example, 2880
                // device pixels at factor 0.667 gives 1920.
                var sw = (int)System.Math.Floor(rcBounds.Width * dDisplayFactor);
                var sh = (int)System.Math.Floor(rcBounds.Height * dDisplayFactor);
                // The centring uses the floating size, the caller's or the one taken from the
                // Tag. For example, a 1920x1040 working area at (0,0) with factor 1.0 and width
                // 640 gives a left of (1920-640)/2 = 640.
                lada.FloatingLeft = (sw - lada.FloatingWidth * dDisplayFactor) / 2 + rcBounds.Left * dDisplayFactor;
                // Vertical centring works like the left edge. For example, a working-area height
                // of 1040 with factor 1.0 and floating height 480 gives a top of (1040-480)/2 =
                // 280.
                lada.FloatingTop = (sh - lada.FloatingHeight * dDisplayFactor) / 2 + rcBounds.Top * dDisplayFactor;
                // With bDockIn true the anchorable stays docked in the pane group added above.
                // Otherwise Float() moves it into a floating window.
                if (bDockIn == false)
                {
                    lada.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    lada.Float();
                }
                // The Tag is overwritten with the anchorable itself, replacing the size text read
                // above. UpdateUserSetting and UpdateTitle find the anchorable through this Tag. A
                // blank param leaves the Grid's DataContext untouched rather than setting an empty
                // string.
                if (lada.Content != null)
                {
                    var gd = lada.Content as Grid;
                    if (gd != null)
                    {
                        gd.Tag = lada;
                        if (!string.IsNullOrWhiteSpace(param))
                        {
                            gd.DataContext = param;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is discarded. The timing log and the return still run.
                ex.ToString();
            }
            
            DateTime dtEnd = DateTime.Now;
            // The FFF specifier drops trailing zeros of the milliseconds, so the timestamps can
            // differ in length.
            string sMsg = dtStrart.ToString("yyyyMMddHHmmssFFF") + " AddLayoutAnchorableComponent Begin";
            Func.SystemLogger(LogStatus.INFO, this, sMsg);

            sMsg = dtEnd.ToString("yyyyMMddHHmmssFFF") + " AddLayoutAnchorableComponent End";
            Func.SystemLogger(LogStatus.INFO, this, sMsg);

            TimeSpan diff = (dtEnd - dtStrart);
            // The cast truncates fractional milliseconds. For example, 12.9 ms logs as "Diff 12
            // ms".
            int nms = (int)diff.TotalMilliseconds;
            sMsg = "Diff " + nms.ToString() + " ms";
            Func.SystemLogger(LogStatus.INFO, this, sMsg);
            return lada;
        }

        /// <summary>
        /// 將所有浮動視窗Dock回主視窗
        /// </summary>
        /// <param name="dm"></param>
        public void DockFloatingWindows(DockingManager dm)
        {
            // Dock() changes the collections being enumerated, so an enumeration can throw part
            // way through. The outer catch swallows that and this loop starts again over whatever
            // is still floating. The loop ends when no floating window remains, or when a pass
            // empties none (a window holding nothing that docks).
            int count;
            // The count is snapshotted each pass so the check after the pass can tell whether
            // anything was docked.
            while ((count = dm.Layout.FloatingWindows.Count) > 0)
            {
                try
                {
                    // Dock() 將自己(Child)從自己(Parent)的Children中移除, 導致下一個FloatingWindows為null
                    foreach (LayoutFloatingWindow lfw in dm.Layout.FloatingWindows)
                    {
                        try
                        {
                            // Each child of a floating window (a pane group or pane) is walked
                            // down to its anchorables, which are docked one by one.
                            foreach (var lc in lfw.Children)
                            {
                                DockLayoutAnchorable(lc);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A failure inside one floating window is logged. The outer loop moves
                            // on to the next window unless the changed collection makes the
                            // enumeration itself throw.
                            Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                        }
                    }
                }
                catch (System.Exception)
                {
                }
                if (dm.Layout.FloatingWindows.Count == count) break;
            }
        }
        /// <summary>
        /// Hides the host Grid and each floating window of its DockingManager. Floating windows are
        /// separate windows, so hiding the Grid alone would leave them on screen. When the Grid has
        /// children, its first child must be a DockingManager.
        /// </summary>
        public void DockHideLayout(Grid grid)
        {
            if (grid != null)
            {
                grid.Visibility = Visibility.Hidden;
                if (grid.Children.Count > 0)
                {
                    var dm = grid.Children[0] as DockingManager;
                    // These are the DockingManager's floating window controls, not the
                    // layout-model FloatingWindows used elsewhere.
                    foreach (var child in dm.FloatingWindows)
                    {
                        child.Visibility = Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// Teardown runs when the manager's Tag holds its hosting Grid, as 013's layouts set it.
        /// Anchorables in the root panel and in floating windows are hidden and their content
        /// cleared; the walks go backwards, as a hidden anchorable leaves its pane.
        /// </summary>
        public void DockingManagerUnload(DockingManager dm)
        {
            try
            {
                // Managers whose Tag is not a Grid are left untouched.
                if (dm.Tag is Grid)
                {
                    for (int i = dm.Layout.RootPanel.Children.Count - 1 ; i >= 0 ; i-- )
                    {
                        var lc = dm.Layout.RootPanel.Children[i];
                        SetAnchorNull(lc);
                    }
                    // The list copy means the loop enumerates a snapshot, even if hiding
                    // anchorables changes the live FloatingWindows collection.
                    foreach (var child in new System.Collections.Generic.List<LayoutFloatingWindow>(dm.Layout.FloatingWindows))
                    {
                        foreach (var lc in child.Children)
                        {
                            SetAnchorNull(lc);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Mirror of DockHideLayout: shows the Grid and its manager's floating windows again, with
        /// the same precondition on the first child.
        /// </summary>
        public void DockShowLayout(Grid grid)
        {
            if (grid != null)
            {
                grid.Visibility = Visibility.Visible;
                if (grid.Children.Count > 0)
                {
                    var dm = grid.Children[0] as DockingManager;
                    foreach (var child in dm.FloatingWindows)
                    {
                        child.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// XmlReader hands attribute values back unescaped, so an &amp; in a title would otherwise
        /// make the generated XAML unparsable. Every &amp; is escaped before parsing. Returns null
        /// if building or parsing fails.
        /// Each rebuilt panel's Grid holds its anchorable in Tag, as AddLayoutAnchorableComponent
        /// leaves it, for UpdateUserSetting, UpdateTitle and the components' own titles.
        /// </summary>
        public object GetDockingManagerObjectFromXml(string sLayoutFile, string comPath)
        {
            try
            {
                // The replacement runs over the whole generated string, including component XAML
                // inlined from files. An entity already written as &lt; in a component file
                // therefore becomes &amp;lt; and displays literally. If the conversion failed
                // partway, the text is incomplete, Parse throws, and null is returned.
                object ui = System.Windows.Markup.XamlReader.Parse(ConvertXmlToXamlString_LayoutAnchorable(sLayoutFile, comPath).Replace("&", "&amp;"));
                // The generated markup has a root Grid whose first child is the DockingManager. If
                // that does not hold, ui is returned without any Tag setup.
                var dm = (ui as Grid)?.Children[0] as DockingManager;
                if (dm != null)
                {
                    // Docked anchorables and those inside floating windows both get their Grid Tag
                    // set, so title and setting updates work wherever the panel ended up.
                    foreach (var lc in dm.Layout.RootPanel.Children) SetAnchorTag(lc);
                    foreach (var lfw in dm.Layout.FloatingWindows) foreach (var lc in lfw.Children) SetAnchorTag(lc);
                }
                return ui;
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns a fixed credit text.
        /// </summary>
        public string GetInfo()
        {
            return "Power By Northwind Labs & Fabrikam Inc.";
        }

        /// <summary>
        /// Reports whether sender is a control hosted in this manager. It searches the manager's
        /// logical tree first, then the floating windows through the layout model. Each search
        /// swallows its own exceptions, so a failure in the first still allows the second. Matches
        /// are made by GetHashCode equality, not by reference comparison.
        /// </summary>
        public bool IsDockChild(DockingManager dm, object sender)
        {
            try
            {
                var lUserControls = dm.FindLogicalChildren<UserControl>();
                foreach (var uc in lUserControls)
                {
                    if (uc.GetHashCode() == sender.GetHashCode())
                    {
                        return true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // 檢查浮出來的視窗
            try
            {
                // Floating windows are searched separately, through the layout model, with
                // IsFoundChild.
                foreach (LayoutFloatingWindow lfw in dm.Layout.FloatingWindows)
                {
                    foreach (var lpe in lfw.Children)
                    {
                        if (IsFoundChild(lpe, sender))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Walks the rendered visual tree of pane group controls and pane controls. It selects the
        /// first anchorable whose content Grid contains, anywhere below it, a UserControl whose
        /// Type.ToString() (the namespace-qualified type name) equals strTypeName. It returns true
        /// on the first match and false if none is found. Exceptions are not caught here.
        /// </summary>
        public bool FocusChildInDockLayout(DockingManager dm, string strTypeName)
        {
            var vIACs = dm.FindVisualChildren<LayoutAnchorablePaneGroupControl>();
            foreach (var iac in vIACs)
            {
                foreach (var p in iac.Children)
                {
                    if (p is LayoutAnchorablePaneControl)
                    {
                        var lpc = p as LayoutAnchorablePaneControl;
                        foreach (var lapcItem in lpc.Items)
                        {
                            var lanchor = lapcItem as LayoutAnchorable;
                            if (lanchor.Content is Grid)
                            {
                                // This searches the Grid's whole visual subtree, unlike
                                // FocusChildInLayoutAnchorablePane, which checks only the Grid's
                                // first child.
                                var vUCs = (lanchor.Content as Grid).FindVisualChildren<UserControl>();
                                foreach (var uc in vUCs)
                                {
                                    if (uc.GetType().ToString() == strTypeName)
                                    {
                                        // Setting SelectedItem on the pane control brings that
                                        // anchorable's tab to the front.
                                        lpc.SelectedItem = lapcItem;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stores MsgData on the anchorable owning sender. sender must be a UserControl placed
        /// directly in the anchorable's content Grid, whose Tag holds the anchorable. A MsgData
        /// that is not a string sets UserSetting to null through the as-cast.
        /// </summary>
        public void UpdateUserSetting(object sender, object MsgData)
        {
            try
            {
                if (sender != null && sender is UserControl)
                {
                    var lc = sender as UserControl;
                    if (lc.Parent != null && lc.Parent is Grid)
                    {
                        var grid = lc.Parent as Grid;
                        if (grid.Tag is LayoutAnchorable)
                        {
                            var anchor = grid.Tag as LayoutAnchorable;
                            anchor.UserSetting = MsgData as string;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// MsgData is split on commas into left and right titles. For example, "Left,Right" sets
        /// LeftTitle "Left" and RightTitle "Right". Text with no comma changes nothing, and parts
        /// after the second are ignored. The same parent-Grid Tag lookup as UpdateUserSetting finds
        /// the anchorable.
        /// </summary>
        public void UpdateTitle(object sender, object MsgData)
        {
            try
            {
                if (sender != null && sender is UserControl)
                {
                    var lc = sender as UserControl;
                    if (lc.Parent != null && lc.Parent is Grid)
                    {
                        var grid = lc.Parent as Grid;
                        if (grid.Tag is LayoutAnchorable)
                        {
                            var anchor = grid.Tag as LayoutAnchorable;
                            if (MsgData is string)
                            {
                                var data = MsgData as string;
                                var titles = data.Split(',');
                                if (titles.Length > 1)
                                {
                                    anchor.LeftTitle = titles[0];
                                    anchor.RightTitle = titles[1];
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        public Tool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Streams the saved layout XML with XmlReader and writes XAML text for a Grid holding a
        /// DockingManager. Saved element names are mapped to xcad elements, Id attributes are
        /// dropped, and each named anchorable gets its component file's XAML inlined as content.
        /// Reading stops at the end of FloatingWindows, or at an empty FloatingWindows, and
        /// LayoutRoot is closed there, so nothing after that element is read. On a missing file the
        /// result is the bare manager shell. On an exception the result is the partial text.
        /// </summary>
        private string ConvertXmlToXamlString_LayoutAnchorable(string filename, string comPath)
        {
            string sResult = string.Empty;
            try
            {
                // Declares the namespaces the inlined component XAML can use (presentation, x, d,
                // mc, xctk, xcad, s), since the component files are pasted in without their own
                // root declarations.
                sResult = "<Grid \r\n";
                sResult += "    xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"\r\n";
                sResult += "    xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\r\n";
                sResult += "    xmlns:d=\"http://schemas.microsoft.com/expression/blend/2008\"\r\n";
                sResult += "    xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"\r\n";
                sResult += "    xmlns:xctk=\"http://schemas.xceed.com/wpf/xaml/toolkit\"\r\n";
                sResult += "    xmlns:xcad=\"http://schemas.xceed.com/wpf/xaml/avalondock\"\r\n";
                sResult += "    xmlns:s=\"clr-namespace:System;assembly=mscorlib\"\r\n";
                sResult += "     >\r\n";
                sResult += "     <Grid.RowDefinitions>\r\n";
                sResult += "         <RowDefinition Height=\"*\"></RowDefinition>\r\n";
                sResult += "     </Grid.RowDefinitions>\r\n";
                sResult += "     <Grid.ColumnDefinitions>\r\n";
                sResult += "          <ColumnDefinition Width=\"*\"></ColumnDefinition>\r\n";
                sResult += "     </Grid.ColumnDefinitions>\r\n";
                sResult += "     <xcad:DockingManager Grid.Row=\"0\" Grid.Column=\"0\"\r\n";
                sResult += "                x:Name=\"dockManager\"\r\n";
                sResult += "                AllowMixedOrientation=\"True\"\r\n";
                sResult += "                BorderBrush=\"Black\"\r\n";
                sResult += "                BorderThickness=\"1\"\r\n";
                sResult += "                >\r\n";
                // When the file is missing, the layout body is skipped and the shell is closed
                // below, so the caller parses a DockingManager with no saved layout.
                if (File.Exists(filename))
                {
                    using (XmlReader xmlrdr = XmlReader.Create(filename))
                    {
                        bool bFloatingWindow = false;
                        bool bFloatingWindowEmpty = false;
                        // bFloatingWindowEmpty is the stop flag. It is set both at an empty
                        // FloatingWindows and at its end tag, and both places write the LayoutRoot
                        // close themselves.
                        while ((bFloatingWindowEmpty == false) && xmlrdr.Read())
                        {
                            if (xmlrdr.IsStartElement())
                            {
                                // Default tag ending. The second switch replaces it for elements
                                // whose attributes it copies.
                                string strTmp = " >\r\n";
                                switch (xmlrdr.Name)
                                {
                                    // The first switch writes only the opening tag name for these
                                    // elements. Their attributes and the closing ">" or "/>" come
                                    // from the second switch. Elements handled only here get a
                                    // complete tag.
                                    case "LayoutRoot":
                                    case "LayoutAnchorable":
                                        sResult += "<xcad:" + xmlrdr.Name;
                                        break;
                                    case "LayoutAnchorablePaneGroup":
                                    case "LayoutAnchorablePane":
                                        // 把空的Element拿掉 
                                        if (xmlrdr.IsEmptyElement && (bFloatingWindow == false))
                                        {
                                            continue;
                                        }
                                        sResult += "<xcad:" + xmlrdr.Name;
                                        break;
                                    // The docked root panel becomes a LayoutPanel. A RootPanel met
                                    // after FloatingWindows has started becomes a pane group
                                    // instead.
                                    case "RootPanel":
                                        if (bFloatingWindow)
                                        {
                                            sResult += "<xcad:LayoutAnchorablePaneGroup";
                                        }
                                        else
                                        {
                                            sResult += "<xcad:LayoutPanel";
                                        }
                                        
                                        break;
                                    // Nested saved LayoutPanels become pane groups. The end-tag
                                    // switch closes them with the matching name.
                                    case "LayoutPanel":
                                        sResult += "<xcad:LayoutAnchorablePaneGroup";
                                        break;
                                    case "FloatingWindows":
                                        // From here on, RootPanel elements belong to floating
                                        // windows and map to pane groups.
                                        bFloatingWindow = true;
                                        // No floating windows: LayoutRoot is closed now and the
                                        // loop stops after this read.
                                        if (xmlrdr.IsEmptyElement)
                                        {
                                            bFloatingWindowEmpty = true;
                                            sResult += "</xcad:LayoutRoot>\r\n";
                                            continue;
                                        }
                                        sResult += "<xcad:LayoutRoot.FloatingWindows>\r\n";
                                        break;
                                    case "LayoutFloatingWindow":
                                    case "LayoutAnchorableFloatingWindow":
                                        // Both floating window kinds become
                                        // LayoutAnchorableFloatingWindow, without attributes.
                                        // Empty ones are skipped because they report no end
                                        // element to close them.
                                        if (xmlrdr.IsEmptyElement)
                                        {
                                            continue;
                                        }
                                        sResult += "<xcad:LayoutAnchorableFloatingWindow>\r\n";
                                        break;
                                    // Document elements become empty, self-closing anchorable
                                    // elements. Their end elements are skipped in the end-tag
                                    // switch.
                                    case "LayoutDocumentPaneGroup":
                                        sResult += "<xcad:LayoutAnchorablePaneGroup />";
                                        break;
                                    case "LayoutDocumentPane":
                                        sResult += "<xcad:LayoutAnchorablePane />";
                                        break;
                                    case "LayoutDocument":
                                        sResult += "<xcad:LayoutAnchorable />";
                                        break;
                                    // Auto-hidden panels are saved in anchor groups in the
                                    // root's side elements; empty ones are skipped, as they
                                    // report no end element.
                                    case "TopSide":
                                    case "RightSide":
                                    case "LeftSide":
                                    case "BottomSide":
                                        if (xmlrdr.IsEmptyElement)
                                        {
                                            continue;
                                        }
                                        // Each side is wrapped in its LayoutRoot property element
                                        // plus a LayoutAnchorSide. The end-tag switch closes both
                                        // together.
                                        sResult += "<xcad:LayoutRoot." + xmlrdr.Name + ">\r\n<xcad:LayoutAnchorSide>\r\n";
                                        break;
                                    // Anchor groups are written without their saved attributes.
                                    case "LayoutAnchorGroup":
                                        if (xmlrdr.IsEmptyElement)
                                        {
                                            continue;
                                        }
                                        sResult += "<xcad:LayoutAnchorGroup>\r\n";
                                        break;
                                }

                                switch (xmlrdr.Name)
                                {
                                    // Copies every attribute except Id. For example,
                                    // <LayoutAnchorablePane Id="a" DockWidth="300"/> becomes
                                    // <xcad:LayoutAnchorablePane DockWidth="300" />. An empty
                                    // source element is written self-closing because the reader
                                    // reports no end element for it.
                                    case "LayoutRoot":
                                    case "RootPanel":
                                    case "LayoutPanel":
                                    case "LayoutAnchorablePaneGroup":
                                    case "LayoutAnchorablePane":
                                        bool noChildren = false;
                                        if (xmlrdr.IsEmptyElement)
                                        {
                                            noChildren = true;
                                        }
                                        for (int i = 0; i < xmlrdr.AttributeCount; i++)
                                        {
                                            xmlrdr.MoveToAttribute(i);
                                            // 讀取之後ID在呼叫CloseAllselectgroup的時候會對不上號
                                            if (xmlrdr.Name != "Id")
                                            {
                                                sResult += " " + xmlrdr.Name + "=\"" + xmlrdr.Value + "\"";
                                            }
                                        }
                                        // MoveToElement returns the reader from the attributes to
                                        // the element, so the next Read continues after it and the
                                        // end-tag logic sees the right node.
                                        xmlrdr.MoveToElement();
                                        if (noChildren)
                                        {
                                            strTmp = " />\r\n";
                                        }
                                        else
                                        {
                                            strTmp = " >\r\n";
                                        }
                                        sResult += strTmp;
                                        break;
                                    // The component name is ComponentName if present, otherwise
                                    // Title. A Title read after ComponentName does not override
                                    // it. When ComponentName is missing, one is written with the
                                    // title's value. For example, Title="Quotes" alone gives
                                    // ComponentName="Quotes" and inlines Quotes.xaml.
                                    case "LayoutAnchorable":
                                        string name = string.Empty;
                                        bool bFind = false;
                                        for (int i = 0; i < xmlrdr.AttributeCount; i++)
                                        {
                                            xmlrdr.MoveToAttribute(i);
                                            switch (xmlrdr.Name)
                                            {
                                                case "Title":
                                                    if (string.IsNullOrEmpty(name))
                                                    {
                                                        name = xmlrdr.Value;
                                                    }
                                                    sResult += " " + xmlrdr.Name + "=\"" + xmlrdr.Value + "\"";
                                                    break;
                                                case "ComponentName":
                                                    name = xmlrdr.Value;
                                                    bFind = true;
                                                    sResult += " " + xmlrdr.Name + "=\"" + xmlrdr.Value + "\"";
                                                    break;
                                                case "IconSource":
                                                    try
                                                    {
                                                        if (File.Exists(xmlrdr.Value.Replace("file:///", "")))
                                                        {
                                                            sResult += " " + xmlrdr.Name + "=\"" + xmlrdr.Value + "\"";
                                                        }
                                                        else
                                                        {
                                                            var DImgConv = Application.Current.TryFindResource("I4F_DImgConv") as IValueConverter;
                                                            ImageSource IconSource = null;
                                                            if (name == "技術分析")
                                                            {
                                                                // The "Dark" value of AppExtendedResources picks the
                                                                // dark image; any other value picks the light one.
                                                                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                                                                {
                                                                    IconSource = DImgConv?.Convert(null, typeof(string), "chart_trader_dark2.png", System.Globalization.CultureInfo.CurrentUICulture) as ImageSource;
                                                                }
                                                                else
                                                                {
                                                                    IconSource = DImgConv?.Convert(null, typeof(string), "chart_trader_light2.png", System.Globalization.CultureInfo.CurrentUICulture) as ImageSource;
                                                                }
                                                            }
                                                            if (IconSource != null)
                                                            {
                                                                sResult += " " + xmlrdr.Name + "=\"" + IconSource.ToString() + "\"";
                                                            }
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    break;
                                                // These saved attributes are not written to the
                                                // XAML.
                                                case "Id":
                                                case "PreviousContainerId":
                                                case "PreviousContainerIndex":
                                                case "IsLastFocusedDocument":
                                                case "ConnectionId":
                                                case "CanHide":
                                                    break;
                                                default:
                                                    sResult += " " + xmlrdr.Name + "=\"" + xmlrdr.Value + "\"";
                                                    break;
                                            }
                                        }
                                        xmlrdr.MoveToElement();
                                        if (bFind == false)
                                        {
                                            sResult += " ComponentName=\"" + name + "\"";
                                        }
                                        // A named anchorable is written open, filled with its
                                        // component XAML and closed right away. If
                                        // ReadComponentFile fails it returns "", giving an
                                        // anchorable with no content.
                                        if (string.IsNullOrWhiteSpace(name))
                                        {
                                            sResult += strTmp;
                                        }
                                        else
                                        {
                                            strTmp = " >\r\n";
                                            sResult += strTmp;
                                            // Component files are read from comPath + name +
                                            // ".xaml", a path the caller supplies, not the
                                            // DockComs folder used by
                                            // AddLayoutAnchorableComponent.
                                            sResult += ReadComponentFile(name, comPath);
                                            sResult += "</xcad:LayoutAnchorable>\r\n";
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                // End elements. Only non-empty elements reach here, because
                                // XmlReader reports no end node for an empty element.
                                switch (xmlrdr.Name)
                                {
                                    case "LayoutDocumentPaneGroup":
                                    case "LayoutDocumentPane":
                                    case "LayoutDocument":
                                        continue;
                                    case "RootPanel":
                                        if (bFloatingWindow)
                                        {
                                            sResult += "</xcad:LayoutAnchorablePaneGroup>\r\n";
                                        }
                                        else
                                        {
                                            sResult += "</xcad:LayoutPanel>\r\n";
                                        }
                                        break;
                                    case "LayoutPanel":
                                        sResult += "</xcad:LayoutAnchorablePaneGroup>\r\n";
                                        break;
                                    // Ending FloatingWindows also closes LayoutRoot and sets the
                                    // stop flag, so the reader never reaches LayoutRoot's own end
                                    // element.
                                    case "FloatingWindows":
                                        bFloatingWindow = false;
                                        bFloatingWindowEmpty = true;
                                        sResult += "</xcad:LayoutRoot.FloatingWindows>\r\n";
                                        sResult += "</xcad:LayoutRoot>\r\n";
                                        break;
                                    case "LayoutFloatingWindow":
                                    case "LayoutAnchorableFloatingWindow":
                                        sResult += "</xcad:LayoutAnchorableFloatingWindow>\r\n";
                                        break;
                                    case "TopSide":
                                    case "RightSide":
                                    case "LeftSide":
                                    case "BottomSide":
                                        sResult += "</xcad:LayoutAnchorSide>\r\n</xcad:LayoutRoot." + xmlrdr.Name + ">\r\n";
                                        break;
                                    // LayoutRoot, pane and anchor groups, panes and anchorables
                                    // close under their own name.
                                    default:
                                        sResult += "</xcad:" + xmlrdr.Name + ">\r\n";
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The message box blocks until dismissed. Afterwards the shell is completed
                    // below.
                    string sMsg = "Can't find " + filename;
                    Func.SystemLogger(LogStatus.OTHER, this, sMsg);
                    MessageBox.Show(sMsg);
                }              
                sResult += "     </xcad:DockingManager>\r\n";
                sResult += "</Grid>";
            }
            catch (System.Exception ex)
            {
                // An exception returns the text built so far, without the closing tags, so the
                // caller's Parse fails and it returns null.
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                MessageBox.Show(ex.Message);
            }
            return sResult;
        }

        /// <summary>
        /// comPath is concatenated directly, so it must end with a path separator. Returns the
        /// whole file text, or "" after logging any read failure.
        /// </summary>
        private string ReadComponentFile(string name, string comPath)
        {
            try
            {
                using (StreamReader sr = new StreamReader(comPath + name + ".xaml"))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (System.Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Recurses through pane groups and panes. Each anchorable is hidden and its Grid emptied,
        /// which detaches the hosted control. Elements of any other type are left untouched.
        /// The walk goes last child first.
        /// </summary>
        private void SetAnchorNull(object child)
        {
            // Null input is ignored, so callers can pass layout children without checking.
            if (child == null)
            {
                return;
            }
            // LayoutAnchorablePaneGroup
            if (child is LayoutAnchorablePaneGroup)
            {
                var lapg = child as LayoutAnchorablePaneGroup;
                for (int i = lapg.Children.Count - 1; i >= 0; i--)
                {
                    SetAnchorNull(lapg.Children[i]);
                }
            }
            // LayoutAnchorablePane
            else if (child is LayoutAnchorablePane)
            {
                var lap = child as LayoutAnchorablePane;
                for (int i = lap.Children.Count - 1; i >= 0; i--)
                {
                    SetAnchorNull(lap.Children[i]);
                }
            }
            // LayoutAnchorable
            else if (child is LayoutAnchorable)
            {
                var lanchor = child as LayoutAnchorable;
                // Hiding removes the anchorable from its pane, which is why the loops above walk
                // indices from the end.
                lanchor.Hide(true);
                if (lanchor.Content != null && lanchor.Content is Grid)
                {
                    (lanchor.Content as Grid).Children.Clear();
                }
            }
        }

        /// <summary>
        /// Same walk as SetAnchorNull: each anchorable's content Grid takes the anchorable as Tag.
        /// </summary>
        private void SetAnchorTag(object child)
        {
            // Depth-first over groups and panes. Anchorables whose content is not a Grid are
            // skipped.
            if (child is LayoutAnchorablePaneGroup lapg) foreach (var c in lapg.Children) SetAnchorTag(c);
            else if (child is LayoutAnchorablePane lap) foreach (var c in lap.Children) SetAnchorTag(c);
            else if (child is LayoutAnchorable lanchor && lanchor.Content is Grid gd) gd.Tag = lanchor;
        }

        /// <summary>
        /// Same walk as SetAnchorNull, docking each anchorable. Dock() removes the anchorable from
        /// its pane, so reverse indices keep the remaining ones valid. A failure on one anchorable
        /// is swallowed and the rest are still tried.
        /// </summary>
        private void DockLayoutAnchorable(object child)
        {
            if (child == null)
            {
                return;
            }
            // LayoutAnchorablePaneGroup
            if (child is LayoutAnchorablePaneGroup)
            {
                var lapg = child as LayoutAnchorablePaneGroup;
                for (int i = lapg.Children.Count - 1; i >= 0; i--)
                {
                    DockLayoutAnchorable(lapg.Children[i]);
                }
            }
            // LayoutAnchorablePane
            else if (child is LayoutAnchorablePane)
            {
                var lap = child as LayoutAnchorablePane;
                for (int i = lap.Children.Count - 1; i >= 0; i--)
                {
                    DockLayoutAnchorable(lap.Children[i]);
                }
            }
            // LayoutAnchorable
            else if (child is LayoutAnchorable)
            {
                try
                {
                    var lanchor = child as LayoutAnchorable;
                    lanchor.Dock();
                }
                catch (System.Exception ex)
                {
                    ex.ToString();
                }
            }
        }

        /// <summary>
        /// Forward depth-first search, since nothing is removed. An anchorable matches when its
        /// content Grid's first child has the same hash code as sender. A null sender makes that
        /// comparison throw, which is caught and counts as no match.
        /// </summary>
        private bool IsFoundChild(object child, object sender)
        {
            if (child == null)
            {
                return false;
            }
            // LayoutAnchorablePaneGroup
            if (child is LayoutAnchorablePaneGroup)
            {
                var lapg = child as LayoutAnchorablePaneGroup;
                for (int i = 0; i < lapg.Children.Count; i++)
                {
                    if (IsFoundChild(lapg.Children[i], sender))
                    {
                        return true;
                    }
                }
            }
            // LayoutAnchorablePane
            else if (child is LayoutAnchorablePane)
            {
                var lap = child as LayoutAnchorablePane;
                for (int i = 0; i < lap.Children.Count; i++)
                {
                    if (IsFoundChild(lap.Children[i], sender))
                    {
                        return true;
                    }
                }
            }
            // LayoutAnchorable
            else if (child is LayoutAnchorable)
            {
                try
                {
                    var lanchor = child as LayoutAnchorable;
                    if (lanchor.Content != null && lanchor.Content is Grid)
                    {
                        var grid = lanchor.Content as Grid;

                        if (grid.Children.Count > 0 && grid.Children[0] != null && (grid.Children[0].GetHashCode() == sender.GetHashCode()))
                        {
                            return true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ex.ToString();
                }
            }
            return false;
        }

        /// <summary>
        /// Model-based depth-first search over nested groups and panes. It stops at the first pane
        /// that reports a match.
        /// </summary>
        private bool FocusChildInLayoutAnchorablePaneGroup(LayoutAnchorablePaneGroup lapg, string strTypeName)
        {
            for (int i = 0; i < lapg.ChildrenCount; i++)
            {
                var lpa = lapg.Children[i];
                if (lpa is LayoutAnchorablePaneGroup)
                {
                    if (FocusChildInLayoutAnchorablePaneGroup(lpa as LayoutAnchorablePaneGroup, strTypeName))
                    {
                        return true;
                    }
                }
                else if (lpa is LayoutAnchorablePane)
                {
                    if (FocusChildInLayoutAnchorablePane(lpa as LayoutAnchorablePane, strTypeName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first child of each anchorable's content Grid is compared, by exact
        /// namespace-qualified type name.
        /// </summary>
        private bool FocusChildInLayoutAnchorablePane(LayoutAnchorablePane lap, string strTypeName)
        {
            for (int i = 0; i < lap.ChildrenCount; i++)
            {
                // Content 還有內嵌UserControl
                if (lap.Children[i].Content != null && lap.Children[i].Content is Grid && (lap.Children[i].Content as Grid).Children.Count > 0
                    && (lap.Children[i].Content as Grid).Children[0] != null
                    && (lap.Children[i].Content as Grid).Children[0].GetType().ToString() == strTypeName)
                {
                    // Setting SelectedContentIndex makes that anchorable the active tab of its
                    // pane.
                    lap.SelectedContentIndex = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes a static on AnchorableTitleDataTemplateSelector, so it applies to every title
        /// that selector renders, not just this control's.
        /// </summary>
        public void SetTitleFontSizeType(int type)
        {
            AnchorableTitleDataTemplateSelector.TitleFontSizeType = type;
        }
    }
}
