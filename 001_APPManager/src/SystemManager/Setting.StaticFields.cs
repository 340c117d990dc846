/*
 * Static state shared by every Setting instance: the path of the user settings file, lookup tables
 * for offsets and order security items, alert options held as strings and times, a sound player
 * and timer for quote alerts, and flags read or set from other parts of the class.
 */
using I4Framework;
using System;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using TCTradeAdvAPILib;
using System.Media;
using System.Threading;
using System.Net.NetworkInformation;
using System.Management;
using System.DirectoryServices.AccountManagement;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>
        /// The root path is joined with no separator, so it must already end with one for the file
        /// to sit inside that folder.
        /// </summary>
        private static String user_setting = Prop.AppGlobalRootPath + "UserSetting.ini";
        static public Setting self = null;
        static public Dictionary<string, double> systemSetting_offset = new Dictionary<string, double>();
        static public Dictionary<string, List<OrderSecurityItem>> dict_orderSecurityItem = new Dictionary<string, List<OrderSecurityItem>>();

        /// <summary>
        /// Evaluated once during type initialization, with "0" passed as the second argument.
        /// </summary>
        private static String ShowSetting_TradeAlertOpenLimit = Func.GetAppGlobalPermanentData("ShowSetting_TradeAlertOpenLimit", "0", false);
        public static bool flag_abort_db_move = false;

        /// <summary>
        /// Flags lets these values be combined with bitwise OR; ES_CONTINUOUS is 0x80000000, above
        /// int.MaxValue, which is why the enum is based on uint.
        /// </summary>
        [FlagsAttribute]
        private enum EXECUTION_STATE : uint
        {
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
            ES_DISPLAY_REQUIRED = 0x00000002,
            ES_SYSTEM_REQUIRED = 0x00000001
        }

        private static String AlertAllCum = "";
        private static String AlertPartCum = "";
        private static String AlertAllCumSound = "";
        private static String AlertOrderFail = "";
        private static String AlertOrderFailSound = "";
        private static String AlertOrderSuccess = "";
        private static String AlertOrderSuccessSound = "";
        private static String AlertOrderNoResponse = "";
        /// <summary>
        /// The time fields start at 0 until assigned, while the alert strings start empty.
        /// </summary>
        private static int AlertOrderNoResponseTime;
        private static String AlertMarketNoResponse = "";
        private static int AlertMarketNoResponseTime;
        private static String AlertMessage = "";
        private static int AlertMessageTime;
        private static String AlertMessageSound = "";
        private static String AlertMessageSoundFile = "";

        private static SoundPlayer soundPlayer_quoteAlert = null;
        private static System.Threading.Timer quoteAlertTimer = null;
        public static bool waiting_get_orderSecurity = false;

        public static bool is_COMMAND_MSG_PERMISSION_READY = false;
    }
}
