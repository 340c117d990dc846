/*
 * Tests for the greeks service module, loaded through the Prism container in the same way the host
 * loads it. Started builds the module once for all tests. It registers and initialises the module,
 * edits a spread before the I4_SystemReady message, sends that message, and then waits until the
 * core removes the queued spread. This shows an edit made before the connect still reaches the
 * core. The tests then add and remove a spread directly, and run the position analyser over price
 * gaps with a valid price and with no underlying price.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using I4Framework;
using LormeLinAdvAPILib;
using Prism.Ioc;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Tests.TCoreQuoteService;
using Xunit;
using static I4Framework.Define;

namespace Tests.TCoreGreeksService
{
    [Collection("Prop")]
    public class GreeksServiceTests
    {
        const string Call = "TC.O.TWF.TXO.202703.C.23000";

        /// <summary>The module as the Prism host loads it; a spread edited before the connect waits for it.</summary>
        static readonly Lazy<IGreeksService> Started = new Lazy<IGreeksService>(() =>
        {
            Host.Use();
            var module = new global::TCoreGreeksService.TCoreGreeksServiceModule();
            module.RegisterTypes(Host.Container);
            module.OnInitialized(Host.Container);
            IGreeksService service = Host.Container.Resolve<IGreeksService>();
            service.EditSpread(new SpreadSetting { Symbol = "SP.QUEUED", SymbolA = Call, RatioA = 1 });
            Func.SendMessage(null, MessageType.Command, null, "I4_SystemReady");
            // The core's RemoveSpread returns 0 once it holds the spread. The spin gives the
            // queued edit up to 10 s to arrive.
            Assert.True(SpinWait.SpinUntil(() => new QuoteAdvAPI().RemoveSpread("SP.QUEUED") == 0, 10000));
            Thread.Sleep(500);
            return service;
        });

        public GreeksServiceTests()
        {
            Host.Use();
        }

        [Fact]
        public void SpreadsReachTheCoreAndLeaveIt()
        {
            IGreeksService service = Started.Value;
            // After the service removes the spread, a direct removal from the core returns -1
            // because it is already gone.
            service.EditSpread(new SpreadSetting { Symbol = "SP.DIRECT", SymbolA = Call, RatioA = 1 });
            service.RemoveSpread("SP.DIRECT");
            Assert.Equal(-1, new QuoteAdvAPI().RemoveSpread("SP.DIRECT"));
        }

        [Fact]
        public async Task PositionAnalysisGivesEachGapItsOwnFigures()
        {
            // With 23000 as the underlying price, 2 gaps each side and 1 as the step, the expected
            // prices move 1% of 23000 per gap: +1 gives 23230 and -2 gives 22540.
            IGreeksDataProvider provider = Started.Value.GetGreeksDataProvider(23000m, DateTime.UtcNow.ToString("yyyyMMdd"),
                DateTime.UtcNow.AddDays(7).ToString("yyyyMMdd"), 2, 1m, 0m, 20);
            provider.AddSymbol(Call);
            var analysis = Task.Run(() => provider.GetGreeksAndPnlAsync());
            // Assert.Same fails if the 10 s delay finishes first, so a hung analysis fails the
            // test instead of blocking it.
            Assert.Same(analysis, await Task.WhenAny(analysis, Task.Delay(10000)));
            provider.Dispose();

            Dictionary<decimal, PositionAnalyzerData> gaps = (await analysis)[Call];
            Assert.Equal(new[] { -2m, -1m, 0m, 1m, 2m }, gaps.Keys.OrderBy(k => k));
            Assert.Equal(23230m, Math.Round(gaps[1m].UnderlyingPrice, 4));
            Assert.Equal(22540m, Math.Round(gaps[-2m].UnderlyingPrice, 4));
            // For the call, delta rises with the gap's price, and PnL at +1 is above PnL at -1.
            Assert.True(gaps[1m].Delta > gaps[0m].Delta && gaps[0m].Delta > gaps[-1m].Delta);
            Assert.True(gaps[1m].CurrentPNL > gaps[-1m].CurrentPNL);
            // Five distinct vanna values show that each gap is computed on its own rather than
            // copied.
            Assert.Equal(5, gaps.Values.Select(g => g.Vanna).Distinct().Count());
        }

        [Fact]
        public async Task PositionAnalysisEndsWhenASymbolHasNoUnderlyingPrice()
        {
            // An underlying price of 0 with a future symbol: the analysis must still finish and
            // return an empty map for that symbol.
            IGreeksDataProvider provider = Started.Value.GetGreeksDataProvider(0m, DateTime.UtcNow.ToString("yyyyMMdd"),
                DateTime.UtcNow.AddDays(7).ToString("yyyyMMdd"), 2, 1m, 0m, 20);
            provider.AddSymbol("TC.F.TWF.TXF.202703");
            var analysis = Task.Run(() => provider.GetGreeksAndPnlAsync());
            Assert.Same(analysis, await Task.WhenAny(analysis, Task.Delay(10000)));
            provider.Dispose();

            Assert.Empty((await analysis)["TC.F.TWF.TXF.202703"]);
        }
    }
}
