using CombatFlash.ViewModels;
using System.Reflection;
using System.Windows;

namespace CombatFlash.Views
{
    /// <summary>
    /// The panel's settings dialog. It shows a copy of the panel's settings; OK hands them back to
    /// the panel and writes them to UserSetting.ini, where the panel's RestoreSetting reads them:
    /// the general ones to the CombatFlash section, the others to the symbol's own section
    /// (CombatFlash_ and the first four dot parts of the symbol) unless SaveToDefault is set.
    /// </summary>
    public partial class SettingWindowView : Window
    {
        static readonly string[] generalKeys =
        {
            "EnableCloseAllPosition", "EnableDoubleClickToOrder", "EnableMouseMoveInLockPrice",
            "EnableOrderConfirm", "EnableClosePositionConfirm", "InPositionEffect", "OutPositionEffect",
        };

        static readonly string[] symbolKeys =
        {
            "EnableShowHighLow", "EnableShowBidAskBar", "StopType", "TrailingType", "OCOType",
            "StopLimitTick", "TrailingTick", "OCOTick", "SLType", "SPType", "TSType", "SPTick", "SLTick",
            "TSTick", "SPLimitTick", "SLLimitTick", "TSLimitTick", "TSPriceType", "TSAmount",
            "Qty1", "Qty2", "Qty3", "Qty4", "Qty5", "OCOCancelOrderOption",
        };

        private readonly CombatFlashViewModel combatFlashViewModel;

        private readonly SettingWindowViewModel vm = new SettingWindowViewModel();

        public SettingWindowView(CombatFlashViewModel viewModel)
        {
            InitializeComponent();
            combatFlashViewModel = viewModel;
            vm.view = this;
            DataContext = vm;
        }

        /// <summary>Shows the panel's current settings.</summary>
        public void RestoreSetting()
        {
            Copy(combatFlashViewModel, vm);
            vm.FontSize = CombatFlashView.m_fontSize;
            vm.VisibilitySaveToDefault = string.IsNullOrEmpty(SymbolSection()) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            Copy(vm, combatFlashViewModel);
            string section = vm.SaveToDefault || string.IsNullOrEmpty(SymbolSection()) ? CombatFlashView.user_setting_section : SymbolSection();
            foreach (string key in generalKeys)
                Write(CombatFlashView.user_setting_section, key);
            foreach (string key in symbolKeys)
                Write(section, key);
            DialogResult = true;
        }

        /// <summary>The section of the panel's symbol, as RestoreSetting looks it up; "" without a symbol.</summary>
        private string SymbolSection()
        {
            string[] parts = (combatFlashViewModel.Symbol ?? "").Split('.');
            if (parts.Length < 4)
                return "";
            return string.Format("{0}_{1}.{2}.{3}.{4}", CombatFlashView.user_setting_section, parts[0], parts[1], parts[2], parts[3]);
        }

        /// <summary>Writes a setting as RestoreSetting reads it: "1"/"0" for a switch, the number otherwise.</summary>
        private void Write(string section, string key)
        {
            object value = typeof(SettingWindowViewModel).GetProperty(key).GetValue(vm);
            string text = value is bool b ? (b ? "1" : "0") : value.ToString();
            TCoreAPI.Util.WriteString(section, key, text, CombatFlashView.user_setting_file, "utf-8");
        }

        /// <summary>Copies the settings that both view models hold, by name.</summary>
        private static void Copy(object from, object to)
        {
            foreach (PropertyInfo setting in typeof(SettingWindowViewModel).GetProperties())
            {
                PropertyInfo source = from.GetType().GetProperty(setting.Name);
                PropertyInfo target = to.GetType().GetProperty(setting.Name);
                if (source != null && target != null && target.CanWrite && source.PropertyType == target.PropertyType)
                    target.SetValue(to, source.GetValue(from));
            }
        }
    }
}
