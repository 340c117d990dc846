/*
 * Runs the TCoreAPI utility and quote classes against a symbol master. The tests convert display
 * prices to scaled integer trade values and back, and step prices by ticks across tick tiers. They
 * also read and write INI files, look symbols up by code or name, and wait for the framework
 * message that announces a loaded symbol table.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests.TCoreAPI
{
    /// <summary>TCoreAPI's own logic, run through the quote stand-in and its symbol master (stubs/GarviRex/Data).</summary>
    public class TCoreAPITests
    {
        const string Bond = "TC.F.CBOT.ZB.202703";     // quoted in 32nds
        const string Stock = "TC.S.TWSE.2330";          // decimal, tick table by price

        [Fact]
        public void FractionalPriceConvertsBothWays()
        {
            // Trade values carry ten decimal places: 117 16/32 is 117.5, giving 1175000000000.
            // Likewise -2500000000 is -0.25, shown as "-0 8/32".
            long trade = global::TCoreAPI.Util.ConvertToTrade(Bond, "117 16/32");
            Assert.Equal(1175000000000L, trade);
            Assert.Equal("117 16/32", global::TCoreAPI.Util.ConvertToDisplay(Bond, trade));
            Assert.Equal("-0 8/32", global::TCoreAPI.Util.ConvertToDisplay(Bond, -2500000000L));
        }

        [Fact]
        public void DecimalPriceConvertsBothWaysWithTheTickOfItsTier()
        {
            // Decimal prices use the same scale, so 499.5 becomes 4995000000000. Plain display
            // drops trailing zeros, while ConvertToDisplay2 with true and 2 pads to two decimals.
            Assert.Equal(4995000000000L, global::TCoreAPI.Util.ConvertToTrade(Stock, "499.5"));
            Assert.Equal("499.5", global::TCoreAPI.Util.ConvertToDisplay(Stock, 4995000000000L));
            Assert.Equal("1050", global::TCoreAPI.Util.ConvertToDisplay(Stock, 10500000000000L));
            Assert.Equal("1050.00", global::TCoreAPI.Util.ConvertToDisplay2(Stock, 10500000000000L, true, 2));
        }

        [Fact]
        public void PriceByTickCrossesTickTiers()
        {
            // Around 500 the tick above is 1 and the tick below is 0.5. So one tick up gives 501,
            // and one and two ticks down give 499.5 and 499.
            Assert.Equal(501m, global::TCoreAPI.Util.GetPriceByTick(Stock, 500m, 1));
            Assert.Equal(499.5m, global::TCoreAPI.Util.GetPriceByTick(Stock, 500m, -1));
            Assert.Equal(499m, global::TCoreAPI.Util.GetPriceByTick(Stock, 500m, -2));
        }

        [Fact]
        public void IniRoundTrip()
        {
            // A unique temp file per run, removed in the finally block even when an assertion
            // fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            try
            {
                Assert.True(global::TCoreAPI.Util.WriteString("Watch", "List1", "TC.S.TWSE.2330", file, "utf-8"));
                global::TCoreAPI.Util.WriteString("Watch", "List2", "TC.F.TWF.TXF.202703", file, "utf-8");
                global::TCoreAPI.Util.WriteString("Other", "Size", "3", file, "utf-8");
                // Names match regardless of case, so this write replaces List1's value. The listed
                // section and key names keep their first spelling.
                global::TCoreAPI.Util.WriteString("watch", "list1", "TC.S.TWSE.2317", file, "utf-8");

                Assert.Equal("TC.S.TWSE.2317", global::TCoreAPI.Util.ReadString("Watch", "List1", "", file, "utf-8"));
                Assert.Equal(new[] { "Watch", "Other" }, global::TCoreAPI.Util.ReadSections(file));
                Assert.Equal(new[] { "List1", "List2" }, global::TCoreAPI.Util.ReadKeys("Watch", file));

                // A null value removes the key, so the read returns the default. A null key
                // removes the whole section.
                global::TCoreAPI.Util.WriteString("Watch", "List2", null, file, "utf-8");
                Assert.Equal("none", global::TCoreAPI.Util.ReadString("Watch", "List2", "none", file, "utf-8"));
                global::TCoreAPI.Util.WriteString("Watch", null, null, file, "utf-8");
                Assert.Equal(new[] { "Size=3" }, global::TCoreAPI.Util.ReadKeyValuePairs("Other", file));
                Assert.Equal(new[] { "Other" }, global::TCoreAPI.Util.ReadSections(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SymbolLookupFindsByCodeOrNameThroughTheQuoteClient()
        {
            // Connect is called before any lookup through this client.
            var api = new GarviRex.LormeLinAPIEx();
            global::TCoreAPI.Quote.Connect(api);

            // A code lookup returns comma-separated lines that start with the symbol. Util's
            // lookup matches the name regardless of case, and its second field is the name.
            var found = global::TCoreAPI.Quote.SymbolLookup(api, 0, "TXF");
            Assert.Equal(new[] { "TC.F.TWF.TXF.202703", "TC.F.TWF.TXF.202706" }, found.Select(s => s.Split(',')[0]));
            Assert.Equal("TSMC", global::TCoreAPI.Util.SymbolLookup(0, "tsmc").Single().Split(',')[1]);

            // A query of "||"-separated parts returns "4" as its first entry, followed by result
            // lines.
            var page = global::TCoreAPI.Quote.SymbolLookup(api, 0, "1||1||TXO");
            Assert.Equal("4", page[0]);
            Assert.Equal("TC.O.TWF.TXO.202703.P.23000", page[1].Split(',')[0]);

            // No match gives a single "(null)" entry, not an empty array.
            Assert.Equal(new[] { "(null)" }, global::TCoreAPI.Quote.SymbolLookup(api, 0, "NOSUCH"));
        }

        /// <summary>016's views refill the product names they got empty on this message.</summary>
        [Fact]
        public void TheLibraryClientsLoadedSymbolTableIsAnnouncedToTheParts()
        {
            var receiver = new LookupReceiver();
            // The framework delivers messages of this name to the receiver's OnFrameworkMessageEx.
            global::I4Framework.Func.RegisterMessage(receiver, "TCoreAPI_OnSymbolLookupUpdate");
            try
            {
                // The library's own client (Util's names); logging in again, the core hands it its table again.
                var core = (GarviRex.LormeLinAPIEx)typeof(global::TCoreAPI.Quote).GetProperty("Core", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                core.LoginOut();
                core.Login();
                // Waits at most 10 seconds; the receiver is unregistered in the finally block
                // either way.
                Assert.True(receiver.Announced.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                global::I4Framework.Func.UnRegisterMessage(receiver, "TCoreAPI_OnSymbolLookupUpdate");
            }
        }

        class LookupReceiver
        {
            public readonly ManualResetEventSlim Announced = new ManualResetEventSlim();

            /// <summary>
            /// Any message delivered here sets the event, whatever its type or data.
            /// </summary>
            public void OnFrameworkMessageEx(object sender, global::I4Framework.Define.MessageType type, object data, object group) => Announced.Set();
        }
    }
}
