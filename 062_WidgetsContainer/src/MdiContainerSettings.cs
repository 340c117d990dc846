using Newtonsoft.Json;
using Predefine.Domains.Infrastructure.ConfigData;
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Collections.Generic;
using System.Windows;

namespace WidgetsContainer
{
    /// <summary>
    /// 紀錄 Json 格式的資料
    /// </summary>
    public class WorkSpaceSettings : ConfigJsonData
    {
        /// <summary>
        /// 上次開啟的 Workspace(檔名,不包含副檔名)
        /// </summary>
        public string Last { get; set; }

        /// <summary>
        ///  所有目前存在的 Workspace(檔名,不包含副檔名)
        /// </summary>
        public HashSet<string> AllWorkSpace { get; } = new HashSet<string>();
    }

    /// <summary>
    /// 記錄整個容器狀態
    /// </summary>
    internal class MdiContainerSettings : ConfigJsonData
    {
        /// <summary>
        /// The page name the settings were saved under.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 記錄容器窗體狀態
        /// </summary>
        public WindowState WindowState { get; set; }

        /// <summary>
        /// 記錄容器是否固定 Layout
        /// </summary>
        public bool IsFixLayout { get; set; }

        /// <summary>
        /// 記錄容器是否自動適應大小
        /// </summary>
        public bool IsAutoResize { get; set; }


        /// <summary>
        /// 記錄容器X軸
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// 記錄容器Y軸
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// 記錄容器高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 記錄容器寬度
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 記錄Main Window初始化預設啟動的Region
        /// </summary>
        public string StartRegionType { get; set; }

        /// <summary>
        /// 自訂容器名
        /// </summary>
        public string WindowName { get; set; }

        /// <summary>
        /// 記錄 轄下MdiChild第一層的資料集合 (所有看到的MdiChild都會在這裡, 包含GroupMdiChild的資訊)
        /// </summary>
        public List<MdiChildSetting> LayoutSettingCollection { get; } = new List<MdiChildSetting>();

        /// <summary>
        /// 被GroupMdiChild吃掉的Guid
        /// </summary>
        public HashSet<string> ChildLayoutSettingCollectionGuid { get; } = new HashSet<string>();
    }

    /// <summary>
    /// 記錄MdiContainer底下每個Child的狀態和資訊
    /// </summary>
    internal class MdiChildSetting
    {
        /// <summary>
        /// 記錄Mdi原始 內容Grid.Row (for res=70(?px)時)
        /// </summary>
        public double OriginalX { get; set; } = double.NaN;

        /// <summary>
        /// 記錄Mdi原始 內容Grid.Column (for res=70(?px)時)
        /// </summary>
        public double OriginalY { get; set; } = double.NaN;

        /// <summary>
        /// 記錄Mdi原始 內容Grid.RowSpan (for res=70(?px)時)
        /// </summary>
        public double OriginalHeight { get; set; } = double.NaN;

        /// <summary>
        /// 記錄Mdi原始 內容Grid.ColumnSpan (for res=70(?px)時)
        /// </summary>
        public double OriginalWidth { get; set; } = double.NaN;

        /// <summary>
        /// 記錄Mdi 內容Grid.Row 的實際值
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// 記錄Mdi 內容Grid.Column 的實際值
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// 記錄Mdi 內容Grid.ZOrder 的實際值
        /// </summary>
        public int Z { get; set; }

        /// <summary>
        /// Serialised with the layout; no meaning is enforced here.
        /// </summary>
        public int GroupColorIndex { get; set; }

        /// <summary>
        /// 記錄Mdi 內容Grid.RowSpan 的實際值
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 記錄Mdi 內容Grid.ColumnSpan 的實際值
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// 記錄Mdi WindowState 的實際值
        /// </summary>
        public WindowState WindowState { get; set; }

        /// <summary>
        /// 記錄 normal 情況下的 Grid.Row 的實際值
        /// </summary>
        public double WindowNormalX { get; set; } = double.NaN;

        /// <summary>
        /// 記錄 normal 情況下的 Grid.Columns 的實際值
        /// </summary>
        public double WindowNormalY { get; set; } = double.NaN;

        /// <summary>
        /// 記錄 normal 情況下的 Grid.RowSpan 的實際值
        /// </summary>
        public double WindowNormalHeight { get; set; } = double.NaN;

        /// <summary>
        /// 記錄 normal 情況下的 Grid.ColumnSpan 的實際值
        /// </summary>
        public double WindowNormalWidth { get; set; } = double.NaN;

        /// <summary>
        /// 記錄Mdi 內容Grid.初始化 相關資料
        /// </summary>
        public MenuContext MenuContext { get; set; }

        /// <summary>
        /// Stored next to MenuContext; nothing here ties the two together.
        /// </summary>
        public List<MenuContext> MenuContextList { get; set; }

        /// <summary>
        /// 記錄是否置頂
        /// </summary>
        public bool Topmost { get; set; }

        /// <summary>
        /// 是否為 獨立視窗
        /// </summary>
        public bool IsDetach { get; set; } = false;

        /// <summary>
        /// 獨立視窗模式
        /// </summary>
        public bool IsDetachTopmost { get; set; } = false;

        /// <summary>
        /// Saved per child; defaults to showing the title.
        /// </summary>
        public bool AutoHideTitle { set; get; } = false;

        /// <summary>
        /// 整個mdi group的tabitem setting string
        /// </summary>
        public List<TabItemSetting> SettingStringCollection { get; } = new List<TabItemSetting>();


        /// <summary>
        /// 啟動此 Mdi 時,代入啟動參數
        /// </summary>
        public string StartUpParam { get; set; } = "";

        /// <summary>
        /// 歸屬的 MdiChildGroupId
        /// </summary>
        public string MdiChildGroupId { get; set; } = "";

        /// <summary>
        /// 紀錄歸屬於哪個 DetachWindow 的 Id
        /// </summary>
        public string DetachWindowGroupId { get; set; } = "";

        /// <summary>
        /// 繪圖分類標籤 預設 -1 是無分類 
        /// 目前可用 分類是 1號到20號
        /// </summary>
        public int GroupID { get; set; } = -1;

        /// <summary>
        /// 帳戶組
        /// </summary>
        public List<string> FilterAccountList { get; set; } = new List<string>();

        /// <summary>
        /// 是否為分群MdiChild
        /// </summary>
        public bool IsGroupMdiChild { get; set; } = false;

        /// <summary>
        /// 目前選取的 Index
        /// </summary>
        public int SelectedIndex { get; set; } = 0;

    }

    /// <summary>
    /// tab item setting
    /// </summary>
    internal class TabItemSetting
    {
        /// <summary>
        /// Opaque per-tab string; the tab content parses it.
        /// </summary>
        public string SettingString { get; set; }

        /// <summary>
        /// Null or empty is treated by the consumer; nothing here gives it a default.
        /// </summary>
        public string CustomHeader { get; set; }

        /// <summary>
        /// tab item is single line
        /// </summary>
        public bool IsTabSingleLine { set; get; } = true;

        /// <summary>
        /// tab item color status
        /// </summary>
        public WPF.MDI.MdiChild.TabItemColorStatus ColorStatus { get; set; }
    }
}
