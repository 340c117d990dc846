/*
 * Tests how the RTD service builds Excel RTD formula text for quote, option and position rows. The
 * service type is loaded by assembly-qualified name. It is built with a language object that
 * echoes its first key, a new early-initialize manager and null. Private methods are found by
 * name, argument count and first-argument type, because several overloads share one name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EarlyInitialize;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Culture;
using Xunit;

namespace Tests.RTDService
{
    public class RTDServiceTests
    {
        class Language : ILanguageSupport
        {
            /// <summary>
            /// Returning the key unchanged means captions are matched untranslated.
            /// </summary>
            public string GetString(params string[] keys) => keys[0];
        }

        private readonly object rtd = Activator.CreateInstance(Type.GetType("RTDService.RTDService, RTDService"),
            new Language(), new EarlyInitializeManager(), null);

        private T Call<T>(string name, params object[] args)
        {
            // Overloads are told apart only by parameter count and first parameter type. The first
            // match in reflection order wins.
            foreach (MethodInfo mi in rtd.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance))
                if (mi.Name == name && mi.GetParameters().Length == args.Length && (args.Length == 0 || mi.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])))
                    return (T)mi.Invoke(rtd, args);
            throw new MissingMethodException(name);
        }

        /// <summary>
        /// A quote formula: topic "IRTDQ", an empty server argument, then the symbol and the field.
        /// </summary>
        private static string Q(string symbol, string field) => "=RTD(\"IRTDQ\",,\"" + symbol + "\",\"" + field + "\")";

        [Fact]
        public void CaptionsAndDefaultFieldNamesMapToFields()
        {
            // Chinese captions and English field names both map to field names, and "CIV" becomes
            // "CPIV". An unknown caption yields "", so the result keeps the input's length.
            Assert.Equal(new[] { "Instrument", "Bid", "CPIV", "SymbolCode", "" },
                Call<List<string>>("GetSelectRTDColumns", new List<string> { "合约", "Bid", "CIV", "合约代码", "?" }));
        }

        [Fact]
        public void QuoteRowHasOneFormulaPerColumn()
        {
            var future = new FutureSymbolInfo { Symbol = "TC.F.X.202701" };
            // Cells are tab-separated, with one formula per requested column in the given order.
            Assert.Equal(Q("TC.F.X.202701", "SymbolCode") + "\t" + Q("TC.F.X.202701", "Bid"),
                Call<string>("GetRTD", future, 1, new List<string> { "合约代码", "Bid" }));
            var defaults = (List<string>)rtd.GetType().GetField("DefaultRTDColumns", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(rtd);
            // No default column may produce a formula with an empty field name.
            Assert.DoesNotContain(",\"\")", Call<string>("GetRTD", future, 1, defaults));
        }

        [Fact]
        public void OptionRowMirrorsCallAndPutAroundTheStrike()
        {
            var option = new OptionSymbolInfo { Symbol = "TC.O.X.202701.P.100", Strike = "100", CallPutType = CallPutTypeEnum.Put };
            // A put row yields the call's columns, the strike, then the put's columns in reverse
            // order. The call symbol comes from the put's by swapping P for C.
            Assert.Equal(string.Join("\t", Q("TC.O.X.202701.C.100", "Bid"), Q("TC.O.X.202701.C.100", "Ask"), "100",
                Q("TC.O.X.202701.P.100", "Ask"), Q("TC.O.X.202701.P.100", "Bid")),
                Call<string>("GetRTD", option, 1, new List<string> { "买价", "卖价" }));
        }

        [Fact]
        public void PositionRowUsesPositionTopicExceptForQuoteFields()
        {
            // This overload takes a symbol and an account. Account and Quantity use the Position
            // topic with both values, while a quote field such as Instrument uses the plain quote
            // formula.
            string[] cells = Call<string>("GetRTD", "S", "ACC").Split('\t');
            Assert.Equal("=RTD(\"IRTDQ\",,\"Position\",\"S\",\"ACC\",\"Account\")", cells[0]);
            Assert.Equal(Q("S", "Instrument"), cells[1]);
            Assert.Equal("=RTD(\"IRTDQ\",,\"Position\",\"S\",\"ACC\",\"Quantity\")", cells[5]);
        }

        [Fact]
        public void OnlyFutureAndWarrantOrTwoOptionsShareTitles()
        {
            // Futures shares titles with Warrant, and options share only with options. Stock with
            // Stock and Default with Future do not count as shared.
            Assert.True(Call<bool>("IsSameColumns", SymbolType.Futures, SymbolType.Warrant));
            Assert.True(Call<bool>("IsSameColumns", SymbolType.Option, new OptionSymbolInfo().SymbolType));
            Assert.False(Call<bool>("IsSameColumns", SymbolType.Default, SymbolType.Future));
            Assert.False(Call<bool>("IsSameColumns", SymbolType.Option, SymbolType.Future));
            Assert.False(Call<bool>("IsSameColumns", SymbolType.Stock, SymbolType.Stock));
        }
    }
}
