/*
 * Exercises Func's message groups, its ini-backed settings and its logger with the Prop paths set
 * to a temporary folder. Receiver records what each group delivers. The settings test checks that
 * values come from the default file until written, and that writing keeps other sections of
 * UserSetting.ini. The log test checks the log file's place and line format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using I4Framework;
using Xunit;
using static I4Framework.Define;

namespace Tests.I4Framework
{
    public class Receiver
    {
        public readonly List<string> Got = new List<string>();
        /// <summary>
        /// Records each message as "group:data" so that a test can see which group delivered what.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group) => Got.Add(Group + ":" + MsgData);
    }

    // Prop paths are process-wide, so the tests that move them run one at a time.
    [Collection("Prop")]
    public class FuncTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "i4f_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public FuncTests()
        {
            Directory.CreateDirectory(dir);
            Prop.AppRootPath = Prop.AppGlobalRootPath = dir;
        }

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void MessageGoesToItsGroupUntilUnregistered()
        {
            var a = new Receiver();
            var b = new Receiver();
            Func.RegisterMessage(a, "T_A", false);
            Func.RegisterMessage(b, "T_B");

            // Only "x" reaches a: "y" is sent after the unregistration, and b, which listens on
            // T_B, gets neither message.
            Func.SendMessage(this, MessageType.Command, "x", "T_A");
            Func.UnRegisterMessage(a, "T_A");
            Func.SendMessage(this, MessageType.Command, "y", "T_A");

            Assert.Equal(new[] { "T_A:x" }, a.Got);
            Assert.Empty(b.Got);
            // Func's methods are static, so b is unregistered here to keep its registration from
            // lasting beyond this test.
            Func.UnRegisterAllMessage(b);
        }

        [Fact]
        public void SettingsWrittenAreReadBack()
        {
            File.WriteAllText(dir + "UserSetting_default.ini", "[AppCommonProperty]\nColumnFontSize=12\n");
            File.WriteAllText(dir + "UserSetting.ini", "[Common]\nShortDollarGreeks=1\n");

            // Before anything is written, the value comes from UserSetting_default.ini. After the
            // write, the value comes from the user file, and a key found in neither file returns
            // the given default.
            Assert.Equal("12", Func.GetAppCommonProperty("ColumnFontSize", "10"));
            Func.SetAppCommonProperty("ColumnFontSize", 14, false, null);
            Func.SetAppCommonProperty("AutoLogin", "0");
            Func.SetAppGlobalPermanentData("TCSystemName", "TEST");

            Assert.Equal("14", Func.GetAppCommonProperty("ColumnFontSize", "10"));
            Assert.Equal(0, Func.GetAppCommonProperty<int>("AutoLogin", 1));
            Assert.Equal("none", Func.GetAppCommonProperty("Missing", "none"));
            // Writing the common properties keeps the [Common] section that was already in
            // UserSetting.ini.
            Assert.Contains("ShortDollarGreeks=1", File.ReadAllText(dir + "UserSetting.ini"));
            Assert.Equal("TEST", Func.GetAppGlobalPermanentData("TCSystemName", "", true));
        }

        [Fact]
        public void LogLineLandsInTheLogFile()
        {
            Func.SystemLogger(LogStatus.Error, this, "first", "second");

            string log = File.ReadAllText(Func.LogFilePath);
            Assert.StartsWith(dir, Func.LogFilePath);
            // The line carries the level in capitals, then the sender's full type name, then the
            // message parts joined by a space.
            Assert.Contains("[ERROR] [Tests.I4Framework.FuncTests] first second", log);
        }
    }
}
