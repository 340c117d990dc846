/*
 * Tests the quote service through one shared instance, started once per process by a lazy. Each
 * test drives that instance through public calls, the quote client's callback, or reflection into
 * private fields of the service and the core library's static symbol master. Entries one test adds
 * to that master stay for later tests, so the helper that adds them does so only once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Xunit;
using static I4Framework.Define;

namespace Tests.TCoreQuoteService
{
    /// <summary>The service as the start makes it; Feed is the quote client's OnQuoteDataSyn callback.</summary>
    public class QuoteService : global::TCoreQuoteService.TCoreQuoteService
    {
        /// <summary>
        /// Calls the protected quote callback directly, as if the quote client had delivered the
        /// data, with an empty string as its last argument.
        /// </summary>
        public void Feed(int symbolType, int dataType, object quoteData) => QuoteAPI_OnQuoteDataSyn(symbolType, dataType, quoteData, "");

        /// <summary>One per process (its client and workers are shared): created, initialized and connected once.</summary>
        public static readonly Lazy<QuoteService> Started = new Lazy<QuoteService>(() =>
        {
            // Points the paths and the service locator at the test host before the service is
            // built, so its start reads from them.
            Host.Use();
            var service = new QuoteService();
            service.Initialize();
            var ready = new ManualResetEventSlim();
            // Subscribes before the system-ready command is sent, so a readiness signal raised
            // during that send is not missed.
            service.ServiceReady += ready.Set;
            Func.SendMessage(null, MessageType.Command, null, "I4_SystemReady");
            Assert.True(ready.Wait(20000));
            return service;
        });
    }

    public class Receiver
    {
        public readonly BlockingCollection<Tuple<MessageType, object, object>> Got = new BlockingCollection<Tuple<MessageType, object, object>>();
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group) => Got.Add(Tuple.Create(MsgType, MsgData, Group));
    }

    [Collection("Prop")]
    public class QuoteServiceTests
    {
        private readonly QuoteService service;

        public QuoteServiceTests()
        {
            service = QuoteService.Started.Value;
            // Repeated for each test because Prop paths are process-wide, and other classes in the
            // Prop collection may repoint them.
            Host.Use();
        }

        [Fact]
        public void SymbolMasterLoadsFromTheCoreOnceTheSystemIsReady()
        {
            var option = (OptionSymbolInfo)service.GetSymbolInfo("TC.O.TWF.TXO.202703.P.23100");
            Assert.Equal("23100", option.Strike);
            Assert.Equal(CallPutTypeEnum.Put, option.CallPutType);
            Assert.Equal("202703", option.Month);
            Assert.Equal("TXO", option.ClassTypeInfo.Code);

            ClassTypeInfo txf = service.GetClassTypeInfo("TWF", "TXF", SymbolType.Future.ToString());
            Assert.Equal(new[] { "202703", "202706" }, txf.MonthList.OrderBy(m => m));
            Assert.Contains(service.GetAllExchangeInfos(), e => e.Code == "TWSE");
        }

        const string TwoLegOption = "TC.O2.TWF.TEO.202703.C.1000^TEO.202703.C.1100", NewFuture = "TC.F.TWF.TEF.202703";

        /// <summary>The core's symbol master lists, from now on, a two-leg option and after it a future the service has not loaded.</summary>
        private static void ListTwoLegOption()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            Type core = typeof(GarviRex.LormeLinAPIEx).Assembly.GetType("GarviRex.QuoteCore");
            var master = (Dictionary<string, Dictionary<string, string>>)core.GetField("Instruments", flags).GetValue(null);
            // Locks the core's own sync object while adding. The ContainsKey check makes a repeat
            // call from the second test add nothing.
            lock (core.GetField("sync", flags).GetValue(null))
            {
                if (master.ContainsKey(TwoLegOption)) return;
                // Each new entry copies every field of an existing future entry, then overrides
                // symbol and name and blanks hot month and underlying.
                master[TwoLegOption] = new Dictionary<string, string>(master["TC.F.TWF.TXF.202703"]) { ["Symbol"] = TwoLegOption, ["Name"] = "TEO C1000/C1100", ["HotMonth"] = "", ["Underlying"] = "" };
                master[NewFuture] = new Dictionary<string, string>(master["TC.F.TWF.TXF.202703"]) { ["Symbol"] = NewFuture, ["Name"] = "TE Futures 2027/03", ["HotMonth"] = "", ["Underlying"] = "" };
            }
        }

        [Fact]
        public void ASymbolOfAKindWithNoSymbolInfoIsNotFound()
        {
            ListTwoLegOption();
            Assert.Null(service.GetSymbolInfo(TwoLegOption));
        }

        [Fact]
        public void SymbolLookupSkipsASymbolOfAKindWithNoSymbolInfoAndKeepsTheRest()
        {
            ListTwoLegOption();
            // Both added entries match TWF.TE. Only the future is expected, so skipping the
            // two-leg entry must not drop the one after it.
            Assert.Equal(new[] { NewFuture }, service.SymbolLookup(0, 5, "TWF.TE").SymbolList.Select(s => s.Symbol));
        }

        [Fact]
        public void SymbolLookupTakesThePageFirst()
        {
            // Pages are zero-based: with four matches and size 3, page 0 holds three and page 1
            // the remaining one.
            SymbolLookupStruct first = service.SymbolLookup(0, 3, "TXO");
            SymbolLookupStruct second = service.SymbolLookup(1, 3, "TXO");

            Assert.Equal(4, first.TotalCount);
            Assert.Equal(3, first.SymbolList.Count);
            Assert.Single(second.SymbolList);
            Assert.DoesNotContain(second.SymbolList[0], first.SymbolList);
        }

        [Fact]
        public void FeedUpdatesArePublishedAsQuoteData()
        {
            var got = new BlockingCollection<QuoteData>();
            // Filtered by symbol because other updates may reach the same event; the collection
            // lets the test wait for the callback thread.
            Action<string, QuoteData> handler = (symbol, quote) => { if (symbol == "TC.F.TWF.MXF.202703") got.Add(quote); };
            service.OnQuoteData += handler;
            try
            {
                // Raw prices carry ten decimal places, so the trade is 22995 and the reference
                // 23000. The change is -5, shown with a down mark, and -5 / 23000 = -0.0217%
                // rounds to -0.02%.
                service.Feed(2, (int)GarviRex.QuoteDataType.qdtByUnitSec, new GarviRex.QuoteDataFuture
                {
                    Symbol = "TC.F.TWF.MXF.202703",
                    TradingPrice = 229950000000000,
                    ReferencePrice = 230000000000000,
                    TradeVolume = 12,
                });

                Assert.True(got.TryTake(out QuoteData quote, 10000));
                Assert.Equal("22995", quote.TradingPriceString);
                Assert.Equal("▼5", quote.ChangeString);
                Assert.Equal("-0.02%", quote.ChangePercentString);
                Assert.Equal(12, quote.TradeVolume);
            }
            finally
            {
                service.OnQuoteData -= handler;
            }
        }

        [Fact]
        public void OrderSpreadTopicIsPassedOnAsAViewCommand()
        {
            var receiver = new Receiver();
            Func.RegisterMessage(receiver, "SpreadSetting_UpdateOrderSpread");

            service.TopicPublish("SpreadSetting_UpdateOrderSpread", 1, "SP1");

            Assert.True(receiver.Got.TryTake(out var message, 10000));
            Assert.Equal(MessageType.ViewCommand, message.Item1);
            Assert.Equal("SP1", message.Item2);
            Func.UnRegisterMessage(receiver, "SpreadSetting_UpdateOrderSpread");
        }

        [Fact]
        public void PricesShowWithTheTickDigitsOfTheirSymbol()
        {
            // 230000000000000 is 23000, and long.MinValue or an empty symbol shows a dash.
            // 1175000000000 is 117.5, shown in 32nds by that symbol's tick digits.
            Assert.Equal("23000", service.TCoreConvertToDisplay("TC.F.TWF.TXF.202703", 230000000000000));
            Assert.Equal("-", service.TCoreConvertToDisplay("TC.F.TWF.TXF.202703", long.MinValue));
            Assert.Equal("-", service.TCoreConvertToDisplay("", 1));
            Assert.Equal("117 16/32", service.TCoreConvertToDisplay("TC.F.CBOT.ZB.202703", 1175000000000));
        }

        [Fact]
        public void GreeksShowScaledByTheirKind()
        {
            // 25000000 is 0.0025, times 100 gives 0.25. 25000000000 is 2.5, and divided by 100 it
            // rounds to 0.03. Kind 4 takes its value from the fourth argument.
            Assert.Equal("0.25", service.GreeksConvertToDisplay(1, 25000000, 2));       // Theta x100
            Assert.Equal("0.03", service.GreeksConvertToDisplay(2, 25000000000, 2));    // Vega /100
            Assert.Equal("2.5", service.GreeksConvertToDisplay(4, 0, 0, 25000000000));  // a dollar value
            Assert.Equal("-", service.GreeksConvertToDisplay(3, long.MinValue, 2));
            Assert.Equal("123,456,789", service.ConvertAmountString(123456789));
        }

        [Fact]
        public void ARepeatedTasPriceLimitReplyReplacesThePair()
        {
            // The fake's TASPriceLimit property is get-only, so Fake.Set hands it this dictionary
            // for the service to fill.
            var limits = new Dictionary<string, List<decimal>>();
            ((Fake)(object)ServiceLocator.Current.GetInstance<IGobalSetting>()).Set("TASPriceLimit", limits);

            service.SetUserConfig("TASPriceLimit", 2, "{\"TC.F.TWF.TXF\":\"23100,22900\"}");
            // The first reply is applied asynchronously, so the test waits for it; the second
            // reply must then replace the pair, not add to it.
            Assert.True(SpinWait.SpinUntil(() => limits.ContainsKey("TC.F.TWF.TXF"), 10000));
            service.SetUserConfig("TASPriceLimit", 2, "{\"TC.F.TWF.TXF\":\"23200,23000\"}");

            Assert.Equal(new[] { 23200m, 23000m }, limits["TC.F.TWF.TXF"]);
        }

        [Fact]
        public void AClearedPriceListIsReportedWithItsStartAndEndTime()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // Keys of the private price-list map join symbol, start and end time with commas.
            var lists = (Dictionary<string, Tuple<GarviRex.PriceByVolume, GarviRex.PriceByVolumeItem>>)typeof(global::TCoreQuoteService.TCoreQuoteService).GetField("dict_priceListData", flags).GetValue(service);
            lock (lists) lists["TC.F.TWF.CLR.202703,845,1345"] = Tuple.Create<GarviRex.PriceByVolume, GarviRex.PriceByVolumeItem>(null, null);
            var got = new List<Tuple<string, int, int, int>>();
            Action<string, int, int, int> handler = (s, a, b, c) => got.Add(Tuple.Create(s, a, b, c));
            service.OnPriceListData += handler;
            try
            {
                // The handler is removed before the assertion, so only reports raised during this
                // call count. The key is expected back split into symbol, 845 and 1345.
                typeof(global::TCoreQuoteService.TCoreQuoteService).GetMethod("ClearQuoteObj", flags).Invoke(service, new object[] { "TC.F.TWF.CLR" });
            }
            finally
            {
                service.OnPriceListData -= handler;
            }
            Assert.Equal(new[] { Tuple.Create("TC.F.TWF.CLR.202703", 845, 1345, 0) }, got);
        }
    }
}
