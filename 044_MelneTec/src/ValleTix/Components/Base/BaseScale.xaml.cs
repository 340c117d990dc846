/*
 * Maps between values and vertical pixel positions on a price scale and places floating labels on
 * it. m_max, m_min and m_height define a linear mapping with m_max at y 0 and m_min at y m_height,
 * and most drawing and lookup methods return early when both bounds are zero or min exceeds max.
 * TC_DrawScale sets the range, TC_DrawItem positions the current-value tag tItem, addInfoItem and
 * DrawInfo show a cursor value in infoItem, and TC_PutTagItem adds or removes further tags.
 * First-placement styling of tItem and infoItem is guarded by isIniTag and isIniInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

using MelneTec.ValleTix.Controller;

namespace MelneTec.ValleTix.Components.Base
{
    public partial class BaseScale : Canvas, ScaleInterface
    {
        /// <summary>
        /// m_max maps to the top edge and m_min to the bottom.
        /// </summary>
        public double m_max;
        public double m_min;

        /// <summary>
        /// 0 shows values rounded to two decimals; any other value formats them through
        /// mainCtrl.TC_ValueFormat.
        /// </summary>
        public int line_type = 0;

        public TagItem tItem = new TagItem(0);
        public TagItem infoItem = new TagItem(1);

        /// <summary>
        /// TagList holds tags added through TC_PutTagItem; orderList holds those added with type 1
        /// other than tItem and infoItem.
        /// </summary>
        private List<UserControl> TagList = new List<UserControl>();
        private List<TagItem> orderList = new List<TagItem>();

        /// <summary>
        /// Pixel height used by the mapping, refreshed on each size change and by TC_DrawScale.
        /// </summary>
        public double m_height;
        private double m_oldItemVal;

        /// <summary>
        /// Set after the first placement has styled its label; once isIniTag is set the path
        /// bindings are refused too.
        /// </summary>
        private bool isIniTag;
        private bool isIniInfo;

        public int TC_Container = 0;

        public MultiMainControl mainCtrl { get; set; }

        public bool TC_IsOnlyOne
        {
            get { return true; }
        }

        public int TC_row { get; set; }
        public int TC_Decimal { get; set; }

        public string TC_OrderPrice
        {
            get
            {
                return infoItem.text_value.Text;
            }
        }

        public Canvas TC_ItemCanva
        { get { return Item_Canvas; } }

        public double TC_Max
        {
            get { return m_max; }
        }

        public double TC_Min
        {
            get { return m_min; }
        }

        public virtual int TC_ScaleCount
        {
            get { return 0; }
        }

        public BaseScale()
        {
            InitializeComponent();

            // Item_Canvas follows this control's actual size, so its ActualWidth drives the tag
            // widths.
            setCanvasBinding(Item_Canvas);

            this.SizeChanged += new SizeChangedEventHandler(BaseScale_SizeChanged);
        }

        void BaseScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_height = e.NewSize.Height;
        }

        public void setCanvasBinding(Canvas cv)
        {
            Binding binding1 = new Binding("ActualWidth");
            binding1.Source = this;
            cv.SetBinding(Canvas.WidthProperty, binding1);

            Binding binding2 = new Binding("ActualHeight");
            binding2.Source = this;
            cv.SetBinding(Canvas.HeightProperty, binding2);
        }

        public virtual void TC_Close()
        {
            mainCtrl = null;
        }

        public virtual void TC_ClearView()
        {
            Item_Canvas.Children.Clear();
            orderList.Clear();
        }

        public virtual void TC_SetComponent(int type, string param) { }

        public virtual void TC_DrawScale(double max, double min, int count)
        {
            m_max = max;
            m_min = min;
            m_height = ActualHeight;
        }

        public virtual void TC_DrawItem(Dictionary<string, string> param)
        {
            // The tag is removed first, so an early return leaves no stale tag and the later Add
            // never meets an element that is already a child.
            if (Item_Canvas.Children.Contains(tItem))
            {
                Item_Canvas.Children.Remove(tItem);
            }

            if ((m_max == 0 && m_min == 0) || (m_min > m_max))
            {
                return;
            }

            if (!param.ContainsKey("value"))
            {
                return;
            }

            if (!String.IsNullOrEmpty(param["value"]))
            {
                tItem.text_value.Text = param["value"];

                double dm = 0;
                // Plain decimals are read here; text that does not parse leaves dm at 0.
                double.TryParse(param["value"], out dm);

                // Mixed fractions are parsed by hand: "12 3/8" gives 12 plus 3/8, so dm is 12.375,
                // and "3/8" with no space takes the whole part as 0 and yields 0.375. A slash at
                // position 0 is not read as a fraction, and a non-numeric numerator or denominator
                // makes double.Parse throw.
                if (param["value"].IndexOf("/") > 0)
                {
                    int s = param["value"].IndexOf(" ");
                    int e = param["value"].IndexOf("/");

                    double.TryParse(s >= 0 ? param["value"].Substring(0, s) : "0", out dm);

                    if (e > s)
                    {
                        dm += double.Parse(param["value"].Substring(s + 1, e - s - 1)) / double.Parse(param["value"].Substring(e + 1));
                    }
                }

                m_oldItemVal = dm;

                // Max 110, min 90, height 200 and value 105 give dy 50; the tag top is set 7
                // pixels higher, at 43.
                double dy = m_height / (m_max - m_min) * (m_max - dm);
                Canvas.SetTop(tItem, dy - 7);

                // First placement pins the tag left above other items, squares its corners and
                // sizes it from the canvas: fixed width 5 pixels narrower for container type 2,
                // otherwise maximum width 2 pixels narrower.
                if (!isIniTag)
                {
                    Canvas.SetLeft(tItem, 1);
                    Panel.SetZIndex(tItem, 1);

                    tItem.Bvalue.CornerRadius = new CornerRadius(0);

                    // White text is applied only on first placement, while a non-empty color is
                    // applied on each call; BrushConverter throws on text it cannot convert.
                    if (param.ContainsKey("color"))
                    {
                        tItem.text_value.Foreground = System.Windows.Media.Brushes.White;
                    }

                    if (TC_Container == 2)
                    {
                        if (Item_Canvas.ActualWidth > 5)
                        {
                            tItem.Width = Item_Canvas.ActualWidth - 5;
                        }
                    }
                    else if (Item_Canvas.ActualWidth > 2)
                    {
                        tItem.MaxWidth = Item_Canvas.ActualWidth - 2;
                    }

                    isIniTag = true;
                }

                if (param.ContainsKey("color"))
                {
                    string color = param["color"];
                    if (!String.IsNullOrEmpty(color))
                    {
                        tItem.Bvalue.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(color);
                    }
                }

                Item_Canvas.Children.Add(tItem);

            }
        }

        public virtual void TC_PutTagItem(UserControl item, int type = 1)
        {
            // Removing first avoids adding an element that is already a child of the canvas, which
            // WPF rejects.
            if (Item_Canvas.Children.Contains(item))
            {
                Item_Canvas.Children.Remove(item);
            }

            // Type 0 takes the item off the canvas and both lists; any other type adds it to the
            // canvas and TagList, and type 1 also records it in orderList unless it is tItem or
            // infoItem.
            if (type == 0)
            {
                TagList.Remove(item);
                if (item is TagItem)
                {
                    TagItem titem = item as TagItem;
                    orderList.Remove(titem);
                }
            }
            else
            {
                if (Item_Canvas.ActualWidth > 2)
                {
                    item.MaxWidth = Item_Canvas.ActualWidth - 2;
                }

                Item_Canvas.Children.Add(item);

                TagList.Add(item);

                if (type == 1 && item != infoItem && item != tItem)
                {
                    TagItem titem = item as TagItem;
                    orderList.Add(titem);
                }
            }
        }

        public void removeInfoItem()
        {
            Item_Canvas.Children.Remove(infoItem);
        }

        private void CreateInfoItem()
        {
            // Styles infoItem once, at z-index 9 above tItem's 1. Its border follows the chart
            // font colour and its text the chart background, swapping the two, except container
            // type 2 outside normal mode, where the text is white; mainCtrl must be set.
            if (!isIniInfo)
            {
                Canvas.SetLeft(infoItem, 1);
                Panel.SetZIndex(infoItem, 9);

                if (TC_Container == 2)
                {
                    infoItem.Bvalue.CornerRadius = new CornerRadius(0);
                    if (Item_Canvas.ActualWidth > 5)
                    {
                        infoItem.Width = Item_Canvas.ActualWidth - 5;
                    }
                }
                else if (Item_Canvas.ActualWidth > 2)
                {
                    infoItem.MaxWidth = Item_Canvas.ActualWidth - 2;
                }

                mainCtrl.TC_SetGlobalBinding(infoItem.Bvalue, Panel.BackgroundProperty, GlobalSettingKey.ChartFontColor);
                if (((mainCtrl.TC_ContainerType != 2) || mainCtrl.TC_isNormalType))
                {
                    mainCtrl.TC_SetGlobalBinding(infoItem.text_value, TextBlock.ForegroundProperty, GlobalSettingKey.ChartBackground);
                }
                else
                {
                    infoItem.text_value.Foreground = System.Windows.Media.Brushes.White;
                }

                isIniInfo = true;
            }
        }

        public void addInfoItem()
        {
            CreateInfoItem();

            if ((m_max == 0 && m_min == 0) || (m_min > m_max))
            {
                return;
            }

            Item_Canvas.Children.Add(infoItem);
        }

        public virtual void DrawInfo(double dy, TagItem titem = null, bool isOrder = false)
        {
            string str = "";
            DrawInfo(dy, ref str, titem, isOrder);
        }

        public virtual void DrawInfo(double dy, ref string titemvalue, TagItem titem = null, bool isOrder = false)
        {
            // Without a label infoItem is used. DrawInfo fills and positions the label but does
            // not add it to the canvas; addInfoItem does that.
            if (titem == null)
            {
                CreateInfoItem();
                titem = infoItem;
            }

            if ((m_max == 0 && m_min == 0) || (m_min > m_max))
            {
                return;
            }

            // A negative dy removes the label rather than moving it.
            if (dy < 0)
            {
                if (Item_Canvas.Children.Contains(titem))
                {
                    Item_Canvas.Children.Remove(titem);
                }

                return;
            }

            if (string.IsNullOrWhiteSpace(titemvalue))
            {
                // Inverse of the mapping: max 110, min 90, height 200 and dy 50 give 110 - 50 * 20
                // / 200 = 105.
                double val = m_max - dy * (m_max - m_min) / m_height;

                if (line_type == 0)
                {
                    titem.text_value.Text = Math.Round(val, 2).ToString();
                }
                else
                {
                    titem.text_value.Text = mainCtrl.TC_ValueFormat(val);
                }
            }
            else
            {
                if (line_type == 0)
                {
                    titem.text_value.Text = Math.Round(Convert.ToDouble(titemvalue), 2).ToString();
                }
                else
                {
                    double val = 0;
                    double.TryParse(titemvalue, out val);
                    titem.text_value.Text = mainCtrl.TC_ValueFormat(val);
                }
            }

            Canvas.SetTop(titem, dy - 28);
        }

        public double GetOnlyYcoordinate(double dbPrice)
        {
            // This mapping adds ShiftHeader and has no range check; max 110, min 90, height 200,
            // ShiftHeader 30 and price 100 give 130.
            return mainCtrl.TC_ShiftHeader + m_height * (m_max - dbPrice) / (m_max - m_min);
        }

        /// <summary>
        /// Returns NaN on every path; a valid dy yields its value only as text in context.
        /// </summary>
        public virtual double GetYcoordinateValue(double dy, double OpenPrice, double ClosePrice, ref string context)
        {
            if ((m_max == 0 && m_min == 0) || (m_min > m_max))
            {
                return double.NaN;
            }

            if (dy < 0)
            {
                return double.NaN;
            }

            double val = m_max - dy * (m_max - m_min) / m_height;

            context = val.ToString();

            return double.NaN;
        }

        public void GetYcoordinateValue(double dy, ref string context)
        {
            if ((m_max == 0 && m_min == 0) || (m_min > m_max))
            {
                return;
            }

            // Here dy runs from the top of the whole chart, header included. Height defaults to
            // header plus scale plus bottom margin, but the grandparent Grid's height wins when
            // this scale sits in a Grid within a Grid.
            double chartHeight = mainCtrl.TC_ShiftHeader + m_height + mainCtrl.TC_ShiftBottom;

            if (this.Parent != null && this.Parent is Grid)
            {
                Grid paGrid = this.Parent as Grid;
                if (paGrid.Parent != null && paGrid.Parent is Grid)
                {
                    chartHeight = (paGrid.Parent as Grid).ActualHeight;
                }
            }

            // With header 30, height 200 and bottom 20, chartHeight is 250; dy 30 leaves 200
            // pixels and maps to max, and with max 110 and min 90, dy 70 leaves 160 pixels, 90 +
            // 160 * 20 / 200 = 106.
            double val = m_min + (chartHeight - dy - mainCtrl.TC_ShiftBottom) * (m_max - m_min) / m_height;

            context = val.ToString();
        }

        public string TC_getScaleValue(double dy)
        {
            // An invalid range or negative dy yields "0".
            if ((m_max == 0 && m_min == 0) || (m_min > m_max))
            {
                return "0";
            }

            if (dy < 0)
            {
                return "0";
            }

            double val = m_max - dy * (m_max - m_min) / m_height;

            return mainCtrl.TC_ValueFormat(val);
        }

        public void SetPathColorBinding(Path dPath)
        {
            // Both bindings are refused once tItem has been placed, so they must come before the
            // first TC_DrawItem; the tag background then follows the path's Stroke and its text
            // the path's Tag.
            if (isIniTag)
            {
                return;
            }

            Binding binding1 = new Binding("Stroke");
            binding1.Source = dPath;
            tItem.Bvalue.SetBinding(Border.BackgroundProperty, binding1);
        }

        public void SetPathTagBinding(Path dPath)
        {
            if (isIniTag)
            {
                return;
            }

            Binding binding1 = new Binding("Tag");
            binding1.Source = dPath;
            tItem.text_value.SetBinding(TextBlock.TextProperty, binding1);
        }
    }
}
