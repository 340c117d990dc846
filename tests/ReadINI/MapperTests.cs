/*
 * Tests for the configuration loaders that map symbols, brokers and error codes to values. Each
 * test writes the file a loader reads into a fresh temporary folder, points the Prop paths there,
 * constructs the loader and checks its lookups. The checks cover case-insensitive longest-prefix
 * and wildcard matching, skipped comment and short lines, pipe-separated fields and session
 * filtering. BrokerList, BrokerList2 and ErrCode are read back through static dictionaries that
 * keep their contents between tests, and ErrCode's dictionaries are polled because they can fill
 * after the constructor returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using I4Framework;
using ReadINI;
using Xunit;

namespace Tests.ReadINI
{
    // The loaders read fixed names under the Prop paths, so each test writes its file into a
    // temporary folder set as those paths.
    [Collection("Prop")]
    public class MapperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder. The
        /// trailing separator is needed because the paths are joined to names by plain string
        /// concatenation.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "readini_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public MapperTests()
        {
            Directory.CreateDirectory(dir);
            // All three roots point at the same folder, so a loader finds its file here whichever
            // root it reads from.
            Prop.AppGlobalRootPath = Prop.AppManagerPath = Prop.CommonComPath = dir;
        }

        /// <summary>
        /// Deletes the folder and everything in it after each test.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Writes the text as the named file in the Config folder under CommonComPath, which is
        /// where the mapping loaders read.
        /// </summary>
        private void Config(string name, string text) => File.WriteAllText(Prop.CommonComPath + "Config\\" + name, text);

        [Fact]
        public void TickSizeTakesTheLongestPrefixAndWildcards()
        {
            // The test expects the '#' line not to become a key, and the exact entry F.US.ES.H24
            // to win over the shorter F.US.ES.* pattern.
            Config("TickSizeMapping.ini", "# comment=1\nF.US.ES.*=0.25\nF.US.ES.H24=0.5\n");
            var map = new TickSizeMapping();
            // A lower-case symbol still matches the upper-case wildcard, giving 0.25. A symbol
            // with no matching prefix gives an empty string.
            Assert.Equal("0.25", map.GetKeyValue("f.us.es.m24"));
            Assert.Equal("0.5", map.GetKeyValue("F.US.ES.H24"));
            Assert.Equal("", map.GetKeyValue("F.EU.FDAX"));
        }

        [Fact]
        public void ContractMultiplierAndGlobalSettingMatchAnyCase()
        {
            Config("ContractMultiplierMapping.ini", "f.us.es.*=50\n");
            // The same symbol can map to different values in different sections of
            // GlobalSetting.ini.
            Config("GlobalSetting.ini", "[GlobalOrder]\nF.US.*=A\n[GlobalFuture]\nF.US.ES=B\n");
            Assert.Equal("50", new ContractMultiplierMapping().GetKeyValue("f.us.es.h24"));
            var global = new GlobalSetting();
            // The lookup "f.us.es" falls under F.US.* in GlobalOrder. In GlobalFuture, F.US.ES.H24
            // matches the plain prefix F.US.ES. An unknown section gives "".
            Assert.Equal("A", global.GetKeyValue("GlobalOrder", "f.us.es"));
            Assert.Equal("B", global.GetKeyValue("GlobalFuture", "F.US.ES.H24"));
            Assert.Equal("", global.GetKeyValue("Other", "F.US"));
        }

        [Fact]
        public void TradableTimeSplitsTheLongestMatch()
        {
            // Both lines match F.US.ES.H24, and the longer f.us.es wins. The value is split on ';'
            // into a list of time ranges.
            Config("TradableTime.txt", "F.US=0800-1200;1300-1500\nf.us.es=0900-1000;1100-1200\n");
            var time = new TradableTime();
            Assert.Equal(new List<string> { "0900-1000", "1100-1200" }, time.GetKeyValue("F.US.ES.H24"));
            Assert.Equal(new List<string> { "0800-1200", "1300-1500" }, time.GetKeyValue("F.US.NQ"));
        }

        [Fact]
        public void GlobalFracAndTradeNamesMapTheirFields()
        {
            // Fields are separated by '|'. The test expects the two fields after the pattern to
            // come back joined as "32,2".
            Config("GlobalFrac.ini", "x|F.US.ZB.*|32|2\n");
            Config("TradeName_Pats.txt", "ES|F.US|ES\n");
            Assert.Equal("32,2", new GlobalFrac().GetKeyValue("F.US.ZB.H24"));
            var names = new TradeNameConverter();
            // Trade names and symbols convert both ways: ES becomes F.US.ES, and F.US.ES becomes
            // ES.
            Assert.Equal("F.US.ES", names.ConvertToTradeName("ES"));
            Assert.Equal("ES", names.ConvertToSymbol("F.US.ES"));
        }

        [Fact]
        public void TradeNamesSkipBlankAndShortLines()
        {
            // A blank line and the two-field NQ line are skipped, and loading carries on, so YM
            // after them is still found while NQ gives "".
            Config("TradeName_Pats.txt", "ES|F.US|ES\n   \nNQ|F.US\nYM|F.US|YM\n");
            var names = new TradeNameConverter();
            Assert.Equal("F.US.ES", names.ConvertToTradeName("ES"));
            Assert.Equal("F.US.YM", names.ConvertToTradeName("YM"));
            Assert.Equal("", names.ConvertToTradeName("NQ"));
        }

        [Fact]
        public void BrokerListSplitsSessionsAndDropsOtherSessionTypes()
        {
            // SessionType.ini lists the accepted session types, separated by '|' and padded with
            // spaces. B2's OTHER is not listed, so B2 is dropped. B1's session keys are trimmed
            // and the empty entry between "||" is dropped, giving A, B, C.
            File.WriteAllText(dir + "SessionType.ini", "SIM | REAL\n");
            File.WriteAllText(dir + "BrokerList.ini", "[B1]\nBrokerName=One\nSessionKey=A| B ||C\nSessionType=REAL\n[B2]\nBrokerName=Two\nSessionType=OTHER\n");
            // The instance is discarded; the results are read from the static dictionaries it
            // fills.
            new BrokerList();
            Assert.Equal(new List<string> { "A", "B", "C" }, BrokerList.dict_BrokerSessionKey["B1"]);
            Assert.Equal("One", BrokerList.dict_BrokerList["B1"]);
            Assert.False(BrokerList.dict_BrokerList.ContainsKey("B2"));
        }

        [Fact]
        public void ErrCodeKeepsEachBrokersTextsByItsFileName()
        {
            Prop.AppCulture = "zh-CHT";
            // AppCulture picks the culture folder, and the error texts are read from its Strings
            // subfolder.
            string strings = dir + "zh-CHT\\Strings\\";
            Directory.CreateDirectory(strings);
            // The broker is taken from the file name after "ErrCode_". The section header and '#'
            // line are not kept, and the spaces around "-17" and its text are trimmed.
            File.WriteAllText(Path.Combine(strings, "ErrCode_B1.ini"), "[Err]\n# note=x\n-17 = Wrong password\n");
            File.WriteAllText(Path.Combine(strings, "Other.ini"), "-17=x\n");
            new ErrCode();
            // Polls for up to 50 × 20 ms, about one second, because B1's map may appear after the
            // constructor returns.
            for (int i = 0; i < 50 && !(ErrCode.dict_broker_errCode.TryGetValue("B1", out var map) && map.Count > 0); i++)
                System.Threading.Thread.Sleep(20);
            Assert.Equal(new Dictionary<string, string> { ["-17"] = "Wrong password" }, ErrCode.dict_broker_errCode["B1"]);
            Assert.False(ErrCode.dict_broker_errCode.ContainsKey("Other"));
        }

        [Fact]
        public void ErrCodeShowsABrokersTextsOnlyOnceAllAreRead()
        {
            Prop.AppCulture = "zh-CHT";
            string strings = dir + "zh-CHT\\Strings\\";
            Directory.CreateDirectory(strings);
            var lines = new List<string> { "[Err]" };
            for (int i = 1; i <= 20000; i++) lines.Add("-" + i + "=Error " + i);
            File.WriteAllLines(Path.Combine(strings, "ErrCode_B2.ini"), lines);
            // B2 is removed under the dictionary's lock in case an earlier construction in this
            // process already loaded it, since the dictionary is static.
            lock (ErrCode.dict_broker_errCode) ErrCode.dict_broker_errCode.Remove("B2");
            new ErrCode();
            Dictionary<string, string> map = null;
            // The loop spins without sleeping, so it is likely to catch B2's map as soon as it
            // appears. Requiring exactly 20000 entries then shows a broker's map is never visible
            // while it is only partly filled.
            for (int i = 0; i < 5000000 && map == null; i++)
                lock (ErrCode.dict_broker_errCode) ErrCode.dict_broker_errCode.TryGetValue("B2", out map);
            Assert.Equal(20000, map.Count);
        }

        // 001's trade-account login and broker list group the brokers by this session type.
        [Fact]
        public void BrokerList2KeepsEveryBrokerWithItsSessionType()
        {
            // No SessionType.ini is written here. G2 has no BrokerName, so it is kept with an
            // empty name and its own session type.
            File.WriteAllText(dir + "BrokerList2.ini", "[G1]\nBrokerName=One\nSessionType=REAL\n[G2]\nSessionType=SIM\n");
            new BrokerList2();
            Assert.Equal("One", BrokerList2.dict_BrokerList["G1"]);
            Assert.Equal("", BrokerList2.dict_BrokerList["G2"]);
            Assert.Equal("SIM", BrokerList2.dict_BrokerSessionType["G2"]);
        }
    }
}
