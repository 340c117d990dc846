/*
 * Hosts one chart row: indicator controls are built by reflection from colon-separated description
 * lines, and each is placed in the Charts grid with a price scale and a header in
 * stackPanel_infoitem. Init must run first. It wires the controllers, picks the scale side and
 * creates the background and foundation layers that every later indicator is slotted between.
 * CreateValleTix is the single entry point for adding indicators, whether they come from a
 * drag-and-drop, a saved file, a user index string or the default layout. Each header's Tag keeps
 * the source line, so saving and the compatibility checks can parse it again later. TC_Clear
 * undoes the registrations with the main control and empties all panels.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ValleTix.Components;
using Cursors = System.Windows.Input.Cursors;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Grid = System.Windows.Controls.Grid;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Label = System.Windows.Controls.Label;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;
using System.IO;
using ValleTix.Components.Base;
using System.Windows.Threading;
using ValleTix.Controller;
using System.Windows;
using System.Windows.Controls;

namespace ValleTix.Container
{
    /// <summary>
    /// ValleTixContainer.xaml 的互動邏輯
    /// </summary>
    public partial class ValleTixContainer: UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The two base layers created in Init. Background takes its chart type and decimal count
        /// from the first real indicator, and foundation is kept as the last child of Charts.
        /// </summary>
        public ValleTix.Components.Base.Foundation foundation;
        public ValleTix.Components.Base.Background background;

        /// <summary>
        /// Controller supplying iContainerType, BorderScaleWidth and the canvas mouse callbacks. It
        /// is null until Init and again after TC_Clear.
        /// </summary>
        public ValleTixControlInterface valletixControl;

        public MainControlInterface mainControl;
        public DrawControlInterface drawControl;
        /// <summary>
        /// The same object as mainControl, cast in Init to reach TC_mapTechIndex, TC_isNormalType
        /// and TC_isLeftScalse.
        /// </summary>
        MultiMainControl pMaminCtrl;

        /// <summary>
        /// Both are copied from the main control in Init. customFileName forms part of the per-row
        /// save file name, and defaultValletix is the fallback layout: rows separated by ';' and
        /// indicators within a row by '`'.
        /// </summary>
        public string customFileName = "";
        public string defaultValletix = "";

        /// <summary>
        /// Row used for drag checks, scale lookup on mouse move, order tags and the hit-test rule
        /// for container type 1. It stays -1 unless set from outside.
        /// </summary>
        public int rowIndex = -1;

        /// <summary>
        /// One header per indicator in creation order. Index 0 fixes the chart type that every
        /// later indicator must match.
        /// </summary>
        public List<InfoItemContainer> techList = new List<InfoItemContainer>();

        public double m_scaleWidth = 0;
        /// <summary>
        /// Set only in Init when the main control wants the scale on the left.
        /// </summary>
        public bool m_isLeftScale = false;

        public TranslateTransform ttH;

        public Grid M_Charts
        {
            get { return Charts; }
        }

        public Label M_Label
        {
            get { return lblInfo; }
        }

        /// <summary>
        /// Pushes a new width to valletixControl.BorderScaleWidth when the controller exists, and
        /// raises the change only when the value differs.
        /// </summary>
        public double ScaleWidth
        {
            get { return m_scaleWidth; }
            set
            {
                if (m_scaleWidth != value)
                {
                    m_scaleWidth = value;
                    if (valletixControl != null)
                    {
                        valletixControl.BorderScaleWidth = value;
                    }
                    NotifyPropertyChanged("ScaleWidth");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. With the default empty name, listeners treat
        /// all properties as changed.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ValleTixContainer()
        {
            InitializeComponent();

            // Set before Init, so valletixControl is still null and only the field changes. The
            // binding set in Init then reads it.
            ScaleWidth = 65;

            // These four handlers are removed again in TC_Clear.
            Charts.MouseMove += ValleTixContainer_MouseMove;
            Charts.MouseLeave += ValleTixContainer_MouseLeave;
            Charts.MouseEnter += ValleTixContainer_MouseEnter;
            Charts.MouseLeftButtonUp += ValleTixContainer_MouseLeftButtonUp;
        }
        #region"Initial Tech Container"

        /// <summary>
        /// Must run before any other call, because CreateValleTix and the mouse handlers use the
        /// controllers stored here. It creates the background and then the foundation, so Charts
        /// holds exactly two children before any indicator arrives.
        /// </summary>
        public void Init(ValleTix.Controller.MainControlInterface mCtrl, DrawControlInterface dCtrl , ValleTixControlInterface tCtrl)
        {
            mainControl = mCtrl;
            // Throws InvalidCastException when mCtrl is not a MultiMainControl, so only that
            // implementation can be used here.
            pMaminCtrl = (MultiMainControl)mCtrl;
            drawControl = dCtrl;
            valletixControl = tCtrl;

            customFileName = mainControl.TC_customFileName;
            defaultValletix = mainControl.TC_defaultValletix;
            // Makes the container the source for its own XAML bindings.
            this.DataContext = this;

            #region "Set Position and Style"

            mainControl.TC_SetGlobalBinding(TechBorder, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor, null);
            // The scale side decides which border gets the global chart border colour and which
            // side grid is collapsed. CreateValleTix reads the same flag to pick Scales_R or
            // Scales_L.
            if (!mainControl.TC_isLeftScalse)
            {
                mainControl.TC_SetGlobalBinding(ScaleBorder_R, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor, null);
                grid_L.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_isLeftScale = true;
                mainControl.TC_SetGlobalBinding(ScaleBorder_L, Border.BorderBrushProperty, GlobalSettingKey.ChartBorderColor, null);
                grid_R.Visibility = Visibility.Collapsed;
            }
         
            #endregion

            #region "Insert Background tech"
            // "0:" plus a dotted class takes the short-layout path with an empty F1. The
            // background must be created before the foundation so the child order in
            // CreateValleTix holds.
            background = CreateValleTix("0:ValleTix.Components.Base.Background", false, false) as Background;
            // The background's scale becomes this row's main scale, which TC_Clear removes again.
            mainControl.TC_AddMainScale((BaseScale)background.TC_ScaleInterface);
            #endregion
            #region "Insert Foundation tech"
            foundation = CreateValleTix("0:ValleTix.Components.Base.Foundation", false, true) as Foundation;
            #endregion
            #region "ValleTixContainer to MainControl"
            mainControl.TC_AddTechContainer(this);
            #endregion
            #region "Customize Setting"
            // For any container type other than 0, the top and bottom row heights of all three
            // grids follow the main control's header and bottom shifts, keeping the chart, left
            // scale and right scale aligned.
            if (valletixControl.iContainerType != 0)
            {
                grid_M.RowDefinitions[0].Height = new GridLength(mainControl.TC_ShiftHeader);
                grid_R.RowDefinitions[0].Height = new GridLength(mainControl.TC_ShiftHeader);
                grid_L.RowDefinitions[0].Height = new GridLength(mainControl.TC_ShiftHeader);

                grid_M.RowDefinitions[2].Height = new GridLength(mainControl.TC_ShiftBottom);
                grid_R.RowDefinitions[2].Height = new GridLength(mainControl.TC_ShiftBottom);
                grid_L.RowDefinitions[2].Height = new GridLength(mainControl.TC_ShiftBottom);
            }
            #endregion
            #region "Control Line Command"

            // The foundation gets the current line-drawing mode. A positive mode shows a pen
            // cursor and -1 an arrow, while any other value leaves the cursor as it is.
            foundation.TC_LineCommand(drawControl.TC_DrawLineType);
            if (drawControl.TC_DrawLineType > 0)
            {
                Charts.Cursor = Cursors.Pen;
            }
            else if (drawControl.TC_DrawLineType == -1)
            {
                Charts.Cursor = Cursors.Arrow;
            }

            #endregion
        }
        /// <summary>
        /// Detaches handlers first so no mouse event reaches the controllers while they are being
        /// nulled. Then each child in Charts is unregistered from both message groups, its scale
        /// view is cleared, and it is removed from the main control and closed.
        /// </summary>
        public void TC_Clear()
        {
            Charts.MouseMove -= ValleTixContainer_MouseMove;
            Charts.MouseLeave -= ValleTixContainer_MouseLeave;
            Charts.MouseEnter -= ValleTixContainer_MouseEnter;
            Charts.MouseLeftButtonUp -= ValleTixContainer_MouseLeftButtonUp;

            // The loop casts every child of Charts to BaseControl, so every child must be one; the
            // background and foundation layers are included.
            foreach (BaseControl item in Charts.Children)
            {
                Func.UnRegisterMessage(item, mainControl.TC_GroupName);
                Func.UnRegisterMessage(item, mainControl.TC_OrderMsg);
                item.TC_ScaleInterface.TC_ClearView();
                mainControl.TC_RemoveComponent(item);
                item.TC_Close();
            }
            // This undoes the TC_AddMainScale call made in Init.
            mainControl.TC_RemoveMainScale((BaseScale)background.TC_ScaleInterface);

            Scales_R.Children.Clear();
            Scales_L.Children.Clear();
            Charts.Children.Clear();


            foreach (var item in techList)
            {
                item.TC_Clear();
            }
            techList.Clear();
            stackPanel_infoitem.Children.Clear();
            // After this the container cannot create indicators or handle mouse events until Init
            // runs again.
            mainControl = null;
            drawControl = null;
            pMaminCtrl = null;
            valletixControl = null;
        }
        #endregion
        #region "Drag and Drop Function"

        /// <summary>
        /// When a list item is dragged, the drop is allowed only if its chart type, the text before
        /// the first ':', matches that of the first header. For example, a tag of "1:..." over a
        /// row whose first header starts with "0:" gets None.
        /// </summary>
        private void grid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToCanvas"))
            {
                ListBoxItem item = e.Data.GetData("AddToCanvas") as ListBoxItem;
                if (item.Tag != null)
                {
                    // With no headers yet, or with a null item tag, Effects is left as the drag
                    // source set it.
                    if (techList.Count > 0)
                    {
                        InfoItemContainer itemContainer = techList[0];
                        if (itemContainer.Tag != null)
                        {
                            string viewTag = itemContainer.Tag.ToString().Split(':')[0];
                            string strTag = item.Tag.ToString().Split(':')[0];

                            if (viewTag != strTag)
                            {
                                e.Effects = DragDropEffects.None;
                                return;
                            }
                            e.Effects = DragDropEffects.Copy;
                            return;
                        }
                    }
                }
            }
            else if (mainControl.TC_DragUserCtrl != null)
            {
                // A dragged user control carries its row number in Tag. It may move only within
                // the row whose rowIndex matches, and its top follows the pointer's Y with a
                // 48-unit offset.
                int _row = (int)mainControl.TC_DragUserCtrl.Tag;
                if (_row != rowIndex)
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }
                e.Effects = DragDropEffects.Copy;

                Canvas.SetTop(mainControl.TC_DragUserCtrl, e.GetPosition(this).Y - 48);
            }
        }

        /// <summary>
        /// Marks that the next CreateValleTix call comes from a user action, which applies the
        /// customized setting and shows the info readout. It is cleared only inside the deferred
        /// drawing callback of CreateValleTix.
        /// </summary>
        bool isDrop = false;
        private void grid_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("AddToCanvas"))
            {
                ListBoxItem item = e.Data.GetData("AddToCanvas") as ListBoxItem;
                // A drop marks isDrop so CreateValleTix applies the customized setting and shows
                // the readout.
                if (item.Tag != null)
                {
                    isDrop = true;
                    CreateValleTix(item.Tag.ToString());
                }
            }
        }
        /// <summary>
        /// Adds an indicator from a list item without dragging, using the same path as a drop; null
        /// items and items with a null Tag are ignored.
        /// </summary>
        public void AddTechIndex(ListBoxItem item)
        {
            if (item != null)
            {
                if (item.Tag != null)
                {
                    isDrop = true;
                    CreateValleTix(item.Tag.ToString());
                }
            }
        }
        #endregion
        #region "Save and Restore file and Setting"
        /// <summary>
        /// Joins the stored header tag lines with '`' in header order, skipping empty ones and
        /// headers without an indicator. Any exception is logged and the entries joined so far are
        /// returned.
        /// </summary>
        public string GetDefaultValleTix()
        {
            string lineParam = "";
            if(Grid.GetRow(this) >= 0)
            {
                try
                {
                    foreach (var item in techList)
                    {
                        if (item.m_valletix != null)
                        {
                            item.m_valletix.TC_GetParameter();
                            string _line = item.Tag.ToString();
                            if (_line != "")
                            {
                                if (lineParam != "")
                                {
                                    lineParam += "`";
                                }
                                lineParam += _line;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
                }
            }
           
            return lineParam;
        }
        /// <summary>
        /// Builds the same '`'-joined list, but each entry's trailing setting is replaced with the
        /// indicator's current TC_GetParameter result, so the string carries the live parameters.
        /// </summary>
        public string GetUserValleTixIndexString()
        {
            string lineParam = "";
            try
            {
                foreach (var item in techList)
                {
                    string _param = "";
                    if (item.m_valletix != null)
                    {
                        _param = item.m_valletix.TC_GetParameter();
                        string _line = item.Tag.ToString();
                        if (_line != "")
                        {
                            // Only the text before the first ',' is parsed. With more than three
                            // fields the last one is dropped before the parameter is appended. For
                            // example, "0:MA:MA:ValleTix.Components.MA:5,10" keeps
                            // "0:MA:MA:ValleTix.Components.MA" and then appends ":" plus the
                            // parameter. With three or fewer fields, all of them are kept.
                            string[] lineStrings = _line.Split(',').ElementAt(0).Split(':');
                            string inputStr = lineStrings[0];
                            int cnt = lineStrings.Length;
                            if (cnt > 3)
                            {
                                cnt--;
                            }
                            for (int inx = 1; inx < cnt; inx++)
                            {
                                inputStr += ":" + lineStrings[inx];
                            }
                            inputStr += ":" + _param;

                            if (inputStr != "")
                            {
                                if (lineParam != "")
                                {
                                    lineParam += "`";
                                }
                                lineParam += inputStr;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
            return lineParam;
        }
        /// <summary>
        /// Expects rows separated by ';' and indicators by '`', the row string format that
        /// GetUserValleTixIndexString produces for one row. A null or empty string does nothing.
        /// </summary>
        public void RestoreUserValleTixIndex(string strUserTechIndex)
        {
            if(string.IsNullOrEmpty(strUserTechIndex))
            {
                return;
            }
            try
            {
                int row = Grid.GetRow(this);
                
                string[] valletixs = strUserTechIndex.Split(';');
                // Grid rows map to entries by halving: rows 0 and 1 both read entry 0, rows 2 and
                // 3 entry 1, and row 4 entry 2. A row beyond the last entry creates nothing.
                int _index = row;
                if (_index > 0)
                {
                    _index = _index / 2;
                }
                if (_index < valletixs.Count())
                {
                    string[] TechItems = valletixs[_index].Split('`');
                    foreach (string item in TechItems)
                    {
                        CreateValleTix(item);
                    }
                }
            }   
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
           
        }
        /// <summary>
        /// Save tech status
        /// </summary>
        public void SaveStatus(string spath = "")
        {
            // Writes one line per indicator to "{path}{customFileName}{row}Tech.txt", using
            // Prop.AppUsersRootPath when no path is given. Nothing is written when the container
            // reports a negative grid row.
            int index = -1;
            index = Grid.GetRow(this);

            if (index >= 0)
            {
                if (string.IsNullOrEmpty(spath))
                {
                    spath = Prop.AppUsersRootPath;
                }
                string strRoute = $"{spath}{customFileName}{index}Tech.txt";
                if (strRoute == "")
                {
                    return;
                }
                try
                {
                    // The StreamWriter constructor creates or overwrites the file, so a row with
                    // no headers leaves an empty file.
                    using (StreamWriter writer = new StreamWriter(strRoute))
                    {
                        foreach (var log in techList)
                        {
                            string _param = "";
                            if (log.m_valletix != null)
                            {
                                _param = log.m_valletix.TC_GetParameter();
                                string _line = log.Tag.ToString();
                                if (_line != "")
                                {

                                    // Same rebuild as GetUserValleTixIndexString, but written one
                                    // entry per line, which is the layout RestoreStatus reads back
                                    // line by line.
                                    string[] lineStrings = _line.Split(',').ElementAt(0).Split(':');
                                    string inputStr = lineStrings[0];
                                    int cnt = lineStrings.Length;
                                    if (cnt > 3)
                                    {
                                        cnt--;
                                    }
                                    for (int inx = 1; inx < cnt; inx++)
                                    {
                                        inputStr += ":" + lineStrings[inx];
                                    }
                                    inputStr += ":" + _param;


                                    writer.WriteLine(inputStr);
                                }
                            }
                        }
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// Reads the row file written by SaveStatus and creates one indicator per non-empty line.
        /// When the file is missing, the row's entry in defaultValletix is used instead. Because
        /// isDrop is not set on this path, customized settings are not applied.
        /// </summary>
        public void RestoreStatus(string spath = "")
        {
            int index = -1;
            index = Grid.GetRow(this);
            if (index >= 0)
            {
                if (string.IsNullOrEmpty(spath))
                {
                    spath = Prop.AppUsersRootPath;
                }
                string strRoute = $"{spath}{customFileName}{index}Tech.txt";

                if (strRoute == "")
                {
                    return;
                }
                bool isDefault = true;
                if (File.Exists(strRoute))
                {
                    using (StreamReader reader = new StreamReader(strRoute))
                    {
                        string log = null;
                        while ((log = reader.ReadLine()) != null)
                        {
                            if (!string.IsNullOrEmpty(log))
                            {
                                CreateValleTix(log);
                                isDefault = false;
                            }
                        }
                        reader.Close();
                    }
                }
                else
                {
                    // Without a saved file, the row's entry from the default layout is used,
                    // mapped by the same halving as in RestoreUserValleTixIndex.
                    string[] tagRows = defaultValletix.Split(';');
                    int _index = index;
                    if (_index > 0)
                    {
                        _index = _index / 2;
                    }
                    if (_index < tagRows.Count())
                    {
                        string[] TechItems = tagRows[_index].Split('`');
                        for (int i = 0; i < TechItems.Count(); i++)
                        {
                            CreateValleTix(TechItems[i]);
                        }
                        isDefault = false;
                    }
                }

                // Row 0 falls back to the first default entry when nothing was created from the
                // file. This covers a file that exists but holds only empty lines, since a missing
                // file already took the default branch above.
                if (index == 0)
                {
                    if (isDefault)
                    {
                        string[] tagRows = defaultValletix.Split(';');
                        if (0 < tagRows.Count())
                        {
                            string[] TechItems = tagRows[0].Split('`');
                            for (int i = 0; i < TechItems.Count(); i++)
                            {
                                CreateValleTix(TechItems[i]);
                            }
                        }
                    }
                }
            }
            // The "no indicator" label is shown only when restoring produced no header.
            if (techList.Count == 0)
            {
                lblInfo.Visibility = Visibility.Visible;
            }
        }

        #endregion
        #region "CreateTrendTech , CreateOrderTag"
        /// <summary>
        ///  Create OrderTag 
        /// </summary>
        public void CreateOrderTag(string sparam, Point putPoint)
        {
            // Expects at least "chartType:viewTag"; with fewer fields it logs a failure and
            // returns. The text ahead of the first ':' is taken as the chart type.
            string[] tagParam = sparam.Split(':');
            if (tagParam.Length < 2) { Func.SystemLogger(Define.LogStatus.FAIL, this, "CreateValleTix-Param Error!"); return; }
            string chartType = tagParam[0];
            string viewTag = tagParam[1];

            // Nothing happens unless the main control has a KBar registered at index 0, which
            // CreateValleTix registers through TC_AddMainKBar.
            BaseControl kbar = mainControl.TC_GetMainKBar(0);
            if (kbar != null)
            {
                if (viewTag != "5")
                {
                    string param = $"{putPoint.X}:{putPoint.Y}:{kbar.TC_row}:{viewTag}:{chartType}:{mainControl.TC_GetMainScale(kbar.TC_row).TC_OrderPrice}:{kbar.Tech_Canvas.ActualWidth - putPoint.X}";
                    return;
                }
                // For view tag "5" an order control is loaded by name from the TechOrder assembly.
                // Assembly.Load throws if that assembly cannot be found, and that call is outside
                // the try block.
                Assembly objAssembly = Assembly.Load("TechOrder");
                Type objType = objAssembly.GetType("TechOrder.OrderItem");

                if (objType == null)
                {
                    return;
                }
                try
                {
                    #region "Adapt TechOrder.OrderItem Usercontrol "
                    UserControl _control = Activator.CreateInstance(objType) as UserControl;

                    // The control receives the KBar and this container's row through a dictionary
                    // in its Tag. It is registered for messages but not added to any panel here.
                    Dictionary<string, object> tagObj = new Dictionary<string, object>();
                    tagObj.Add("valletix", kbar);
                    tagObj.Add("containerRow", rowIndex);
                    _control.Tag = tagObj;

                    I4Framework.Func.RegisterMessage(_control, mainControl.TC_GroupName, false);
                    I4Framework.Func.RegisterMessage(_control, mainControl.TC_OrderMsg, false);
                    // The message carries the drop point and the tag fields, with an empty third
                    // field, and goes to the main control's group, where the order control just
                    // registered can receive it.
                    string param = $"Order:{putPoint.X}:{putPoint.Y}:{""}:{viewTag}:{chartType}";
                    I4Framework.Func.SendMessage(this, Define.MessageType.HORIZONTAL, param, mainControl.TC_GroupName);
                    #endregion
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
                }

            }
        }
        /// <summary>
        ///  Create ValleTix 
        /// </summary>
        public BaseControl CreateValleTix(string line, bool isInsert = true, bool isHitVisible = false)
        {
            // A line is split on ':' and at least two fields are required. A five-field line reads
            // chartType:techcode:title:assembly-qualified class:setting, where a setting of "null"
            // means empty. Shorter lines are read by the branches below. It returns null when the
            // line is rejected, and the created control otherwise.
            BaseControl valletix = null;
            string[] lineParams = line.Split(':');
            if (lineParams.Length < 2)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.FAIL, this, "CreateValleTix-Param Error!");
                return valletix;
            }
            try
            {
                string chartType = lineParams[0];
                string techcode = "";
                string strAssembly = "";
                string F1 = "";
                //Set technode
                techcode = lineParams[1];
                if (lineParams.Length == 5)
                {
                    if (lineParams[4] == "null")
                    {

                    }
                    else
                    {
                        F1 = lineParams[4];
                    }
                    strAssembly = lineParams[3];
                }
                else
                {
                    #region "Compatible with the old version"
                    // When field 1 is a dotted class name, the tech code is looked up in
                    // TC_mapTechIndex by "chartType:class", and field 2, if present, is the
                    // setting. For example, "0:ValleTix.Components.Base.Background" has no
                    // setting.
                    if (lineParams[1].IndexOf(".") > 0)
                    {
                        strAssembly = lineParams[1];
                        if (pMaminCtrl.TC_mapTechIndex.ContainsKey(chartType + ":" + strAssembly))
                        {
                            techcode = pMaminCtrl.TC_mapTechIndex[chartType + ":" + strAssembly][1];
                        }
                        if (lineParams.Length > 2)
                        {
                            F1 = lineParams[2];
                        }
                    }
                    else if (lineParams[2].IndexOf(".") > 0)
                    {
                        // When field 2 is the class instead, field 1 stays the tech code and field
                        // 3, if present, is the setting.
                        strAssembly = lineParams[2];
                        if (lineParams.Length > 3)
                        {

                            F1 = lineParams[3];
                        }
                    }
                    else
                    {
                        // Otherwise field 3 is the class, with a tech code lookup as in the first
                        // shorter form and an empty setting.
                        strAssembly = lineParams[3];
                        if (pMaminCtrl.TC_mapTechIndex.ContainsKey(chartType + ":" + strAssembly))
                        {
                            techcode = pMaminCtrl.TC_mapTechIndex[chartType + ":" + strAssembly][1];
                        }
                    }
                    #endregion
                }
                // Classes under the DDJS namespace are built only when the TechApp_DDJS permission
                // value is exactly "1"; otherwise null is returned before any assembly is loaded.
                if (strAssembly.Contains("ValleTix.Components.DDJS"))
                {
                    if (MultiMainControl.GetPermission("TechApp_DDJS", "EnableTechAppDDJS") != "1")
                    {
                        return valletix;
                    }
                }

                // The assembly name is the text before the first '.'.
                string[] AssemblyNames = strAssembly.Split('.');

                Assembly objAssemblys = null;
                string ClassName = strAssembly;
                // A '\' in the class text loads a DLL from Prop.AppRootPath instead of by name,
                // and the class name loses that path prefix. For example, "Plug\MyLib.Comp.X"
                // loads AppRootPath + "Plug\MyLib.dll" and looks for "MyLib.Comp.X".
                int index = strAssembly.IndexOf(@"\");
                if (index >= 0)
                {
                    I4Framework.Func.SystemLogger(Define.LogStatus.FAIL, this, "CreateValleTix-Param :" + I4Framework.Prop.AppRootPath + AssemblyNames[0] + ".dll");
                    objAssemblys = Assembly.LoadFrom(I4Framework.Prop.AppRootPath + AssemblyNames[0] + ".dll");
                    ClassName = AssemblyNames[0].Substring(index + 1);
                    for (int inx = 1; inx < AssemblyNames.Count(); inx++)
                    {
                        ClassName += "." + AssemblyNames[inx];
                    }
                }
                else
                {
                    objAssemblys = Assembly.Load(AssemblyNames[0]);
                }
                Type objType = null;

                #region "Search MapCustSetting"
                // Only user-added indicators take a customized setting. It is looked up by
                // "chartType:techcode:class" and replaces the setting parsed from the line.
                if (isDrop)
                {
                    string searchAssemblyName = chartType + ":" + techcode + ":" + ClassName;
                    if (mainControl.TC_MapCustSetting.ContainsKey(searchAssemblyName))
                    {
                        F1 = mainControl.TC_MapCustSetting[searchAssemblyName];
                    }
                }
                #endregion
                // An unknown class yields null without any error being logged.
                objType = objAssemblys.GetType(ClassName);
                if (objType == null)
                {
                    return valletix;
                }
                valletix = Activator.CreateInstance(objType) as BaseControl;
                if (valletix != null)
                {
                    valletix.TC_TechName = techcode;
                    // A non-numeric chart type throws here, and the exception is logged by the
                    // catch below.
                    valletix.ChartType = Int32.Parse(chartType);

                    #region "Add RecData From Converter"
                    // A count of exactly two means only the background and foundation are present,
                    // so this is the first real indicator. It hides the empty label and hands its
                    // chart type and setting to the background.
                    if (Charts.Children.Count == 2)
                    {
                        lblInfo.Visibility = Visibility.Hidden;
                        #region "Background add first"
                        background.ChartType = valletix.ChartType;
                        background.TC_ScaleInterface.TC_SetComponent(valletix.ChartType, F1);
                        if (valletix.ChartType != 1 && mainControl.TC_Symbol != "")
                        {
                            // The decimal count is the number of digits after '.' in the tick
                            // value's text; for example, "0.05" gives 2. Chart type 0 always takes
                            // that count, other types only raise it, and a value without '.'
                            // resets it to 0. Chart type 1 and an empty symbol skip this step.
                            string m_sValue = string.Format("{0}", mainControl.TC_GetTickValue);
                            if (m_sValue.IndexOf(".") != -1)
                            {
                                int decLength = m_sValue.Length - m_sValue.IndexOf(".") - 1;
                                if ((valletix.ChartType == 0 || decLength > background.DecimalCnt))
                                {
                                    background.DecimalCnt = decLength;
                                }
                            }
                            else
                            {
                                background.DecimalCnt = 0;
                            }
                        }
                        #endregion
                    }
                    #endregion
                    #region"Checked TechIdxs By Title"
                    // Every indicator in a row must share the chart type of the first header, and
                    // a mismatch returns null.
                    if (techList.Count > 0)
                    {
                        string firstType = techList[0].Tag.ToString().Split(':')[0];
                        if (chartType != firstType)
                        {
                            return null;
                        }
                        // For an indicator allowed only once, each header's class is recovered
                        // from its stored line and compared with the new class, and a match
                        // returns null. When field 2 has no '.', field 3 is used for five-field
                        // lines and field 1 otherwise. A dotted field 2 without ".Components" gets
                        // it inserted at the first dot, so "ValleTix.KD" is compared as
                        // "ValleTix.Components.KD".
                        if (valletix.TC_IsOnlyOne)
                        {
                            foreach (var item in techList)
                            {
                                string[] compArray = item.Tag.ToString().Split(':');
                                string strComp = compArray[2];
                                int idx = strComp.IndexOf(".");
                                if (idx < 0)
                                {
                                    if(compArray.Length > 4)
                                    {
                                        strComp = compArray[3];
                                    }
                                    else
                                    {
                                        strComp = compArray[1];
                                    }
                                }
                                else if(strComp.IndexOf(".Components") < 0 && idx > 0)
                                {
                                    strComp = strComp.Insert(idx, ".Components");
                                }

                                if (strAssembly == strComp)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    #endregion
                    #region "valletix to MainControl"
                    // The row is taken from the container's grid row, not from rowIndex.
                    valletix.TC_row = Grid.GetRow(this);
                    valletix.SetMainControl(mainControl);
                    valletix.IsHitTestVisible = isHitVisible;
                    #endregion

                    // Every container type except 1 shows a header with the indicator's info
                    // items. Type 1 has no headers, and only its row 0 indicators take mouse hits.
                    if (valletixControl.iContainerType != 1)
                    {
                        #region "Add InfoItems"
                        List<InfoItem> infoitemlist = valletix.TC_AddInfoItemList(mainControl.TC_Symbol);
                        if (infoitemlist != null)
                        {
                            InfoItemContainer title = new InfoItemContainer(this, valletix);

                            // The header's Tag keeps the full source line. Drag-over, the only-one
                            // check, GetDefaultValleTix and saving all parse it again later.
                            title.Tag = line;
                            title.btn_close.Tag = valletix;
                            title.btn_close.Style = Func.GetResource("InfoSettingButton", null) as Style;
                            title.btn_close.Width = mainControl.TC_ShiftBottom - 1;
                            title.Height = 18;
                            title.btn_close.Height = 16;
                            // A KBar, or type 2 outside normal mode, clears the header panel first
                            // and adds date items with empty titles. Its close button is disabled,
                            // so that header cannot be removed.
                            if (valletix is KBar || (valletixControl.iContainerType == 2 && !pMaminCtrl.TC_isNormalType))
                            {
                                title.btn_close.IsHitTestVisible = false;
                                stackPanel_infoitem.Children.Clear();
                                #region "Setting of layout"
                                List<InfoItem> dataInfoitemlist = valletix.getDateInfoItem(0);
                                if (dataInfoitemlist != null)
                                {
                                    foreach (var item in dataInfoitemlist)
                                    {
                                        item.text_title.Text = "";
                                        item.Height = 16;
                                        stackPanel_infoitem.Children.Add(item);
                                    }
                                }
                                #endregion

                            }
                            foreach (var item in infoitemlist)
                            {
                                #region " add infoitem and set bind datacontext"

                                // Items show their full bound titles only in type 0 or normal
                                // mode, and the simple title style otherwise.
                                if (valletixControl.iContainerType == 0 || pMaminCtrl.TC_isNormalType)
                                {
                                    item.SetTitleBinding(mainControl);
                                }
                                else
                                {
                                    item.SetTitleStyle("SimpleTitle");
                                }
                                title.item_panel.Children.Add(item);
                                #endregion
                            }

                            stackPanel_infoitem.Children.Add(title);
                            
                            techList.Add(title);
                        }
                        #endregion
                    }
                    else
                    {
                        #region "Open Grid and change container"
                        if (rowIndex == 0)
                        {
                            valletix.IsHitTestVisible = true;
                        }
                        #endregion
                    }


                    {
                        #region "Add Scale"
                        // The scale is the class named "<class>_Scale" in the same assembly when
                        // it exists, and a plain BaseScale otherwise. It goes to the same side
                        // chosen in Init.
                        objType = objAssemblys.GetType(ClassName + "_Scale");
                        BaseScale Scale = null;
                        if (objType != null)
                        {
                            Scale = Activator.CreateInstance(objType) as BaseScale;
                        }
                        else
                        {
                            Scale = new BaseScale();
                        }
                        if (Scale != null)
                        {
                            Scale.TC_row = Grid.GetRow(this);
                            Scale.mainCtrl = mainControl as MultiMainControl;
                            Scale.TC_SetComponent(Int32.Parse(chartType), F1);
                            Scale.IsHitTestVisible = false;

                            Scale.TC_Container = valletixControl.iContainerType;
                            if (!mainControl.TC_isLeftScalse)
                            {
                                Scales_R.Children.Add(Scale);
                            }
                            else
                            {
                                Scales_L.Children.Add(Scale);
                            }

                            // This reference is what TC_Clear and the background registration in
                            // Init reach through TC_ScaleInterface.
                            valletix.TC_ScaleInterface = Scale;

                        }
                        #endregion
                    }
                    #region "Add Into Charts"

                    if (pMaminCtrl.TC_isNormalType)
                    {
                        valletix.TC_Container = 0;
                    }
                    else
                    {
                        valletix.TC_Container = valletixControl.iContainerType;
                    }

                    // With three or more fields, field 2 becomes the title, whichever layout the
                    // line uses.
                    if (lineParams.Length > 2)
                    {
                        valletix.TC_Title = lineParams[2];
                    }
                    valletix.TC_SetComponent(F1);

                    // Inserting at Count - 1 places each new indicator just before the foundation,
                    // which therefore stays the last child. Init uses Add so the background lands
                    // at index 0 and the foundation at index 1.
                    if (isInsert)
                        Charts.Children.Insert(Charts.Children.Count - 1, valletix);
                    else
                        Charts.Children.Add(valletix);

                    // This registration is removed again for each child in TC_Clear.
                    mainControl.TC_AddComponent(valletix);
                    I4Framework.Func.RegisterMessage(valletix, mainControl.TC_GroupName, false);

                    if (valletix is KBar)
                    {
                        mainControl.TC_AddMainKBar(valletix);
                    }
                    // Data is applied only when the main control already holds data. The work is
                    // queued at ContextIdle on the dispatcher, so it runs after the current layout
                    // and input work instead of inside this call.
                    if (mainControl.TC_DataList_All.Count != 0)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            mainControl.TC_SetTechData(valletix, true);
                            mainControl.TC_SetViewLimit(valletix, true);
                            // When views are being changed, the main control redraws them all;
                            // otherwise only this indicator and the foundation are redrawn.
                            if (mainControl.TC_changeViews > 0)
                            {
                                mainControl.TC_DrawChangeViews();
                            }
                            else
                            {
                                valletix.TC_DrawTech();
                                foundation.TC_DrawTech();
                            }
                            if (isDrop)
                            {
                                if (valletixControl.iContainerType == 0 || pMaminCtrl.TC_isNormalType)
                                {
                                    valletix.TC_ShowInfo(valletixControl.GetMouseIdx);
                                }
                            }
                            // Cleared here, after the readout, so the drop flag covers the
                            // customized setting and the info display of the same indicator.
                            isDrop = false;
                        }));
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
            }
            return valletix;
        }
        #endregion
        #region "Change Function"

        /// <summary>
        /// Hidden keeps the header panel's layout space, unlike Collapsed.
        /// </summary>
        public void showInfoItem(bool isVisible)
        {
            if (isVisible)
            {
                stackPanel_infoitem.Visibility = Visibility.Visible;
            }
            else
            {
                stackPanel_infoitem.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region "Other Function"

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// With a hidden cursor, a button release assigns the main control's TC_ViewsCount its own
        /// current value. The null check guards against a cleared container.
        /// </summary>
        public void ValleTixContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Charts.Cursor == Cursors.None)
            {
                if (mainControl == null) return;
                mainControl.TC_ViewsCount = mainControl.TC_ViewsCount;
            }
        }

        public void ValleTixContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            valletixControl.canvas_MouseEnter();

            // Type 2 in line type -1 broadcasts a mouse-in message whose group name ends with the
            // main control's hash code.
            if (valletixControl.iContainerType == 2 && drawControl.TC_DrawLineType == -1)
            {
                Func.SendMessage(this, I4Framework.Define.MessageType.HORIZONTAL, 1, "DAYTRENDMOUSEIN" + mainControl.TC_HashCode);
            }
            // Raises the header panel to z-index 200 for line types -1 and -2, and otherwise drops
            // it to 0 so it does not sit above the chart while another line type is active.
            if (drawControl.TC_DrawLineType == -1 || drawControl.TC_DrawLineType == -2
                )
            {
                stackPanel_infoitem.SetValue(Panel.ZIndexProperty, 200);
            }
            else
            {
                stackPanel_infoitem.SetValue(Panel.ZIndexProperty, 0);
            }
        }
        /// <summary>
        /// Besides forwarding the move, it asks this row's main scale for the value at the
        /// pointer's Y and draws it. Any exception is logged instead of being thrown from the
        /// event.
        /// </summary>
        public void ValleTixContainer_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                valletixControl.canvas_MouseMove();
                string value = "";
                BaseScale scaleCtrl = mainControl.TC_GetMainScale(rowIndex);
                if (scaleCtrl != null)
                {
                    Point scaleYpos = Mouse.GetPosition(this);
                    scaleCtrl.GetYCoordinateValue(scaleYpos.Y, ref value);
                    scaleCtrl.DrawInfo(scaleYpos.Y, ref value, null, false);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + " " + ex.StackTrace);
            }
        }
        public void ValleTixContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving Charts onto the header panel does not count as leaving, so the readout stays
            // while the pointer is over the headers.
            if (!stackPanel_infoitem.IsMouseOver)
            {
                valletixControl.canvas_MouseLeave();
                if (valletixControl.iContainerType == 2 && drawControl.TC_DrawLineType == -1)
                {
                    #region "Set ChartInfo Line False"

                    BaseScale scalectrl = mainControl.TC_GetMainScale(rowIndex);
                    if (scalectrl != null)
                    {
                        scalectrl.removeInfoItem();
                    }
                    Func.SendMessage(this, I4Framework.Define.MessageType.HORIZONTAL, 1, "DAYTRENDMOUSEOUT");
                    #endregion
                }
            }
        }

        /// <summary>
        /// Comparison chart: one header a symbol for the indicator that draws every symbol. A new
        /// symbol gets its header from the indicator's TC_AddInfoItemList ("A,B,..." the chart's
        /// symbols); each header's close button carries its symbol, which InfoItemContainer's close
        /// takes off the chart.
        /// </summary>
        public void AddInfoItem(BaseControl valletix, MultiMainControl mainCtrl, List<string> symbols, bool IscboMins)
        {
            if (valletix == null)
                return;
            // The headers whose m_valletix is this indicator, one per symbol already shown.
            List<InfoItemContainer> titles = techList.Where(t => t.m_valletix == valletix).ToList();
            // Each call adds at most one header, built from the last info item of the list made
            // for all symbols. For example, with symbols A, B and C and two existing headers, the
            // third header comes from the last item.
            if (titles.Count < symbols.Count)
            {
                List<InfoItem> infoitemlist = valletix.TC_AddInfoItemList(string.Join(",", symbols));
                if (infoitemlist == null || infoitemlist.Count == 0)
                    return;
                InfoItemContainer title = new InfoItemContainer(this, valletix);
                // The new header copies the first header's source line, or null if there is none,
                // so the line-based checks read the same entry.
                title.Tag = titles.Count > 0 ? titles[0].Tag : null;
                title.btn_close.Style = Func.GetResource("InfoSettingButton", null) as Style;
                title.btn_close.Width = mainCtrl.TC_ShiftBottom - 1;
                title.Height = 18;
                title.btn_close.Height = 16;
                InfoItem item = infoitemlist.Last();
                item.SetTitleBinding(mainCtrl);
                title.item_panel.Children.Add(item);
                stackPanel_infoitem.Children.Add(title);
                techList.Add(title);
                titles.Add(title);
            }
            // Close buttons are retagged in symbol order, so header i removes symbols[i].
            for (int i = 0; i < titles.Count && i < symbols.Count; i++)
                titles[i].btn_close.Tag = symbols[i];
        }

        /// <summary>
        /// Comparison chart reloading its symbols for another period: the indicator's per-symbol
        /// headers go and its view is cleared (IscboMins keeps each line's colour); the reloaded
        /// symbols add their headers again.
        /// </summary>
        public void ClearAllInfoItem(BaseControl valletix, bool IscboMins)
        {
            if (valletix == null)
                return;
            // ToList takes a copy first because techList is modified inside the loop.
            foreach (InfoItemContainer title in techList.Where(t => t.m_valletix == valletix).ToList())
            {
                techList.Remove(title);
                stackPanel_infoitem.Children.Remove(title);
                title.TC_Clear();
            }
            // The view is cleared after its headers are removed, and the flag is passed through to
            // the indicator.
            valletix.TC_ClearView(IscboMins);
        }
    }
}
