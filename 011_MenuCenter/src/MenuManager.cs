/*
 * Builds WPF menus from a widget_menu.txt text file and binds their items to MenuContext objects
 * that other modules register. Modules call UpdateMenuItem to record each context three ways: by
 * region type, by item number, and by group plus item number. MakeMenu then reads the file, hides
 * items the global widget permissions deny, attaches the click handler to items whose control name
 * matches a registered context, and tidies the separators. The class also records every
 * module-load result reported by the Prism module manager.
 */
using Prism.Modularity;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;

namespace MenuCenter
{

    public class MenuManager : IMenuManager
    {
        /// <summary>
        /// Set only by the named constructor; the parameterless one leaves it null.
        /// </summary>
        readonly string _menuName;

        private IModuleManager _moduleManager;
        public event Action<MenuContext> OnMenuItemUpdated;

        List<ModuleLoadedStatus> _moduleLoaded = new List<ModuleLoadedStatus>();

        /// <summary>
        /// Both services come from ServiceLocator.Current, so the container must be configured
        /// before any MenuManager is built.
        /// </summary>
        public MenuManager()
        {
            _moduleManager = ServiceLocator.Current.GetInstance<IModuleManager>();
            _moduleManager.LoadModuleCompleted += ModuleManager_LoadModuleCompleted;
            _moduleManager.ModuleDownloadProgressChanged += ModuleManager_ModuleDownloadProgressChanged;
            _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();
        }
        public MenuManager(string menuName) : this()
        {
            _menuName = menuName;
        }

