/*
 * State behind the heat map view model's bound properties: each property there reads and writes a
 * field here, so these initial values are what bindings first see. The button labels and brushes
 * describe the seven band buttons, from three steps up through par to three steps down.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TWStockHeatmap.ViewModels;

namespace TWStockHeatmap.Models
{
    public class TWStockHeatmapData
    {
        public ComboBoxViewModel RangeComboBoxItem;

        public int RangeComboBoxIndex = default(int);

        /// <summary>
        /// Tile canvases that the view model adds and removes on the dispatcher.
        /// </summary>
        public ObservableCollection<Canvas> listCanvasItemsControl = new ObservableCollection<Canvas>();

        public ObservableCollection<ComboBoxViewModel> listRangeComboBox = new ObservableCollection<ComboBoxViewModel>();

        public bool CheckBoxHOTIsChecked = default(bool);

        /// <summary>
        /// Also used as the tooltip's font size.
        /// </summary>
        public int SystemFontSize = 13;

        /// <summary>
        /// Labels for step 1, matching what the view model's SetRange writes for that step; the par
        /// label stays "0".
        /// </summary>
        public string Content_ButtonUP1 = "1";
        public string Content_ButtonUP2 = "2";
        public string Content_ButtonUP3 = "3";
        public string Content_ButtonPar = "0";
        public string Content_ButtonDown1 = "-1";
        public string Content_ButtonDown2 = "-2";
        public string Content_ButtonDown3 = "-3";

        public Brush Background_ButtonUP1 = TWStockHeatmapModule.Background_Up_1;
        public Brush Background_ButtonUP2 = TWStockHeatmapModule.Background_Up_2;
        public Brush Background_ButtonUP3 = TWStockHeatmapModule.Background_Up_3;
        public Brush Background_ButtonPar = TWStockHeatmapModule.Background_Par;
        public Brush Background_ButtonDown1 = TWStockHeatmapModule.Background_Down_1;
        public Brush Background_ButtonDown2 = TWStockHeatmapModule.Background_Down_2;
        public Brush Background_ButtonDown3 = TWStockHeatmapModule.Background_Down_3;

        /// <summary>
        /// Every button starts with the same Foreground_Par brush.
        /// </summary>
        public Brush Foreground_ButtonUP1 = TWStockHeatmapModule.Foreground_Par;
        public Brush Foreground_ButtonUP2 = TWStockHeatmapModule.Foreground_Par;
        public Brush Foreground_ButtonUP3 = TWStockHeatmapModule.Foreground_Par;
        public Brush Foreground_ButtonPar = TWStockHeatmapModule.Foreground_Par;
        public Brush Foreground_ButtonDown1 = TWStockHeatmapModule.Foreground_Par;
        public Brush Foreground_ButtonDown2 = TWStockHeatmapModule.Foreground_Par;
        public Brush Foreground_ButtonDown3 = TWStockHeatmapModule.Foreground_Par;
    }
}
