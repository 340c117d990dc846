/*
 * Maps between chart values and vertical pixel positions on a scale canvas and places value tags
 * on it. TC_DrawScale sets the range, with m_max at the top and m_min at the bottom, and the
 * height comes from it or from SizeChanged; most conversions return early while both bounds are
 * zero or m_min exceeds m_max. TC_DrawItem moves the current-value tag, DrawInfo fills the info
 * tag with the value under a y coordinate, and TC_PutTagItem adds or removes outside tags.
 * DrawInfo, the first info-tag setup and GetPriceYcoordinate read mainCtrl, so it must be set
 * before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ValleTix.Controller;
using TCoreAPI;

namespace ValleTix.Components.Base
{
    public partial class BaseScale : Canvas, ScaleInterface
    {
        /// <summary>
        /// Top of the range: a value equal to it maps to y = 0.
        /// </summary>
        public double m_max;
        public double m_min;
        /// <summary>
        /// 0 takes DrawInfo's scaled item path; any other value is passed to TC_ValueFormat as the
        /// format type.
        /// </summary>
        public int line_type;
        /// <summary>
        /// When 2, the tags get a fixed width of the canvas width minus 5 instead of a maximum
        /// width.
        /// </summary>
        public int TC_Container = 0;
        /// <summary>
        /// Pixel height used by every value/position conversion.
        /// </summary>
        public double m_height;
        private double m_oldItemVal = 0;       // 이전 item 값
        public MultiMainControl mainCtrl { get; set; }

        public bool TC_IsOnlyOne { get { return true; } }

        public int TC_row { get; set; }
        public int TC_Decimal { get; set; }

        public string TC_OrderPrice { get { return infoItem.text_value.Text;} }
        public Canvas TC_ItemCanva { get { return Item_Canvas; } }
        public double TC_Max { get { return m_max; } }
        public double TC_Min { get { return m_min; } }
        
        public virtual int TC_ScaleCount { get { return 0; } }

        public TagItem tItem = new TagItem(0);
        public TagItem infoItem = new TagItem(1); // Info用        
        /// <summary>
        /// Set after the first TC_DrawItem that draws; from then on the tag's layout is not redone,
        /// and SetPathColorBinding and SetPathTagBinding do nothing.
        /// </summary>
        private bool isIniTag = false;
        private bool isIniInfo = false;
        // 현재 Grid에 Tag들이 없으면 굳이 처리 할 필요가 없으므로 유뮤판단만 하기 위해
        private List<System.Windows.Controls.UserControl> TagList = new List<UserControl>();
        /// <summary>
        /// TagItems put with type 1, other than the two built-in tags; emptied by TC_ClearView and
        /// pruned by type 0 calls.
        /// </summary>
        private List<TagItem> orderList = new List<TagItem>();
        

        public BaseScale()
        {
            InitializeComponent();
            // The canvas follows this control's actual size, so width checks on it see the current
            // size.
            setCanvasBinding(Item_Canvas);
            this.SizeChanged += new SizeChangedEventHandler(BaseScale_SizeChanged);
            
            
        }

        private void BaseScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_height = e.NewSize.Height;
        }

        public void setCanvasBinding(Canvas cv)
        {
            Binding w = new Binding("ActualWidth");
            w.Source = this;
            cv.SetBinding(Canvas.WidthProperty, w);
            Binding h = new Binding("ActualHeight");
            h.Source = this;
            cv.SetBinding(Canvas.HeightProperty, h);
        }

        public virtual void TC_Close()
        {
            this.mainCtrl = null;
        }        

        public virtual void TC_ClearView()
        {
            // Removes every tag, built-in ones included, and empties orderList; TagList is left as
            // is.
            Item_Canvas.Children.Clear();
            orderList.Clear();
        }        

        public virtual void TC_SetComponent(int type, string param)
        {

        }
        public virtual void TC_DrawScale(double max, double min, int count)
        {
            m_max = max;
            m_min = min;
            m_height = this.ActualHeight;
        }

        /// <summary>
        /// The tag comes off first, so it stays hidden when the range is unusable or the value is
        /// missing or empty.
        /// </summary>
        public virtual void TC_DrawItem(Dictionary<string, string> param)
        {
            if (Item_Canvas.Children.Contains(tItem))
            {
                Item_Canvas.Children.Remove(tItem);
            }

            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return;
            }

            if (!param.ContainsKey("value")) { return; }
            string value = param["value"];
            if (!string.IsNullOrEmpty(value))
            {
                tItem.text_value.Text = value;
                double ivalue = 0;
                double.TryParse(value, out ivalue);
                // A mixed fraction adds the part after the space, divided by the part after the
                // slash, to the whole part: "12 3/8" gives spbit 2 and slbit 4, so 12 + 3/8 =
                // 12.375; without a space, "3/8" gives 0 + 3/8.
                if (value.IndexOf("/") > 0)
                {
                    int spbit = value.IndexOf(" ");
                    int slbit = value.IndexOf("/");
                    double.TryParse(spbit >= 0 ? value.Substring(0, spbit) : "0", out ivalue);
                    if (slbit > spbit)
                    {
                        ivalue += double.Parse(value.Substring(spbit + 1, slbit - spbit - 1)) / double.Parse(value.Substring(slbit + 1));
                    }
                }
                this.m_oldItemVal = ivalue;
                // With m_max 110, m_min 100, m_height 200 and value 105, dy = 200 × 5 / 10 = 100,
                // mid-canvas; the tag's top goes 7 pixels above that.
                double dy = m_height * (m_max - ivalue) / (m_max - m_min);

                
                Canvas.SetTop(tItem, dy - 7);
                // One-time layout; the width is read from the canvas at this moment and does not
                // follow later resizes.
                if (!isIniTag)
                {
                    Canvas.SetLeft(tItem, 1);
                    Canvas.SetZIndex(tItem, 1);
                    tItem.Bvalue.CornerRadius = new CornerRadius(0);
                    if (param.ContainsKey("color"))
                    {
                        //매수매도태그의 txt는 흰색
                        tItem.text_value.Foreground = System.Windows.Media.Brushes.White;
                    }
                    if (this.TC_Container == 2)
                    {
                        if (Item_Canvas.ActualWidth > 5)
                            tItem.Width = Item_Canvas.ActualWidth- 5;
                    }
                    else if (Item_Canvas.ActualWidth > 2)
                    {
                        tItem.MaxWidth = Item_Canvas.ActualWidth - 2;
                    }
                    isIniTag = true;
                }
                
                // Applied on every call; a local Background replaces any Stroke binding from
                // SetPathColorBinding, just as setting Text above replaces a Tag binding.
                if (param.ContainsKey("color"))
                {
                    String strColor = param["color"];
                    if (!string.IsNullOrEmpty(strColor))
                        tItem.Bvalue.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(strColor);
                }                
                Item_Canvas.Children.Add(tItem);                
            }
        }
        /// <summary>
        /// Taking the item off first keeps it from being on the canvas twice; type 0 stops there,
        /// and any other type re-adds it capped to the canvas width minus 2.
        /// </summary>
        public virtual void TC_PutTagItem(UserControl item, int type=1)
        {
            if (Item_Canvas.Children.Contains(item))
            {
                Item_Canvas.Children.Remove(item);
            }

            if (type == 0)
            {
                TagList.Remove(item);                
                // Only items whose runtime type is exactly TagItem are removed from orderList.
                if (item.GetType() == Type.GetType("ValleTix.Components.Base.TagItem"))
                {                    
                    TagItem ti = item as TagItem;
                    orderList.Remove(ti);
                }

            }
            else
            {
                // 내가 포지션이나 주문을 지정한 사이즈보다 커질수가 있기 때문에.. size 자동 설정.
                if(Item_Canvas.ActualWidth>2)
                    item.MaxWidth = Item_Canvas.ActualWidth-2;                
                Item_Canvas.Children.Add(item);
                TagList.Add(item);                
                if (type == 1 && item != infoItem && item != tItem)
                {
                    TagItem ti = item as TagItem;
                    orderList.Add(ti);
                }
            }
        }        
                
        /// <summary>
        /// Only takes the tag off the canvas; isIniInfo stays set, so the setup is not repeated.
        /// </summary>
        public void removeInfoItem()
        {
            Item_Canvas.Children.Remove(infoItem);
        }

        /// <summary>
        /// Runs once. The background is bound to the chart font colour and the text to the chart
        /// background, giving inverted chart colours. The exception is when mainCtrl reports
        /// container type 2 and not normal type; there the text is white.
        /// </summary>
        private void CreateInfoItem()
        {
            if (!isIniInfo)
            {
                Canvas.SetLeft(infoItem, 1);
                Canvas.SetZIndex(infoItem, 9);
                if (this.TC_Container == 2)
                {
                    infoItem.Bvalue.CornerRadius = new CornerRadius(0);
                    if (Item_Canvas.ActualWidth > 5)
                        infoItem.Width = Item_Canvas.ActualWidth - 5;
                }
                else if (Item_Canvas.ActualWidth > 2)
                {
                    infoItem.MaxWidth = Item_Canvas.ActualWidth - 2;

                }
                mainCtrl.TC_SetGlobalBinding(infoItem.Bvalue, Canvas.BackgroundProperty, GlobalSettingKey.ChartFontColor);

                if (mainCtrl.TC_ContainerType == 2 && !mainCtrl.TC_isNormalType)
                {
                    // 배경이 인버스일때
                    infoItem.text_value.Foreground = System.Windows.Media.Brushes.White;
                }
                else
                {
                    mainCtrl.TC_SetGlobalBinding(infoItem.text_value, TextBlock.ForegroundProperty, GlobalSettingKey.ChartBackground);
                    
                }

                isIniInfo = true;

            }
            
        }


        /// <summary>
        /// This is for 
        /// Vertial Item Panel Instance
        /// </summary>
        public void addInfoItem()
        {
            // The setup runs even with an unusable range; the tag is added only with a valid
            // range, and only once.
            CreateInfoItem();
            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return;
            }

            if (!Item_Canvas.Children.Contains(infoItem))
            {
                Item_Canvas.Children.Add(infoItem);
            }
        }

        /// <summary>
        /// line_type을 가지고 Ycoordinate값을 알아내어 표시
        /// </summary>
        /// <param name="dy">y-coordinate</param>
        /// <param name="titemvalue">기본이 null로 들어 오고,null이 아닐경우 해당 스트링을 그대로 표시</param>
        public virtual void DrawInfo(double dy, TagItem titem = null, bool isOrder = false)
        {
            string s = "";
            DrawInfo(dy, ref s, titem, isOrder);
        }
        public virtual void DrawInfo(double dy, ref string titemvalue, TagItem titem = null, bool isOrder = false)
        {
            // Nothing is shown at or above the top edge; whatever titem is passed, the info tag is
            // used.
            if (dy <= 0)
            {
                return;
            }

            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return;
            }

            CreateInfoItem();

            titem = infoItem;


            if (string.IsNullOrWhiteSpace(titemvalue))
            {
                // Inverse of TC_DrawItem's mapping: m_max 110, m_min 100, m_height 200 and dy 50
                // give 110 − 50 × 10 / 200 = 107.5. Line type 0 formats this as the long
                // 1,075,000,000,000 and then passes it through TC_TickValue, since titem is the
                // info tag.
                double ivalue = m_max - dy * (m_max - m_min) / m_height;
                if (line_type == 0) // item일경우만. 
                {
                    titem.text_value.Text = mainCtrl.TC_ValueFormat((long)(ivalue * 1e10));

                    if (titem == infoItem || isOrder)
                    {
                        titem.text_value.Text = mainCtrl.TC_TickValue(titem.text_value.Text);

                    }
                }
                else
                {
                    // Returning here changes only the text; the tag is not moved or added.
                    titem.text_value.Text = mainCtrl.TC_ValueFormat(ivalue, line_type);
                    return;
                }

                
            }

            else
            {                
                if (line_type == 0) // item일경우만.                 
                {
                    // The given text is scaled by 1e10 like the computed value, then passed to
                    // ConvertToDisplay2 with TC_Decimal + 1.
                    long tSetValue = (long)(Convert.ToDouble(titemvalue) * 1e10);
                    string strValue = Util.ConvertToDisplay2(mainCtrl.TC_Symbol, tSetValue, true, TC_Decimal + 1);                    
                    // Trailing zeros are trimmed: "12 3.500/8" becomes "12 3.5/8", "12.3400"
                    // becomes "12.34" and "12.000" becomes "12".
                    if (strValue.Contains('/') && strValue.Contains('.'))
                    {
                        string[] abc = strValue.Split(' ');
                        if (abc.Length > 1)
                        {
                            string[] abcd = abc[1].Split('/');
                            if (abcd.Length > 1)
                            {
                                string rvalue = string.Format("{0:0.000}", double.Parse(abcd[0]));
                                rvalue = rvalue.TrimEnd('0');
                                rvalue = rvalue.TrimEnd('.');
                                strValue = abc[0] + " " + rvalue + "/" + abcd[1];
                            }
                        }
                    }
                    else if (strValue.Contains('.'))
                    {
                        strValue = strValue.TrimEnd('0');
                        strValue = strValue.TrimEnd('.');
                    }
                    titem.text_value.Text = strValue;
                }
                else
                {


                    // Background scales use the longest label fraction once trailing zeros are
                    // dropped, so "1.250" and "3.5" give 2; other scales use TC_Decimal.
                    // TC_ValueFormat receives that count plus one.
                    int iDec = 0;
                    if (this is Background_Scale)
                    {                        

                        Background_Scale bs = this as Background_Scale;
                        if (bs.infoList.Count > 0)
                        {
                            foreach (Label label in bs.infoList)
                            {
                                if (label != null && label.Content.ToString().Contains('.'))
                                {
                                    string[] decSt = label.Content.ToString().Split('.');
                                    if (decSt.Length > 1)
                                    {
                                        int leng = decSt[1].TrimEnd('0').Length;
                                        if (leng > iDec)
                                        {
                                            iDec = leng;
                                        }
                                    }
                                }
                            }

                        }

                    }
                    else// Main Client EquityLabel만 원본과 표시 차이가 있슴.
                    {
                        iDec = this.TC_Decimal;
                    }



                    double compareValue = 0;
                    double.TryParse(titemvalue, out compareValue);
                    titem.text_value.Text = mainCtrl.TC_ValueFormat(compareValue, line_type, iDec + 1);
                }
            }

                // Only when TC_DrawLineType is -1 is the tag moved and added, centred on dy minus
                // TC_ShiftHeader using its current ActualHeight.
                if (mainCtrl.TC_DrawLineType == -1)
                {
                    titem.text_value.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;



                    Canvas.SetTop(titem, dy - mainCtrl.TC_ShiftHeader - titem.ActualHeight / 2);
                    if (!Item_Canvas.Children.Contains(titem))
                    {
                        Item_Canvas.Children.Add(titem);
                    }
                }
        }

        /// <summary>
        /// Forward mapping plus the header: m_max 110, m_min 100, m_height 200, price 105 and
        /// TC_ShiftHeader 20 give 20 + 100 = 120; no range check is made.
        /// </summary>
        public double GetPriceYcoordinate(double dbPrice)
        {
            double dy = 0;
            dy = mainCtrl.TC_ShiftHeader + (this.m_height) * (this.m_max - dbPrice) / (this.m_max - this.m_min);
            return dy;
        }

        #region etc.
        /// <summary>
        /// dy counts from the scale's top; OpenPrice and ClosePrice do not enter the result, and
        /// context stays unchanged when nothing is computed.
        /// </summary>
        public void GetYCoordinateValue(double dy, double OpenPrice, double ClosePrice, ref string context)
        {
            if ((m_max == 0 && m_min == 0) || m_min > m_max || dy < 0)
            {
                return;
            }
            else
            {
                double ivalue = (m_max) - (dy) * (m_max - m_min) / (m_height);
                context = ivalue.ToString();
            }
        }

        /// <summary>
        /// Counts from the bottom: yOffSet is the outer Grid's height when this scale sits in a
        /// Grid within a Grid, and otherwise header + m_height + bottom. With header 20, m_height
        /// 200, bottom 30, range 100 to 110 and dy 120, (250 − 120 − 30) × 10 / 200 = 5, so context
        /// becomes "105".
        /// </summary>
        public void GetYCoordinateValue(double dy, ref string context)
        {
            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return;
            }
            else
            {
                double yOffSet = mainCtrl.TC_ShiftHeader + m_height + mainCtrl.TC_ShiftBottom;
                if (this.Parent != null && this.Parent is Grid)
                {
                    Grid tGrid = this.Parent as Grid;
                    if (tGrid.Parent != null && tGrid.Parent is Grid)
                    {
                        yOffSet = (tGrid.Parent as Grid).ActualHeight;
                    }
                }
                double ivalue = m_min + (yOffSet - dy - mainCtrl.TC_ShiftBottom) * (m_max - m_min) / m_height;
                context = ivalue.ToString();
            }
        }
        #endregion
        




        /// <summary>
        /// Scale의 m_max와 m_min를 이용하여 ScaleValue를 계산 해 낸다
        /// MainGrid에서 호출된다.
        /// </summary>
        /// <param name="dy">Chart에서 마우스휠 드래그후 l-Mouse 더블클릭한 y값</param>
        /// <returns>The scale value.</returns>
        public string TC_getScaleValue(double dy)
        {

            // Both guards answer "0"; otherwise the value is scaled by 1e10 and formatted with
            // TC_Decimal passed along.
            if ((m_max == 0 && m_min == 0) || m_min > m_max)
            {
                return "0";

            }

            if (dy < 0)
            {
                return "0";
            }
            else
            {
                double ivalue = m_max - dy * (m_max - m_min) / m_height;
                ivalue *= 1e10;

                return mainCtrl.TC_ValueFormat(ivalue, line_type, TC_Decimal);
            }


        }

        /// <summary>
        /// Gives the current-value tag the line's Stroke colour; SetPathTagBinding does the same
        /// for the tag's text and the line's Tag.
        /// </summary>
        public void SetPathColorBinding(Path dPath)
        {            
            if (isIniTag)
                return;
            Binding path_c = new Binding("Stroke");
            path_c.Source = dPath;
            tItem.Bvalue.SetBinding(Border.BackgroundProperty, path_c);            
        }

        public void SetPathTagBinding(Path dPath)
        {            
            if (isIniTag)
                return;
            Binding path_t = new Binding("Tag");
            path_t.Source = dPath;
            tItem.text_value.SetBinding(TextBlock.TextProperty, path_t);
        }

        #region component placeholder
        System.Windows.Visibility ScaleInterface.Visibility
        {
            get
            {
                return this.Visibility;
            }
            set
            {
                this.Visibility = value;
            }
        }
        #endregion
    }
}