        private void ModuleManager_ModuleDownloadProgressChanged(object sender, ModuleDownloadProgressChangedEventArgs e)
        {
        }
        public ModuleLoadedStatus[] GetLoadedModules()
        {
            return _moduleLoaded.ToArray();
        }
        /// <summary>
        /// Records one status per load-completed event; when ModuleInfo is null, every module field
        /// falls back to an empty string or an empty list.
        /// </summary>
        private void ModuleManager_LoadModuleCompleted(object sender, LoadModuleCompletedEventArgs e)
        {
            try
            {
                _moduleLoaded.Add(new ModuleLoadedStatus()
                {
                    IsErrorHandled = e.IsErrorHandled,
                    ErrorMsg = e.Error == null ? string.Empty : e.Error.ToString(),
                    DependsOn = e.ModuleInfo == null ? new List<string>() : new List<string>(e.ModuleInfo.DependsOn),
                    ModuleName = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.ModuleName,
                    ModuleType = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.ModuleType,
                    ModuleFile = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.Ref,
                    ModuleStatus = e.ModuleInfo == null ? string.Empty : e.ModuleInfo.State.ToString(),
                });
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Empties only the group structure; the region-type dictionary and the item-number map
        /// keep their entries.
        /// </summary>
        public void Clear()
        {
            lock (_menuStruct)
            {
                _menuStruct.Clear();
            }
        }


        public string GetMenuName()
        {
            return _menuName;
        }

        /// <summary>
        /// Sorted by group, then by item number. MakeMenu reads it to bind items, and it also
        /// serves as the lock object for both methods.
        /// </summary>
        private SortedList<MenuGroup, SortedList<int, MenuContext>> _menuStruct = new SortedList<MenuGroup, SortedList<int, MenuContext>>();


        /// <summary>
        /// Item number to context, guarded by readerWriterLockSlim. The first context added for a
        /// number is kept, unlike _menuStruct, where a later context replaces it.
        /// </summary>
        private Dictionary<int, MenuContext> _widgetMap = new Dictionary<int, MenuContext>();
        private readonly ReaderWriterLockSlim readerWriterLockSlim =
            new ReaderWriterLockSlim();

        IGobalSetting _gobalSetting;
        /// <summary>
        /// Returns a List of top-level MenuItem objects, one per section of the menu file. It
        /// returns an empty list when neither file location holds widget_menu.txt.
        /// </summary>
        public object MakeMenu(RoutedEventHandler OnClick, ILanguageSupport languageSupport)
        {
            List<MenuItem> menuSeq = new List<MenuItem>();


            bool menuFound = false;
            List<MenuItem> myMenuItems = new List<MenuItem>();

            // The culture folder is tried first, then the application root. The file name is
            // appended directly to each path.
            String menuPath = Prop.AppCulturePath;
            menuPath = menuPath + "widget_menu.txt";

            if (!(File.Exists(menuPath)))
            {
                menuPath = Prop.AppRootPath + "widget_menu.txt";
            }


            if (File.Exists(menuPath))
            {
                menuFound = true;

                StreamReader sr = new StreamReader(menuPath);
                string asTxt = null;

                MenuItem mi = null;
                MenuItem miChile = null;

                string type = "";


                while ((asTxt = sr.ReadLine()) != null)
                {

                    // Blank lines and lines beginning with // are ignored. A line such as [Tools]
                    // starts a new top-level item whose header is the text with the brackets
                    // removed.
                    if (asTxt.Trim() == "" || asTxt.StartsWith("//")) continue;
                    if (asTxt.StartsWith("["))
                    {
                        type = asTxt.Replace("[", "").Replace("]", "");
                        mi = new MenuItem();
                        mi.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        mi.Header = type;
                        menuSeq.Add(mi);
                    }
                    else
                    {
                        // Item lines that appear before the first [section] header have no parent
                        // and are dropped.
                        if (type == "" || mi == null)
                        {
                            continue;
                        };

                        // A "---" line adds a separator. It contains no comma, so after splitting
                        // it yields one field and adds no item.
                        if (asTxt == "---")
                        {
                            mi.Items.Add(new Separator());
                        }
                        // An item line needs at least two comma-separated fields: control name,
                        // then header. The optional third field is appended to the Tag. For
                        // example, "Chart,Charts,x" gives Tag "Chart,x".
                        string[] strs = asTxt.Trim().Split(',');
                        if (strs.Length > 1)
                        {
                            miChile = new MenuItem();
                            miChile.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            miChile.Header = strs[1];
                            miChile.Tag = strs[0];
                            if (strs.Length > 2)
                            {
                                miChile.Tag = miChile.Tag + "," + strs[2];

                            }
                            myMenuItems.Add(miChile);

                            string isLimited = "";
                            if (strs.Length > 3)
                                isLimited = strs[3];
                            // When a fourth field is present, a permission keyed "control,field"
                            // takes precedence. For example, "Chart,Charts,x,Edit" checks the key
                            // "Chart,Edit". Otherwise the control name's own permission applies. A
                            // permission value of "" or "0" collapses the item.
                            if (!string.IsNullOrEmpty(isLimited))
                            {
                                //globe widget permission check.
                                if (_gobalSetting.WidgetPermission.ContainsKey(strs[0] + "," + isLimited))
                                {
                                    if (_gobalSetting.GetWidgetPermission(strs[0] + "," + isLimited) == ""
                                        || _gobalSetting.GetWidgetPermission(strs[0] + "," + isLimited) == "0")
                                    {
                                        miChile.Visibility = Visibility.Collapsed;
                                    }
                                }
                                else // not child. find parent
                                {
                                    if (_gobalSetting.GetWidgetPermission(strs[0]) == ""
                                 || _gobalSetting.GetWidgetPermission(strs[0]) == "0")
                                    {
                                        miChile.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }
                            else
                            {
                                //globe widget permission check.
                                if (_gobalSetting.GetWidgetPermission(strs[0]) == ""
                                    || _gobalSetting.GetWidgetPermission(strs[0]) == "0")
                                {
                                    miChile.Visibility = Visibility.Collapsed;
                                }
                            }

                            mi.Items.Add(miChile);
                        }
                    }
                }

                sr.Close();

                // Top-level items built here never get a Tag. A section with no children is
                // removed, and a section stays visible only if at least one of its child MenuItems
                // is visible.
                foreach (MenuItem mm in menuSeq.ToList())
                {
                    if (mm.Tag == null && mm.Items.Count == 0 && menuSeq.Contains(mm))
                    {
                        menuSeq.Remove(mm);
                    }
                    else if (mm.Tag == null && mm.Items.Count > 0)
                    {
                        Visibility visi = Visibility.Collapsed;
                        foreach (var item in mm.Items)
                        {
                            MenuItem målte = item as MenuItem;
                            if (målte == null)
                            {
                                continue;
                            }
                            if (målte.Visibility == System.Windows.Visibility.Visible)
                            {
                                visi = Visibility.Visible;
                                break;
                            }
                        }

                        mm.Visibility = visi;
                    }
                }
            }

            // For each registered context outside MenuGroup.None, every file item whose first Tag
            // field equals the context's ControlName gets OnClick. Its Tag and DataContext are
            // then replaced by the context itself.
            lock (_menuStruct)
            {
                foreach (var kvp in _menuStruct)
                {

                    if (kvp.Key == MenuGroup.None)
                    {
                        continue;
                    }
                    else
                    {
                        foreach (var kvp2 in kvp.Value)
                        {
                            String text = languageSupport.GetString(new String[] { kvp2.Value.WindowTitle });

                            if (menuFound)
                            {
                                foreach (var mi in myMenuItems)
                                {
                                    string[] d = mi.Tag.ToString().Split(',');
                                    string one = d[0];
                                    if (one == kvp2.Value.ControlName)
                                    {
                                        mi.Click += OnClick;
                                        mi.Tag = kvp2.Value;
                                        mi.DataContext = kvp2.Value;
                                    }
                                }
                            }
                        }
                    }

                }
                // Items whose Tag still begins with "APPID:" get OnClick even without a matching
                // context, and their Tag stays a string.
                foreach (var mi in myMenuItems)
                {
                    if (mi.Tag.ToString().StartsWith("APPID:"))
                    {
                        mi.Click += OnClick;
                    }
                }
            }

            try
            {
                // Only menus with two or more separators are processed. Each separator except the
                // last is checked, and the next separator is collapsed when no visible MenuItem
                // lies between the two. For example, the items A, sep, B (collapsed), sep, C give
                // separator indexes 1 and 3; B is hidden, so the separator at index 3 is
                // collapsed. The first separator is never changed.
                foreach (MenuItem mainMenu in menuSeq)
                {
                    if (mainMenu == null) continue;
                    List<int> seps = new List<int>();

                    for (int i = 0; i < mainMenu.Items.Count; ++i)
                    {
                        if (mainMenu.Items[i] is Separator)
                        {
                            seps.Add(i);
                        }
                    }

                    if (seps.Count > 1)
                    {
                        for (int i = 0; i < seps.Count; ++i)
                        {
                            if (seps[i] != seps.Last())
                            {
                                int cur = seps[i];
                                int nxt = seps[i + 1];
                                bool hasVisibleItem = false;
                                for (int j = cur + 1; j < nxt; j++)
                                {
                                    MenuItem menuItem2 = mainMenu.Items[j] as MenuItem;
                                    if (menuItem2 == null) continue;
                                    if (menuItem2.Visibility == Visibility.Visible)
                                    {
                                        hasVisibleItem = true;
                                        break;
                                    }
                                }
                                Separator sep2 = mainMenu.Items[nxt] as Separator;
                                if (!hasVisibleItem)
                                {
                                    sep2.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    sep2.Visibility = Visibility.Visible;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }



            return menuSeq;
        }

        /// <summary>
        /// Returns false without storing anything when RegionType is null. It also returns false if
        /// writing the group structure throws.
        /// </summary>
        public bool UpdateMenuItem(MenuGroup group, int item, MenuContext context)
        {
            Trace.WriteLine($"[UpdateMenuItem] RegionType={context.RegionType} WidgetType={context.WidgetType}");
            if (context.RegionType == null) return false;

            // Dictionary.Add throws ArgumentException when the same RegionType is added twice.
            // That exception leaves this method before the item map or the group structure is
            // updated.
            lock (_dictionary)
            {
                _dictionary.Add(context.RegionType, context);
            }

            try
            {
                // The upgradeable read lock lets the key check and the insert happen without
                // another writer slipping in between. A key that is already present is left
                // untouched.
                readerWriterLockSlim.EnterUpgradeableReadLock();
                if (!_widgetMap.ContainsKey(item))
                {
                    readerWriterLockSlim.EnterWriteLock();
                    try
                    {
                        _widgetMap.Add(item, context);
                    }
                    finally
                    {
                        readerWriterLockSlim.ExitWriteLock();
                    }
                }
            }
            finally
            {
                readerWriterLockSlim.ExitUpgradeableReadLock();
            }

            lock (_menuStruct)
            {
                bool allOK = true;
                try
                {
                    // An existing group and item number get their context replaced. A new group
                    // gets its own sorted list first.
                    if (_menuStruct.ContainsKey(group))
                    {
                        if (_menuStruct[group].ContainsKey(item))
                        {
                            _menuStruct[group][item] = context;
                        }
                        else
                        {
                            _menuStruct[group].Add(item, context);
                        }
                    }
                    else
                    {
                        _menuStruct.Add(group, new SortedList<int, MenuContext>());
                        _menuStruct[group].Add(item, context);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                    allOK = false;
                }

                // Subscribers are notified even when allOK is false, and they run while the
                // _menuStruct lock is still held.
                if (OnMenuItemUpdated != null)
                {
                    OnMenuItemUpdated(context);
                }

                return allOK;
            }

        }

        private Dictionary<Type, MenuContext> _dictionary = new Dictionary<Type, MenuContext>();
        /// <summary>
        /// Looks up a context by the RegionType given to UpdateMenuItem. Returns null when that
        /// type was never registered.
        /// </summary>
        public MenuContext GetMenuContext(Type type)
        {
            if (_dictionary.ContainsKey(type))
            {
                return _dictionary[type];
            }
            else
            {
                return null;
            }
        }

        public System.Collections.Generic.IEnumerable<MenuContext> GetAllMenuContext()
        {
            return _dictionary.Values.ToList();
        }


        public bool Contains(Type type)
        {
            return _dictionary.ContainsKey(type);
        }

        /// <summary>
        /// The enum is cast to int so it matches the item number passed to UpdateMenuItem. Returns
        /// null when no context was stored under that number.
        /// </summary>
        public MenuContext GetMenuContext(MenuGroupItems widgetType)
        {
            readerWriterLockSlim.EnterReadLock();
            try
            {
                if (_widgetMap.ContainsKey((int)widgetType))
                {
                    return _widgetMap[(int)widgetType];
                }
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }

            return null;
        }



    }
}
