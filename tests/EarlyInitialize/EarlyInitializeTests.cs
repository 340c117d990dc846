/*
 * Runs EarlyInitializeManager against ini files written into a fresh temporary folder, which the
 * constructor makes every Prop path point to. Private statics are reached by reflection to load
 * the history open/close times from that folder. The other tests rewrite UserSetting.ini or
 * SessionType.ini between reads, which shows which settings are read again after a file changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EarlyInitialize;
using I4Framework;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Xunit;

namespace Tests.EarlyInitialize
{
    // The manager's settings are static and read from the Prop paths, so these run one at a time.
    [Collection("Prop")]
    public class EarlyInitializeTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder. The trailing separator lets file names be
        /// appended by plain concatenation.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ei_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly EarlyInitializeManager m = new EarlyInitializeManager();
        private static readonly Type T = typeof(EarlyInitializeManager);

        public EarlyInitializeTests()
        {
            Directory.CreateDirectory(dir);
            // All three Prop paths point at the folder, so every ini file the manager reads comes
            // from here.
            Prop.AppRootPath = Prop.AppGlobalRootPath = Prop.AppManagerPath = dir;
        }

        /// <summary>
        /// Deleting recursively removes the ini files the test wrote, along with the log and
        /// settings files the code under test may add.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        private void UserSetting(string text) => File.WriteAllText(dir + "UserSetting.ini", text);

        [Fact]
        public void HistoryOpenCloseTimeGoesToTheSymbolsOfItsSection()
        {
            File.WriteAllText(dir + "HistoryOpenCloseTime.ini",
                "[A]\nsymbol=X\nsymbol=Y\nOpenCloseTime=t1\n[AB]\nsymbol=Z\nOpenCloseTime=t2\n[B]\nOpenCloseTime=t3\nsymbol=X\nOpenCloseTime=t4\n");
            FieldInfo path = T.GetField("_tCoreAppManagerExePath_", BindingFlags.NonPublic | BindingFlags.Static);
            object old = path.GetValue(null);
            // The exe path is swapped to the folder just for the load and then restored. The
            // cached dictionary is cleared first so that no times from earlier loads remain.
            path.SetValue(null, dir);
            ((Dictionary<string, List<string>>)T.GetField("_historyOpenCloseTimeDictionary", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            T.GetMethod("LoadHistoryOpenCloseTime", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            path.SetValue(null, old);

            var data = m.GetHistoryOpenCloseTimeData();
            Assert.Equal(new[] { "t1", "t2", "t4" }, data["X"]);
            Assert.Equal(new[] { "t1", "t2" }, data["Y"]);
            Assert.Equal(new[] { "t2" }, data["Z"]);
            data["X"].Clear();
            // Clearing the returned list leaves the manager's data whole, so each call hands out
            // its own lists.
            Assert.Equal(3, m.GetHistoryOpenCloseTimeData()["X"].Count);
        }

        [Fact]
        public void SystemNameTakesTheSimSuffixOnceForASimSession()
        {
            Func.SetAppGlobalPermanentData("TCSystemName", "TEST");
            File.WriteAllText(dir + "SessionType.ini", "LIVE\nSIM\n\n");
            // With SIM after LIVE in SessionType.ini, the name gains "_SIM". A name that already
            // ends in "_SIM" does not get it twice, and with LIVE last the name stays plain.
            Assert.Equal("TEST_SIM", EarlyInitializeManager.GetAppPermanentData("TCSystemName", true));
            Func.SetAppGlobalPermanentData("TCSystemName", "TEST_SIM");
            Assert.Equal("TEST_SIM", EarlyInitializeManager.GetAppPermanentData("TCSystemName", true));
            File.WriteAllText(dir + "SessionType.ini", "SIM\nLIVE\n");
            Func.SetAppGlobalPermanentData("TCSystemName", "TEST");
            Assert.Equal("TEST", EarlyInitializeManager.GetAppPermanentData("TCSystemName", true));
        }

        [Fact]
        public void ShortDollarGreeksIsOneOnlyForOne()
        {
            UserSetting("[Common]\nShortDollarGreeks=1\n");
            // ClearShortDollarGreeks makes the next read take the new file. Any value other than
            // 1, such as 2, reads as 0.
            m.ClearShortDollarGreeks();
            Assert.Equal(1, m.ShortDollarGreeks);
            UserSetting("[Common]\nShortDollarGreeks=2\n");
            m.ClearShortDollarGreeks();
            Assert.Equal(0, m.ShortDollarGreeks);
        }

        [Fact]
        public void OrderBoxClickTypeIsDoubleClickOnlyForOne()
        {
            UserSetting("[AppManager]\nOrderBoxClickType=1\n");
            Assert.Equal(OrderBoxClickTypeEnum.DoubleClick, m.OrderBoxClickType);
            // No clear call is needed here: the property reflects the rewritten file on the next
            // read.
            UserSetting("[AppManager]\nOrderBoxClickType=0\n");
            Assert.Equal(OrderBoxClickTypeEnum.DirectClick, m.OrderBoxClickType);
        }

        [Fact]
        public void FlashOrderBoxPageNeedsTheFlashOrderBoxLitePermission()
        {
            var old = m.WidgetPermission;
            // The permission table is replaced for the test and restored at the end. A missing key
            // reads as "".
            m.WidgetPermission = new Dictionary<string, string>();
            UserSetting("[AppManager]\nOrderBoxType=1\n");
            Assert.Equal(MenuGroupItems.OrderBoxLayoutManagerPage, m.OrderBoxType);
            Assert.Equal("", m.GetWidgetPermission("FlashOrderBoxLite"));
            m.WidgetPermission["FlashOrderBoxLite"] = "0";
            // OrderBoxType 1 gives the flash page only when FlashOrderBoxLite is "1". A missing or
            // "0" permission falls back to the order box layout page.
            Assert.Equal(MenuGroupItems.OrderBoxLayoutManagerPage, m.OrderBoxType);
            m.WidgetPermission["FlashOrderBoxLite"] = "1";
            Assert.Equal(MenuGroupItems.FlashOrderBoxPage, m.OrderBoxType);
            UserSetting("[AppManager]\nOrderBoxType=0\n");
            Assert.Equal(MenuGroupItems.LayoutManagerPage, m.OrderBoxType);
            m.WidgetPermission = old;
        }

        [Fact]
        public void ServerDateFallsBackToToday()
        {
            m.ServerDate = "";
            // An empty server date falls back to today's local date in yyyyMMdd form. The date is
            // left empty again at the end of the test.
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), m.GetServerDate());
            m.ServerDate = "20270105";
            Assert.Equal("20270105", m.GetServerDate());
            m.ServerDate = "";
        }
    }
}
