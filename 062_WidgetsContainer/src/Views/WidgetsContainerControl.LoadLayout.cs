/*
 * Restores a saved workspace into this container window. A named layout in WorkSpace\Layout.ini
 * points to a main page and to child pages, and each page file holds the window geometry plus a
 * list of saved MDI children. LoadLayout works in two modes. In Layout mode it reads the ini
 * section, calls itself in Page mode for the main page, starts one child process per listed child
 * page and reports the window count. In Page mode it loads MdiContainerSettings, queues window
 * placement and container clearing on the dispatcher, then starts a thread that posts one MdiChild
 * build per saved entry back to the dispatcher. Shared fields such as isLayoutLoadedOK and the
 * region-type dictionaries tie these posted steps together, and a true result means nothing was
 * loaded.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using TCoreAPI;
using WPF.MDI;
using Microsoft.Win32;
using System.Windows.Documents;
using System.Xml.Linq;
using System.Windows.Markup;
using System.Diagnostics;
using System.IO.Compression;
using Prism.Events;
using System.Text.RegularExpressions;

using System.Reflection;
using System.Xml.Linq;
using System.Diagnostics;
using System.Web;
using System.Security.Cryptography;
using CommonServiceLocator;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using System.Security;




namespace WidgetsContainer.Views
{
    public partial class WidgetsContainerControl : UserControl
    {
        /// <summary>
        /// Expects name to be a Layout.ini section for LoadLayoutType.Layout, or a page file name
        /// or full path for Page. Near the end it sets WPF control properties such as
        /// btn_autoResize.IsChecked directly, so it has to run on the UI thread. It returns true
        /// when a needed file or the settings are missing or an outer exception occurs. The
        /// single-widget and mini-mode exits return false without loading anything.
        /// </summary>
        private bool LoadLayout(string name, LoadLayoutType type = LoadLayoutType.Layout)
        {
            CommonLogs.Debug(this, $"[LoadLayout] name={name} type={type} bSingleWidgetApp={bSingleWidgetApp}");

            // A single-widget app has no layout to restore. Only the window size from user
            // settings is applied, and false is returned before the close event and SaveRecent.
            if (bSingleWidgetApp)
            {
                RestoreWindowSizeFromUserSetting();

                return false;
            }
            // The switch is read with "1" as its default, so only an explicit "0" combined with
            // MiniMode 1 skips the load. Any other value, including a missing key, lets loading
            // continue in mini mode.
            string Master2_MiniModeSwitch = I4Framework.Func.GetAppGlobalPermanentData("Master2_MiniModeSwitch", "1");
            if (Master2_MiniModeSwitch == "0")
            {
                if (MiniMode == 1)
                {
                    CommonLogs.Debug(this, $"[LoadLayout] return ---> Master2_MiniModeSwitch={Master2_MiniModeSwitch} MiniMode={MiniMode}");
                    return false;
                }
            }

            // Starts false. Each early exit for a missing file or null settings, and the outer
            // catch, sets it to true. The SaveRecent calls below run only while it is still false.
            bool bLoadLayoutRes = false;

            try
            {
                // Publishes the close event with this control and its guid field before any file
                // is read, so subscribers receive it even when the load then exits early because a
                // file is missing.
                EventPlatformArgs evtArgs = new EventPlatformArgs(this, guid);
                closeMdiChildByWidgetContainerEventPlatform.Publish(evtArgs);

                // WorkSpace sits beside the entry assembly's executable. The path keeps a trailing
                // backslash so file names can be appended directly, e.g. "<exe
                // folder>\WorkSpace\Layout.ini".
                FileInfo info = new FileInfo(Assembly.GetEntryAssembly().Location);
                string workingPath = info.Directory.FullName + @"\WorkSpace\";

                string fullLayoutPath;

                // Layout mode: name is a section in Layout.ini whose "main" key names a page,
                // whose "child" key lists comma-separated key names, and whose other keys hold the
                // page for each listed child.
                if (type == LoadLayoutType.Layout)
                {
                    string filePath = $"{workingPath}Layout.ini";

                    // Without Layout.ini there is nothing to restore. It returns true, which also
                    // skips SaveRecent.
                    if (!File.Exists(filePath))
                    {
                        bLoadLayoutRes = true;
                        return bLoadLayoutRes;
                    }

                    // A child-window process neither loads a main page nor starts further children
                    // here. Its result stays false, so it still reaches SaveRecent(0, name) below.
                    if (!isChildWindow)
                    {
                        // A missing "main" key reads as the empty default, so no page is loaded
                        // and the result stays false.
                        string mainPageName = TCoreAPI.Util.ReadString(name, "main", "", filePath);

                        if (!string.IsNullOrEmpty(mainPageName))
                        {
                            // Recursive Page-mode call whose result becomes this call's result. A
                            // missing or unreadable main page makes the whole layout report true
                            // and skips SaveRecent for the layout name.
                            bLoadLayoutRes = LoadLayout(mainPageName, LoadLayoutType.Page);
                        }

                        // Window count sent to TCore. It starts at 1 for this window and is bumped
                        // once per listed section, even when that section's key is empty and no
                        // process starts, e.g. child="c1,c2" reports 3.
                        int startUpChildIndex = 1;

                        //--------------------------------------------
                        // 有開 Child Process
                        string childWindowSections = TCoreAPI.Util.ReadString(name, "child", "", filePath);
                        CommonLogs.Debug($"[LoadLayout] Layout.ini child={childWindowSections}");
                        if (!string.IsNullOrEmpty(childWindowSections))
                        {
                            // Sections are split on commas without trimming, so each piece is
                            // passed to ReadString exactly as written in the ini.
                            foreach (string secName in childWindowSections.Split(','))
                            {
                                startUpChildIndex++;

                                string childPageName = TCoreAPI.Util.ReadString(name, secName, "", filePath);
                                CommonLogs.Debug($"[LoadLayout] Layout.ini {secName} {childPageName}");
                                if (!string.IsNullOrEmpty(childPageName))
                                {
                                    string childPageNameFullPath = childPageName;
                                    // Page names may be written with or without the PAGE_FILE
                                    // prefix. The prefix is added once so both forms give the same
                                    // full page name, while the bare childPageName is passed on as
                                    // well.
                                    if (!childPageNameFullPath.StartsWith(PAGE_FILE))
                                    {
                                        childPageNameFullPath = PAGE_FILE + childPageNameFullPath;
                                    }

                                    // Each child process gets a new guid in "N" format (32 hex
                                    // digits, no dashes), recorded in childGuidHashSet. This local
                                    // hides the guid field used for the close event above.
                                    string guid = Guid.NewGuid().ToString("N");

                                    childGuidHashSet.Add(guid);

                                    // start_silent_window_delay_time accumulates and is not reset
                                    // here. From 0, the first child raises it to 3000 and each
                                    // later one adds 2000, so three children leave it at 3000,
                                    // then 5000, then 7000.
                                    if (start_silent_window_delay_time == 0)
                                    {
                                        start_silent_window_delay_time += 3000;
                                    }
                                    else
                                    {
                                        start_silent_window_delay_time += 2000;
                                    }


                                    // Starts the child with the prefixed page name, the bare page
                                    // name, an empty string and 0 as the remaining arguments.
                                    StartChildProcess(guid, childPageNameFullPath, childPageName, "", 0);
                                }
                            }
                        }

                        // Sent even when the "child" key is empty, in which case it reports 1.
                        SendTotalWindowCountToTCore(startUpChildIndex);
                        //------------------------------------------------
                    }

                    // The layout name is recorded as recent kind 0 only when the main page loaded
                    // or no main page was named.
                    if (!bLoadLayoutRes)
                    {
                        SaveRecent(0, name);
                    }

                    return bLoadLayoutRes;
                }
                else
                {
                    // Page mode: when name is not an existing file path, it is a bare or prefixed
                    // page name. pageName gets the bare form and name the prefixed form, e.g. "X"
                    // and PAGE_FILE+"X" both yield pageName "X" and name PAGE_FILE+"X".
                    if (type == LoadLayoutType.Page && !File.Exists(name))
                    {
                        if (!name.StartsWith(PAGE_FILE))
                        {
                            pageName = name;
                            name = PAGE_FILE + name;
                        }
                        else
                        {
                            pageName = name.Replace(PAGE_FILE, string.Empty);
                        }
                    }
                }

                // Called before the posted placement step, which clamps against workingArea_top,
                // workingArea_left and workingArea_right.
                GetAllWorkingArea();

                CommonLogs.Debug(this, $"[LoadLayout] layoutName={name}");
                if (!isChildWindow)
                {
                    // Only the main window stores this as the last opened page in
                    // workSpaceSettings. Child processes leave that setting untouched.
                    workSpaceSettings.Last = name;
                }
                // The page is looked up in WorkSpace by default. When name is itself an existing
                // file path, that path is used instead and pageName is taken from its file name
                // with PAGE_FILE removed.
                fullLayoutPath = info.Directory.FullName + @"\WorkSpace\" + name;

                if (File.Exists(name))
                {
                    fullLayoutPath = name;
                    FileInfo fi = new FileInfo(name);
                    pageName = fi.Name.Replace(PAGE_FILE, "");
                }

                MdiContainerSettings settings = null;

                // A missing page file returns true before the window is touched.
                if (!File.Exists(fullLayoutPath))
                {
                    bLoadLayoutRes = true;
                    return bLoadLayoutRes;
                }

                try
                {
                    // ConfigStore receives name, not fullLayoutPath. A read failure is logged and
                    // leaves settings null, which the next check turns into a true result.
                    settings = ConfigStore.GetPublicConfig<MdiContainerSettings>(name);
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }




                if (settings == null)
                {
                    bLoadLayoutRes = true;
                    return bLoadLayoutRes;
                }

                try
                {
                    // needStartRegionType is cleared and the saved StartRegionType is copied into
                    // start_regionType.
                    needStartRegionType = false;
                    start_regionType = settings.StartRegionType;


                    CommonLogs.Debug(this, $"LoadLayout settings.Y={settings.Y}");
                    CommonLogs.Debug(this, $"LoadLayout settings.X={settings.X}");
                    CommonLogs.Debug(this, $"LoadLayout settings.Height={settings.Height}");
                    CommonLogs.Debug(this, $"LoadLayout settings.Width={settings.Width}");

                    // Scale factors that shrink saved child geometry to the current screen. They
                    // stay 1.0 unless the saved window is larger than the work area, so layouts
                    // are never enlarged. E.g. a saved Height of 1200 on a 1040-high work area
                    // gives 1040/1200 ≈ 0.867, while a saved 900 keeps 1.0.
                    double ratio_height = 1.0;
                    double ratio_width = 1.0;

                    try
                    {
                        // Measures the work area of the screen that holds the main window through
                        // WinForms Screen.FromHandle. Any failure is swallowed and leaves both
                        // ratios at 1.0.
                        WindowInteropHelper wih = new WindowInteropHelper(Application.Current.MainWindow);
                        System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(wih.Handle);

                        double currentScreen_height = currentScreen.WorkingArea.Height;
                        double currentScreen_width = currentScreen.WorkingArea.Width;

                        if (currentScreen_height < settings.Height)
                        {
                            ratio_height = currentScreen_height / settings.Height;
                        }
                        if (currentScreen_width < settings.Width)
                        {
                            ratio_width = currentScreen_width / settings.Width;
                        }

                        CommonLogs.Debug(this, $"currentScreen Height={currentScreen_height}");
                        CommonLogs.Debug(this, $"currentScreen Width={currentScreen_width}");
                        CommonLogs.Debug(this, $"ratio_height={ratio_height}");
                        CommonLogs.Debug(this, $"ratio_width={ratio_width}");
                    }
                    catch (Exception)
                    {
                    }

                    // Posted at Normal priority rather than run inline. The worker thread's later
                    // posts use the same priority and queue behind this one, so the old children
                    // are removed before any restored child is added.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        try
                        {
                            // Empties the opened-widget strip, and later PART_MdiContainer, so
                            // entries from a previous layout are not left beside the restored
                            // ones.
                            stackPanel_opendWidget.Children.Clear();

                            // Mini mode positions the window at the saved spot but does not apply
                            // the saved size. The size goes only into MainWindow_Height and
                            // MainWindow_Width.
                            if (MiniMode == 1)
                            {
                                thisWindow.Left = settings.X;
                                thisWindow.Top = settings.Y;
                                // GetCurrentScreenBound fills all four bounds by ref, but only
                                // left and top are used to clamp here.
                                double screen_left = 0.0;
                                double screen_top = 0.0;
                                double screen_right = 0.0;
                                double screen_bottom = 0.0;
                                GetCurrentScreenBound(ref screen_left, ref screen_top, ref screen_right, ref screen_bottom);

                                // Keeps the window's top-left corner inside the screen, e.g. a
                                // saved X of -50 with screen_left 0 becomes 0.
                                thisWindow.Top = (settings.Y < screen_top) ? screen_top : settings.Y;
                                thisWindow.Left = (settings.X < screen_left) ? screen_left : settings.X;

                                // The right-edge test uses the saved X with MiniMode_Width, not
                                // the clamped Left. On overflow the window is pulled left to end
                                // at workingArea_right, e.g. X 1800, width 300 and right edge 1920
                                // give Left 1620.
                                if (settings.X + MiniMode_Width > workingArea_right)
                                {
                                    thisWindow.Left = workingArea_right - MiniMode_Width;
                                }
                                // The current minimums are copied, and a saved size is kept only
                                // when it meets them. MinHeight and MinWidth are truncated to int
                                // for the comparison.
                                MainWindow_MinHeight = thisWindow.MinHeight;
                                MainWindow_MinWidth = thisWindow.MinWidth;

                                if (settings.Height >= (int)thisWindow.MinHeight)
                                {
                                    MainWindow_Height = settings.Height;
                                }
                                if (settings.Width >= (int)thisWindow.MinWidth)
                                {
                                    MainWindow_Width = settings.Width;
                                }
                            }
                            else
                            {
                                // Normal mode clamps to the workingArea fields, then pulls the
                                // window left if the saved width would cross the right edge. The
                                // saved size is applied only when it meets the int-truncated
                                // minimums, e.g. a MinWidth of 800.5 compares as 800.
                                thisWindow.Top = (settings.Y < workingArea_top) ? workingArea_top : settings.Y;
                                thisWindow.Left = (settings.X < workingArea_left) ? workingArea_left : settings.X;

                                if (settings.X + settings.Width > workingArea_right)
                                {
                                    thisWindow.Left = workingArea_right - settings.Width;
                                }

                                if (settings.Height >= (int)thisWindow.MinHeight)
                                {
                                    thisWindow.Height = settings.Height;
                                    CommonLogs.Debug(this, $"[LoadLayout] thisWindow.Height={settings.Height}");
                                }
                                if (settings.Width >= (int)thisWindow.MinWidth)
                                {
                                    thisWindow.Width = settings.Width;
                                    CommonLogs.Debug(this, $"[LoadLayout] thisWindow.Width={settings.Width}");
                                }
                            }

                            // A saved Minimized state is never restored. Any other state is kept
                            // in previous_windowState and applied to the window only when MiniMode
                            // is 0.
                            if (settings.WindowState != WindowState.Minimized)
                            {
                                previous_windowState = settings.WindowState;
                                if (MiniMode == 0)
                                {
                                    thisWindow.WindowState = settings.WindowState;
                                }
                            }

                            // Runs before the worker thread's posted callbacks, which add the
                            // restored children to this same container.
                            PART_MdiContainer.Children.Clear();

                        }
                        catch (Exception ex)
                        {
                            CommonLogs.Error(this, ex);
                        }
                    }));

                    // Child creation runs on a separate thread so that the Sleep between entries
                    // does not block the UI. Every UI change inside it goes back through
                    // Dispatcher.BeginInvoke.
                    Thread th_loadLayout = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            //20230619 ini檔原本設定要開啟的視窗
                            List<string> list_layout_regionType = new List<string>();

                            // First pass: builds the pending list of region types, one entry per
                            // saved tab of each non-tool child, setting isLayoutLoadedOK false
                            // whenever an entry is added. It indexes MenuContextList by tab index,
                            // so each such list needs at least as many items as
                            // SettingStringCollection. Entries that only carry a single
                            // MenuContext are not counted here.
                            foreach (MdiChildSetting layoutSetting in settings.LayoutSettingCollection)
                            {
                                if (layoutSetting.MenuContextList != null)
                                {
                                    if (!layoutSetting.MenuContextList[0].IsToolWindow && !ToolWindowRegionTypes.Contains(layoutSetting.MenuContextList[0].RegionType.ToString()))
                                    {
                                        for (int test_i = 0; test_i < layoutSetting.SettingStringCollection.Count; test_i++)
                                        {
                                            list_layout_regionType.Add(layoutSetting.MenuContextList[test_i].RegionType.ToString());
                                            isLayoutLoadedOK = false; //20230619 還未全部開啟完成
                                            CommonLogs.Debug(this, $"[LoadLayout] list_layout_regionType add {layoutSetting.MenuContextList[test_i].RegionType} isLayoutLoadedOK={isLayoutLoadedOK}");
                                        }
                                    }
                                }
                            }
                            //20230619 Layout.ini沒有要開啟其他視窗 代表啟動完成
                            if (isLayoutLoadedOK == true)
                            {
                                SendLoadOKToTCore();

                                //先預先長出來可快一點
                                for (int i = 0; i < Prepare_FlashOrderBox_Count; i++)
                                {
                                    OpenTempFlashOrderBox(false, DispatcherPriority.ApplicationIdle);
                                    OpenTempFlashOrderBox(true, DispatcherPriority.ApplicationIdle);
                                }
                            }

                            // Holds grouped MdiChilds, keyed by GroupID, whose group host has not
                            // been built yet. A later host entry with the same GroupID moves them
                            // into its inner container.
                            Dictionary<int, List<MdiChild>> dict_wait_to_add_to_group_container = new Dictionary<int, List<MdiChild>>();

                            foreach (var layoutSetting in settings.LayoutSettingCollection)
                            {
                                // Settings with only a single MenuContext are turned into a
                                // one-item MenuContextList, so the rest of the loop can index
                                // MenuContextList[0] and MenuContextList[tabIndex].
                                if (layoutSetting.MenuContextList == null)
                                {
                                    if (layoutSetting.MenuContext != null)
                                    {
                                        layoutSetting.MenuContextList = new List<MenuContext>();
                                        layoutSetting.MenuContextList.Add(layoutSetting.MenuContext);
                                    }
                                }

                                if (layoutSetting.MenuContextList != null)
                                {
                                    // Tool windows are not restored by this loop, matching their
                                    // exclusion from the pending list above.
                                    if (layoutSetting.MenuContextList[0].IsToolWindow
                                    || ToolWindowRegionTypes.Contains(layoutSetting.MenuContextList[0].RegionType.ToString()))
                                    {
                                        continue;
                                    }
                                }

                                // Each entry after the first waits 200 ms before posting, spacing
                                // out the UI work. IndexOf uses the position in the full
                                // collection, so an entry still waits when a skipped tool window
                                // was at index 0.
                                if (settings.LayoutSettingCollection.IndexOf(layoutSetting) > 0)
                                {
                                    Thread.Sleep(200);
                                }

                                // Each entry is built in its own Normal-priority callback. The
                                // foreach variable is fresh per iteration, so each callback sees
                                // its own layoutSetting. Callbacks run in collection order on the
                                // UI thread.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        MdiChild mdiChild = new MdiChild();

                                        // Inside a child-window process, every restored MdiChild
                                        // is flagged as belonging to a child window.
                                        mdiChild.IsChildWindow = isChildWindow;

                                        // GroupID >= 0 marks grouping. An entry without
                                        // MenuContextList is the group host and gets its own inner
                                        // MdiContainer. An entry with menus is a group member, is
                                        // filled like a normal child and is moved into the host
                                        // later.
                                        if (layoutSetting.GroupID >= 0)//20231012 Group
                                        {
                                            mdiChild.GroupID = layoutSetting.GroupID;

                                            if (layoutSetting.MenuContextList == null)
                                            {
                                                // This inner container, reached later through
                                                // AddGroupingContainerFrameworkElement, is where
                                                // group members are moved.
                                                MdiContainer PART_GroupingMdiContainer = new MdiContainer(true);
                                                PART_GroupingMdiContainer.IsDetach = false;
                                                mdiChild.Grouping = true;
                                                PART_GroupingMdiContainer.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#252526") as System.Windows.Media.Brush;//depth
                                                mdiChild.AddGroupingContainer(PART_GroupingMdiContainer);
                                            }
                                            else
                                            {
                                                mdiChild.IsGroup = true;
                                                // Fills the child from its menu contexts and its
                                                // saved start-up parameter, then closes its mask.
                                                SetMdiChildProperty(mdiChild, layoutSetting.MenuContextList, layoutSetting.StartUpParam);
                                                mdiChild.CloseMask();
                                            }
                                        }
                                        else
                                        {
                                            SetMdiChildProperty(mdiChild, layoutSetting.MenuContextList, layoutSetting.StartUpParam);
                                            mdiChild.CloseMask();
                                        }

                                        // Container is set on every child, detached ones included,
                                        // but only attached children are added to
                                        // PART_MdiContainer.Children.
                                        mdiChild.Container = PART_MdiContainer;


                                        // Saved geometry is multiplied by the screen scale.
                                        // Attached children also apply ratio_width and
                                        // ratio_height, while detached windows use the scale
                                        // alone.
                                        double scale = Common.GetScreenScale();

                                        // Inside itself a detached child sits maximized at the
                                        // origin. Its real window geometry is applied through
                                        // AddDetachWindow after its tabs are filled.
                                        if (layoutSetting.IsDetach)
                                        {
                                            mdiChild.IsDetach = true;
                                            mdiChild.Position = new Point(0.0f, 0.0f);
                                            mdiChild.WindowState = WindowState.Maximized;
                                        }
                                        else
                                        {
                                            // Attached children join PART_MdiContainer and record
                                            // it as OriContainer, which stays set even when
                                            // grouping later moves the child into a host's inner
                                            // container.
                                            PART_MdiContainer.Children.Add(mdiChild);

                                            //20231102 try fix 還原MdiChild時 群組關係亂掉問題
                                            mdiChild.OriContainer = PART_MdiContainer;

                                            // The group id and colour index are copied only when
                                            // the flag is set and a non-empty id was saved.
                                            if (layoutSetting.IsGroupMdiChild && !string.IsNullOrEmpty(layoutSetting.MdiChildGroupId))
                                            {
                                                mdiChild.MdiChildGroupId = layoutSetting.MdiChildGroupId;
                                                mdiChild.GroupColorIndex = layoutSetting.GroupColorIndex;
                                            }

                                            // Geometry is scaled, then floored to whole units,
                                            // e.g. X 333 with scale 1.25 and ratio_width 0.9 gives
                                            // floor(374.625) = 374.
                                            mdiChild.Position = new Point(Math.Floor(layoutSetting.X * scale * ratio_width), Math.Floor(layoutSetting.Y * scale * ratio_height));
                                            mdiChild.Height = Math.Floor(layoutSetting.Height * scale * ratio_height);
                                            mdiChild.Width = Math.Floor(layoutSetting.Width * scale * ratio_width);

                                            // For a maximized child, the scaled bounds are stored
                                            // in maximizedDimension and LockWindowSizeOnce is set
                                            // before WindowState is assigned on the next lines.
                                            if (layoutSetting.WindowState == WindowState.Maximized)
                                            {
                                                mdiChild.LockWindowSizeOnce = true;
                                                mdiChild.maximizedDimension = new Rect(mdiChild.Left, mdiChild.Top, mdiChild.Width, mdiChild.Height);
                                            }

                                            mdiChild.WindowState = layoutSetting.WindowState;

                                            // The saved Z value becomes the Panel ZIndex inside
                                            // PART_MdiContainer.
                                            Panel.SetZIndex(mdiChild, layoutSetting.Z);
                                        }

                                        if (layoutSetting.MenuContextList != null)
                                        {
                                            mdiChild.MinWidth = layoutSetting.MenuContextList[0].MinWidth * scale * ratio_width;
                                            mdiChild.MinHeight = layoutSetting.MenuContextList[0].MinHeight * scale * ratio_height;

                                            mdiChild.MinWidth = 100;
                                            mdiChild.MinHeight = 100;
                                        }
                                        // The account filter is applied only when a list was
                                        // saved.
                                        if (layoutSetting.FilterAccountList != null)
                                        {
                                            mdiChild.SetFilterAccount(layoutSetting.FilterAccountList);
                                        }

                                        // Saved restore bounds are used only when all four values
                                        // are numbers. NaN in any one leaves originalDimension to
                                        // the fallbacks below.
                                        if (!double.IsNaN(layoutSetting.OriginalX) && !double.IsNaN(layoutSetting.OriginalY) && !double.IsNaN(layoutSetting.OriginalWidth) && !double.IsNaN(layoutSetting.OriginalHeight))
                                        {
                                            mdiChild.originalDimension = new Rect(layoutSetting.OriginalX, layoutSetting.OriginalY, layoutSetting.OriginalWidth, layoutSetting.OriginalHeight);
                                        }

                                        // A minimized child gets a fixed 160 by 29 minimum. Its
                                        // TitleContent is moved into titleContentControl and then
                                        // cleared.
                                        if (mdiChild.WindowState == WindowState.Minimized)
                                        {
                                            mdiChild.MinWidth = 160.0;
                                            mdiChild.MinHeight = 29.0;

                                            if (mdiChild.TitleContent != null)
                                            {
                                                mdiChild.titleContentControl = mdiChild.TitleContent as ContentControl;
                                                mdiChild.TitleContent = null;
                                            }

                                            // Without saved restore bounds, a minimized child
                                            // restores to the menu's default Width and Height at
                                            // 0,0, with no scale or ratio applied.
                                            if (layoutSetting.MenuContextList != null)
                                            {
                                                if (double.IsNaN(layoutSetting.OriginalX) || double.IsNaN(layoutSetting.OriginalY)
                                                    || double.IsNaN(layoutSetting.OriginalWidth) || double.IsNaN(layoutSetting.OriginalHeight))
                                                {
                                                    Size temp = new Size(layoutSetting.MenuContextList[0].Width, layoutSetting.MenuContextList[0].Height);
                                                    mdiChild.originalDimension = new Rect(0, 0, temp.Width, temp.Height);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A child that is not minimized ends this block with
                                            // MinWidth and MinHeight of 100.
                                            mdiChild.MinWidth = 100;
                                            mdiChild.MinHeight = 100;

                                            if (layoutSetting.MenuContextList != null)
                                            {
                                                if (layoutSetting.MenuContextList[0].MinWidth > 0)
                                                {
                                                    mdiChild.MinWidth = layoutSetting.MenuContextList[0].MinWidth;
                                                }
                                                if (layoutSetting.MenuContextList[0].MinHeight > 0)
                                                {
                                                    mdiChild.MinHeight = layoutSetting.MenuContextList[0].MinHeight;
                                                }

                                                mdiChild.MinWidth = 100;
                                                mdiChild.MinHeight = 100;

                                                // Fallback restore bounds use the saved X and Y with
                                                // the menu's default Width and Height, each times
                                                // scale and ratio, e.g. a default width of 400 with
                                                // scale 1.5 and ratio 1 gives 600.
                                                if (double.IsNaN(layoutSetting.OriginalX) || double.IsNaN(layoutSetting.OriginalY) || double.IsNaN(layoutSetting.OriginalWidth) || double.IsNaN(layoutSetting.OriginalHeight))
                                                {
                                                    Size temp = new Size(layoutSetting.MenuContextList[0].Width, layoutSetting.MenuContextList[0].Height);
                                                    mdiChild.originalDimension = new Rect(layoutSetting.X * scale * ratio_width, layoutSetting.Y * scale * ratio_height, temp.Width * scale * ratio_width, temp.Height * scale * ratio_height);
                                                }
                                            }
                                        }

                                        // A start-up parameter found by the child's title is
                                        // appended to region-type names to form the keys of
                                        // dict_RegionTypeView and dict_regionType_title. E.g.
                                        // region "R" with parameter "P" gives "RP", and with none
                                        // just "R".
                                        string title = mdiChild.Title;
                                        string window_StartUpParam = "";

                                        if (title != null && dict_StartUpParam.ContainsKey(title))
                                        {
                                            window_StartUpParam = dict_StartUpParam[title];
                                        }

                                        if (layoutSetting.MenuContextList != null)
                                        {
                                            // Ensures every region type of this child has a list
                                            // in dict_RegionTypeView, so the Add after each tab
                                            // can index it without a missing-key exception.
                                            foreach (var rt in layoutSetting.MenuContextList)
                                            {
                                                string regionType_txt = rt.RegionType.ToString();

                                                if (!dict_RegionTypeView.ContainsKey(regionType_txt + window_StartUpParam))
                                                    dict_RegionTypeView[regionType_txt + window_StartUpParam] = new List<FrameworkElement>();
                                            }
                                        }

                                        mdiChild.Topmost = layoutSetting.Topmost;
                                        mdiChild.AutoHideTitle = layoutSetting.AutoHideTitle;

                                        // Every restored child, attached or detached, is hooked to
                                        // MdiChild_Closing.
                                        mdiChild.Closing += MdiChild_Closing;

                                        // Ensures a grouped child is queued once, on its first
                                        // tab, even though the tab loop runs for every tab.
                                        bool groupHandled = false;

                                        // One pass per saved tab. Each tab has its own try, so a
                                        // widget that fails to resolve or configure does not stop
                                        // the remaining tabs.
                                        foreach (TabItemSetting tabItemSetting in layoutSetting.SettingStringCollection)
                                        {
                                            try
                                            {
                                                string widget_title = "";

                                                // The tab's position picks its menu context, so tab
                                                // n uses MenuContextList[n]. IndexOf returns the
                                                // first equal entry.
                                                int tabIndex = layoutSetting.SettingStringCollection.IndexOf(tabItemSetting);

                                                FrameworkElement widget = null;
                                                MenuContext menuContext = null;

                                                if (layoutSetting.MenuContextList != null && layoutSetting.MenuContextList.Count > 0)
                                                {
                                                    menuContext = layoutSetting.MenuContextList[tabIndex];
                                                }
                                                else if (layoutSetting.MenuContext != null)
                                                {
                                                    menuContext = layoutSetting.MenuContext;
                                                }

                                                if (menuContext != null)
                                                {
                                                    try
                                                    {
                                                        // EnableFilterAccount from the menuContextMap entry
                                                        // for this region type replaces the saved value.
                                                        // With no entry the saved value stays, and any error
                                                        // here is ignored.
                                                        if (menuContextMap.TryGetValue(menuContext.RegionType, out MenuContext setting))
                                                        {
                                                            menuContext.EnableFilterAccount = setting.EnableFilterAccount;
                                                        }
                                                    }
                                                    catch { }

                                                    var dt_resove = DateTime.Now;
                                                    CommonLogs.Debug(this, $"[LoadLayout] Resolve start {menuContext.RegionType}");


                                                    // Resolves a widget from the container by region
                                                    // type and logs the time spent. A result that is not
                                                    // a FrameworkElement becomes null through the as
                                                    // cast.
                                                    widget = WidgetsContainerModule.ContainerProvider.Resolve(menuContext.RegionType) as FrameworkElement;
                                                    if (widget != null)
                                                    {
                                                        CommonLogs.Debug(this, $"[LoadLayout] Resolve end {menuContext.RegionType}"
                                                            + (" HashCode=" + widget.GetHashCode())
                                                            + CalcTimeSpent(dt_resove));
                                                        // Each resolved widget is switched to software-only
                                                        // rendering before it is placed.
                                                        Common.SetRenderModeSoftwareOnly(widget);
                                                    }
                                                    else
                                                    {
                                                        CommonLogs.Debug(this, $"[LoadLayout] Resolve end {menuContext.RegionType} --> NULL");
                                                    }

                                                    // Ticks this region type off the pending list from
                                                    // the first pass. List.Remove drops one occurrence,
                                                    // so two tabs of the same type need two resolves.
                                                    // Once the list is empty, isLayoutLoadedOK becomes
                                                    // true and the completion step at the end of this
                                                    // callback runs.
                                                    list_layout_regionType.Remove(menuContext.RegionType.ToString());
                                                    if (list_layout_regionType.Count == 0)
                                                    {
                                                        isLayoutLoadedOK = true; //20230619 已全部開啟完成
                                                    }

                                                    CommonLogs.Debug(this, $"[LoadLayout] isLayoutLoadedOK={isLayoutLoadedOK}");
                                                }

                                                // Only a widget with no Tag gets one: first the
                                                // title for region plus start-up parameter, then the
                                                // plain region title, then the menu's WindowTitle. A
                                                // non-empty setting string is also recorded for the
                                                // widget.
                                                if (widget != null && widget.Tag == null)
                                                {
                                                    if (!string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                    {
                                                        dict_widget_settingString[widget] = tabItemSetting.SettingString;
                                                    }

                                                    if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString() + window_StartUpParam))
                                                    {
                                                        widget.Tag = dict_regionType_title[menuContext.RegionType.ToString() + window_StartUpParam];
                                                    }
                                                    else if (dict_regionType_title.ContainsKey(menuContext.RegionType.ToString()))
                                                    {
                                                        widget.Tag = dict_regionType_title[menuContext.RegionType.ToString()];
                                                    }
                                                    else if (!string.IsNullOrEmpty(menuContext.WindowTitle))
                                                    {
                                                        widget.Tag = menuContext.WindowTitle;
                                                    }
                                                }

                                                // A non-empty "Tag" in the tab's JSON setting string
                                                // replaces any Tag chosen above.
                                                if (!string.IsNullOrEmpty(tabItemSetting.SettingString))//20231102 try fix 還原MdiChild的TabItem的自訂Tag header
                                                {
                                                    var parserObj2 = Newtonsoft.Json.JsonConvert.DeserializeObject(tabItemSetting.SettingString) as JObject;
                                                    if (parserObj2 != null)
                                                    {
                                                        if (parserObj2["Tag"] != null && !string.IsNullOrEmpty(parserObj2["Tag"].ToString()))
                                                        {
                                                            widget.Tag = parserObj2["Tag"].ToString();
                                                        }
                                                    }
                                                }

                                                // The first tab of a child that is not minimized
                                                // receives the real widget. Later tabs, and every
                                                // tab of a minimized child, receive a TempWidget
                                                // wrapper, e.g. a three-tab child puts the widget on
                                                // tab 0 and wrappers on tabs 1 and 2.
                                                TempWidget tempWidget = null;

                                                if (mdiChild.WindowState != WindowState.Minimized && layoutSetting.SettingStringCollection.IndexOf(tabItemSetting) == 0)
                                                {
                                                    //此widget本身不具備暫存功能
                                                    //增加等待的Mask
                                                    if (menuContext != null && string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                    {
                                                        // A search mask is shown only when the tab has no
                                                        // saved setting string and its menu names a mask
                                                        // region type.
                                                        if (!string.IsNullOrEmpty(menuContext.MdiChildMaskRegionType))
                                                        {
                                                            mdiChild.ShowSearchMask();
                                                        }
                                                    }

                                                    if (widget != null)
                                                    {
                                                        // The setting string is handed over when the widget
                                                        // itself, or separately its DataContext, implements
                                                        // IMasterWidget. Both branches parse WidgetTitle and
                                                        // WidgetStartUpParam the same way, and when both
                                                        // implement it the string is applied twice.
                                                        if (widget is IMasterWidget masterViewModel1 && !string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                        {
                                                            try
                                                            {
                                                                var parserObj = Newtonsoft.Json.JsonConvert.DeserializeObject(tabItemSetting.SettingString) as JObject;
                                                                if (parserObj != null)
                                                                {
                                                                    if (parserObj["WidgetTitle"] != null)
                                                                    {
                                                                        widget_title = parserObj["WidgetTitle"].ToString();
                                                                        mdiChild.WidgetTitle = widget_title;
                                                                    }
                                                                    if (parserObj["WidgetStartUpParam"] != null)//2022/01/03 增加WidgetStartUpParam顯示
                                                                    {
                                                                        string widgetStartUpParam = parserObj["WidgetStartUpParam"].ToString();
                                                                        // Start-up parameters are keyed by the widget's hash
                                                                        // code, which is also what SendProfileData receives
                                                                        // below.
                                                                        dict_hashCode_startUpParam[widget.GetHashCode()] = widgetStartUpParam;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                CommonLogs.Error(this, ex);
                                                            }

                                                            // Posted at Background priority, so it runs only
                                                            // after this callback finishes. By then AddContent
                                                            // below has already placed the widget in the child.
                                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                            {
                                                                CommonLogs.Debug(this, $"{menuContext.RegionType} SetSettingString {tabItemSetting.SettingString}");


                                                                try
                                                                {
                                                                    masterViewModel1.SetSettingString(tabItemSetting.SettingString);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }

                                                                try
                                                                {
                                                                    if (!string.IsNullOrEmpty(widget_title))
                                                                    {
                                                                        // A non-empty WidgetTitle becomes the child's title
                                                                        // and is stored in dict_mdichild_widgetTitle under
                                                                        // the child's hash code.
                                                                        mdiChild.Title = widget_title;
                                                                        dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = widget_title;
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }
                                                            }));
                                                        }

                                                        // Same handling as above, applied to the view model
                                                        // in DataContext instead of the view.
                                                        var context = widget.DataContext;
                                                        if (context is IMasterWidget masterViewModel2 && !string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                        {
                                                            try
                                                            {
                                                                var parserObj = Newtonsoft.Json.JsonConvert.DeserializeObject(tabItemSetting.SettingString) as JObject;
                                                                if (parserObj != null)
                                                                {
                                                                    if (parserObj["WidgetTitle"] != null)
                                                                    {
                                                                        widget_title = parserObj["WidgetTitle"].ToString();
                                                                        mdiChild.WidgetTitle = widget_title;
                                                                    }
                                                                    if (parserObj["WidgetStartUpParam"] != null)//2022/01/03 增加WidgetStartUpParam顯示
                                                                    {
                                                                        string widgetStartUpParam = parserObj["WidgetStartUpParam"].ToString();
                                                                        dict_hashCode_startUpParam[widget.GetHashCode()] = widgetStartUpParam;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                CommonLogs.Error(this, ex);
                                                            }

                                                            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                            {
                                                                CommonLogs.Debug(this, $"{menuContext.RegionType} SetSettingString {tabItemSetting.SettingString}");

                                                                try
                                                                {
                                                                    masterViewModel2.SetSettingString(tabItemSetting.SettingString);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }

                                                                try
                                                                {
                                                                    if (!string.IsNullOrEmpty(widget_title))
                                                                    {
                                                                        mdiChild.Title = widget_title;
                                                                        dict_mdichild_widgetTitle[mdiChild.GetHashCode()] = widget_title;
                                                                    }
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    CommonLogs.Error(this, ex);
                                                                }
                                                            }));
                                                        }
                                                    }

                                                    // Adds the real widget with its menu context. The
                                                    // widget is null when no menu context existed or
                                                    // resolution gave nothing.
                                                    mdiChild.AddContent(widget, menuContext);
                                                }
                                                else if (widget != null)
                                                {
                                                    // For later tabs the widget is resolved but wrapped.
                                                    // The TempWidget receives the setting string
                                                    // synchronously, not through the dispatcher.
                                                    if (!string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                    {
                                                        dict_widget_settingString[widget] = tabItemSetting.SettingString;
                                                    }

                                                    tempWidget = new TempWidget(widget, menuContext);

                                                    ITempWidget newTempWidget = tempWidget;

                                                    if (newTempWidget != null)
                                                    {
                                                        CommonLogs.Debug(this, $"{menuContext.RegionType} SetSettingString {tabItemSetting.SettingString}");

                                                        try
                                                        {
                                                            newTempWidget.SetSettingString(tabItemSetting.SettingString);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CommonLogs.Error(this, ex);
                                                        }

                                                        try
                                                        {
                                                            // Rebuilds instrument arguments from the JSON. The
                                                            // single _SymbolType, _ExchangeInfoCode and
                                                            // _ClassTypeInfoCode keys give one ClassTypeInfo,
                                                            // while the *List keys give comma-separated parallel
                                                            // lists. A string that is not JSON throws and is
                                                            // logged by the catch.
                                                            var parserObj = Newtonsoft.Json.JsonConvert.DeserializeObject(tabItemSetting.SettingString) as JObject;
                                                            if (parserObj != null)
                                                            {
                                                                if (parserObj["_SymbolType"] != null
                                                                    && parserObj["_ExchangeInfoCode"] != null
                                                                    && parserObj["_ClassTypeInfoCode"] != null)
                                                                {
                                                                    string widgetType = "";
                                                                    if (parserObj["_Type"] != null)
                                                                    {
                                                                        widgetType = parserObj["_Type"].ToString();
                                                                    }

                                                                    string symbol_type = parserObj["_SymbolType"].ToString();
                                                                    string exchange_info_code = parserObj["_ExchangeInfoCode"].ToString();
                                                                    string classType_info_code = parserObj["_ClassTypeInfoCode"].ToString();

                                                                    CommonLogs.Debug(this, "set tempWidget.WidgetArgs start...");

                                                                    if (_symbolInfoService != null)
                                                                    {
                                                                        ClassTypeInfo classTypeInfo = _symbolInfoService.GetClassTypeInfo(exchange_info_code, classType_info_code, symbol_type);

                                                                        if (classTypeInfo != null)
                                                                        {
                                                                            // Without _Type, WidgetArgs is the ClassTypeInfo
                                                                            // alone. With it, WidgetArgs is a Tuple of the info
                                                                            // and the type string.
                                                                            if (string.IsNullOrEmpty(widgetType))
                                                                            {
                                                                                tempWidget.WidgetArgs = classTypeInfo;
                                                                            }
                                                                            else
                                                                            {
                                                                                Tuple<ClassTypeInfo, string> t = Tuple.Create(classTypeInfo, widgetType);
                                                                                tempWidget.WidgetArgs = t;
                                                                            }

                                                                            CommonLogs.Debug(this, "set tempWidget.WidgetArgs OK!!");
                                                                        }
                                                                        else
                                                                        {
                                                                            CommonLogs.Debug(this, "set tempWidget.WidgetArgs FAIL!!");
                                                                            CommonLogs.Debug(this, "classTypeInfo is null");
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        CommonLogs.Debug(this, "set tempWidget.WidgetArgs FAIL!!");
                                                                        CommonLogs.Debug(this, "_symbolInfoService is null");
                                                                    }
                                                                }
                                                                else if (parserObj["_SymbolTypeList"] != null
                                                                        && parserObj["_ExchangeInfoCodeList"] != null
                                                                        && parserObj["_ClassTypeInfoCodeList"] != null)
                                                                {
                                                                    // The lists are read in parallel by position. E.g.
                                                                    // symbols "A,B", exchanges "X,Y" and classes "1,2"
                                                                    // look up (X,1,A) then (Y,2,B). The exchange and
                                                                    // class lists need at least as many items as the
                                                                    // symbol list, otherwise the index throws and the
                                                                    // catch logs it.
                                                                    List<string> _SymbolTypeList = parserObj["_SymbolTypeList"].ToString().Split(',').ToList();
                                                                    List<string> _ExchangeInfoCodeList = parserObj["_ExchangeInfoCodeList"].ToString().Split(',').ToList();
                                                                    List<string> _ClassTypeInfoCodeList = parserObj["_ClassTypeInfoCodeList"].ToString().Split(',').ToList();

                                                                    List<ClassTypeInfo> classTypeInfoList = new List<ClassTypeInfo>();

                                                                    for (int i = 0; i < _SymbolTypeList.Count; i++)
                                                                    {
                                                                        string symbol_type = _SymbolTypeList[i];
                                                                        string exchange_info_code = _ExchangeInfoCodeList[i];
                                                                        string classType_info_code = _ClassTypeInfoCodeList[i];

                                                                        ClassTypeInfo classTypeInfo = _symbolInfoService.GetClassTypeInfo(exchange_info_code, classType_info_code, symbol_type);

                                                                        if (classTypeInfo != null)
                                                                        {
                                                                            classTypeInfoList.Add(classTypeInfo);
                                                                        }
                                                                    }

                                                                    // Lookups that return null are dropped, and
                                                                    // WidgetArgs is set only when at least one
                                                                    // ClassTypeInfo was found.
                                                                    if (classTypeInfoList.Count > 0)
                                                                    {
                                                                        tempWidget.WidgetArgs = classTypeInfoList;
                                                                    }
                                                                }

                                                                if (parserObj["WidgetStartUpParam"] != null)//2022/01/03 增加WidgetStartUpParam顯示
                                                                {
                                                                    string widgetStartUpParam = parserObj["WidgetStartUpParam"].ToString();
                                                                    dict_hashCode_startUpParam[widget.GetHashCode()] = widgetStartUpParam;
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CommonLogs.Error(this, ex);
                                                        }
                                                    }

                                                    // The wrapper starts with the widget's Tag, and a
                                                    // non-empty "Tag" from the JSON then replaces it.
                                                    tempWidget.Tag = widget.Tag;

                                                    if (!string.IsNullOrEmpty(tabItemSetting.SettingString))
                                                    {
                                                        try
                                                        {
                                                            var parserObj = Newtonsoft.Json.JsonConvert.DeserializeObject(tabItemSetting.SettingString) as JObject;

                                                            if (parserObj["Tag"] != null && !string.IsNullOrEmpty(parserObj["Tag"].ToString()))
                                                            {
                                                                tempWidget.Tag = parserObj["Tag"].ToString();
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            CommonLogs.Error(this, ex);
                                                        }
                                                    }

                                                    // The wrapper, not the resolved widget, becomes this
                                                    // tab's content.
                                                    mdiChild.AddContent(tempWidget, menuContext);
                                                }

                                                // Reports the tab's control name and the widget's
                                                // hash code with kind 1.
                                                SendProfileData(1, menuContext.ControlName, widget.GetHashCode());

                                                // Only attached tabs with a menu are registered in
                                                // dict_RegionTypeView, once per widget, and in the
                                                // opened-widget list. The wrapper is registered in
                                                // place of the widget whenever one was made.
                                                if (!layoutSetting.IsDetach && menuContext != null)
                                                {
                                                    string regionType_txt = menuContext.RegionType.ToString();

                                                    if (widget != null && !dict_RegionTypeView[regionType_txt + window_StartUpParam].Contains(widget))
                                                        dict_RegionTypeView[regionType_txt + window_StartUpParam].Add(widget);

                                                    if (tempWidget == null)
                                                        UpdateOpenedWidgetItem(mdiChild.Title, regionType_txt, widget, widget_title);
                                                    else
                                                        UpdateOpenedWidgetItem(mdiChild.Title, regionType_txt, tempWidget, widget_title);
                                                }

                                                // A group member on its first tab leaves
                                                // PART_MdiContainer and is queued by GroupID. If a
                                                // host with that GroupID is already in
                                                // PART_MdiContainer, the member moves into the
                                                // host's inner container and is dequeued.
                                                if (layoutSetting.GroupID >= 0 && layoutSetting.MenuContextList != null && !groupHandled)//20231024 所有有Group的MdiChild能一定共用同一個Container
                                                {
                                                    groupHandled = true;
                                                    if (!dict_wait_to_add_to_group_container.ContainsKey(layoutSetting.GroupID))
                                                    {
                                                        dict_wait_to_add_to_group_container[layoutSetting.GroupID] = new List<MdiChild>();
                                                    }
                                                    dict_wait_to_add_to_group_container[layoutSetting.GroupID].Add(mdiChild);

                                                    PART_MdiContainer.Children.Remove(mdiChild);

                                                    // The loop runs after the Remove above, so the
                                                    // member cannot match itself. Adding to the inner
                                                    // container does not modify the collection being
                                                    // iterated.
                                                    foreach (MdiChild waitToGroup in PART_MdiContainer.Children)
                                                    {
                                                        if (waitToGroup.GroupID == layoutSetting.GroupID)
                                                        {
                                                            var _ReferenceGroupContainer = waitToGroup.AddGroupingContainerFrameworkElement as MdiContainer;
                                                            if (_ReferenceGroupContainer != null)
                                                            {
                                                                mdiChild.IsGroup = true;

                                                                // Left and Top are read before the move and
                                                                // reapplied as Position, so the member keeps its
                                                                // coordinates inside the group container.
                                                                double Left = mdiChild.Left;
                                                                double Top = mdiChild.Top;
                                                                _ReferenceGroupContainer.Children.Add(mdiChild);
                                                                mdiChild.Position = new Point(Left, Top);

                                                                dict_wait_to_add_to_group_container[layoutSetting.GroupID].Remove(mdiChild);
                                                            }
                                                        }
                                                    }
                                                }

                                                // Tab RearrangeTabHeader 功能，第二次開啟時，使用默認顯示方式
                                                if (!string.IsNullOrEmpty(tabItemSetting.CustomHeader))
                                                {
                                                    // The custom header and tab colour are stored per
                                                    // widget. isTabSingleLine is overwritten on each
                                                    // tab, so the last tab's value remains.
                                                    mdiChild.dict_customHeader[widget] = tabItemSetting.CustomHeader;
                                                }

                                                if (tabItemSetting.ColorStatus != null)
                                                {
                                                    mdiChild.dict_tabItemColorStatus[widget] = tabItemSetting.ColorStatus;
                                                }

                                                mdiChild.isTabSingleLine = tabItemSetting.IsTabSingleLine;

                                            }
                                            catch (Exception ex)
                                            {
                                                CommonLogs.Error(this, ex);
                                            }
                                        }

                                        //MdiChild.Settings///////////////////////////////
                                        if (layoutSetting.GroupID >= 0 && layoutSetting.MenuContextList == null)
                                        {
                                            // Host entry: after its own tabs, members queued
                                            // earlier under this GroupID move into its inner
                                            // container at their current Left and Top. Members
                                            // built after the host are handled by the member
                                            // branch above instead.
                                            var _ReferenceGroupContainer = mdiChild.AddGroupingContainerFrameworkElement as MdiContainer;
                                            if (_ReferenceGroupContainer != null && dict_wait_to_add_to_group_container.ContainsKey(layoutSetting.GroupID))
                                            {
                                                foreach (MdiChild waitToGroup in dict_wait_to_add_to_group_container[layoutSetting.GroupID])
                                                {
                                                    mdiChild.IsGroup = true;

                                                    double Left = waitToGroup.Left;
                                                    double Top = waitToGroup.Top;
                                                    _ReferenceGroupContainer.Children.Add(waitToGroup);
                                                    waitToGroup.Position = new Point(Left, Top);
                                                }
                                            }
                                        }

                                        //DetachWindow.Settings///////////////////////////////
                                        if (layoutSetting.IsDetach)
                                        {
                                            CommonLogs.Debug(this, $"[LoadLayouot] call AddDetachWindow");
                                            // A detached child gets its own window at the saved
                                            // size and position times scale, with no ratio
                                            // applied. multiScreenVertical is passed through.
                                            Window win = mdiChild.AddDetachWindow(false, layoutSetting.IsDetachTopmost,
                                                        layoutSetting.Width * scale, layoutSetting.Height * scale,
                                                        layoutSetting.X * scale, layoutSetting.Y * scale,
                                                        null, false, multiScreenVertical, false);

                                            // At ContextIdle, after the pending Normal and
                                            // Background work, the normal bounds, group id and
                                            // state are applied and the window is shown. A saved
                                            // Minimized state is set through the base Window
                                            // property, other states through DetachWindow's own
                                            // WindowState. Any failure is ignored.
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    (win as DetachWindow).WindowNormalHeight = layoutSetting.WindowNormalHeight * scale;
                                                    (win as DetachWindow).WindowNormalWidth = layoutSetting.WindowNormalWidth * scale;
                                                    (win as DetachWindow).WindowNormalLeft = layoutSetting.WindowNormalX * scale;
                                                    (win as DetachWindow).WindowNormalTop = layoutSetting.WindowNormalY * scale;

                                                    if (layoutSetting.IsGroupMdiChild && !string.IsNullOrEmpty(layoutSetting.DetachWindowGroupId))
                                                    {
                                                        (win as DetachWindow).DetachWindowGroupId = layoutSetting.DetachWindowGroupId;
                                                        (win as DetachWindow).GroupColorIndex = layoutSetting.GroupColorIndex;
                                                    }

                                                    if (layoutSetting.WindowState == WindowState.Minimized)
                                                    {
                                                        win.WindowState = layoutSetting.WindowState;
                                                    }
                                                    else
                                                    {
                                                        (win as DetachWindow).WindowState = layoutSetting.WindowState;
                                                    }

                                                    win.Show();
                                                    (win as DetachWindow).UpdateAllGroupButton();


                                                }
                                                catch { }
                                            }));
                                        }

                                        // Tab 0 is left as is. A higher saved tab is selected at
                                        // ContextIdle once the tabs exist, and only if there are
                                        // enough of them, e.g. index 2 needs at least 3 items.
                                        if (layoutSetting.SelectedIndex > 0)
                                        {
                                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                                            {
                                                try
                                                {
                                                    if (mdiChild.PART_TabControl != null
                                                    && mdiChild.PART_TabControl.Items.Count > layoutSetting.SelectedIndex)
                                                    {
                                                        mdiChild.PART_TabControl.SelectedIndex = layoutSetting.SelectedIndex;
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                    CommonLogs.Error(this, ex);
                                                }
                                            }));
                                        }


                                        // If resolving this entry's tabs emptied the pending list,
                                        // completion is reported to TCore here and order boxes are
                                        // requested. The check runs at the end of every entry's
                                        // callback, not only the one that emptied the list.
                                        if (isLayoutLoadedOK == true)
                                        {
                                            SendLoadOKToTCore();

                                            //沒有開啟window啟動快但會有明顯停頓
                                            for (int i = 0; i < Prepare_FlashOrderBox_Count; i++)
                                            {
                                                OpenTempFlashOrderBox(false, DispatcherPriority.ApplicationIdle);
                                                OpenTempFlashOrderBox(true, DispatcherPriority.ApplicationIdle);
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        CommonLogs.Error(this, ex);
                                    }
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            CommonLogs.Error(this, ex);
                        }
                    }));

                    // The thread is started and not awaited. The lines below run before any child
                    // has been built, and as a foreground thread it keeps running even if the
                    // window goes away.
                    th_loadLayout.Start();

                    // The auto-resize flag from the page settings is copied to the container, the
                    // IsAutoResize field and the toggle button, so all three agree.
                    PART_MdiContainer.IsAutoResize = settings.IsAutoResize;
                    IsAutoResize = PART_MdiContainer.IsAutoResize;
                    btn_autoResize.IsChecked = PART_MdiContainer.IsAutoResize;

                    // windowName is taken from the page settings once they have been read
                    // successfully.
                    windowName = settings.WindowName;
                    CommonLogs.Debug(this, $"LoadLayout windowName={windowName}");

                    // The result is still false on this path, so the page is recorded as recent
                    // kind 1 under its bare pageName.
                    if (!bLoadLayoutRes)
                    {
                        SaveRecent(1, pageName);
                    }
                }
                catch (Exception ex)
                {
                    // Errors after the settings are read are logged but leave the result false, so
                    // the caller treats the page as loaded.
                    CommonLogs.Error(this, ex);
                }
            }
            catch (Exception ex)
            {
                // Errors before that point, e.g. while reading Layout.ini, starting child
                // processes or looking up files, make the result true.
                bLoadLayoutRes = true;
                CommonLogs.Error(this, ex);
            }

            return bLoadLayoutRes;
        }
    }
}
