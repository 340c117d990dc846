/*
 * IGreeksService builds an IGreeksDataProvider from a target price, two date strings, a count, an
 * interval, an IV change and an IV. The provider takes symbols through AddSymbol, exposes those
 * inputs as read-only properties, and is IDisposable.
 */
using Puzzle.Predefine.Domains;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// Object for data calculation and service provider.
    /// </summary>
    public interface IGreeksDataProvider : IDisposable
    {
        /// <summary>
        /// Returns a Dictionary directly, not a Task; string keys map to inner dictionaries keyed
        /// by decimal.
        /// </summary>
        Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> GetGreeksAndPnlAsync();
        void AddSymbol(string strSymbol);
        void Clear();
        string CurrentDate { get; }
        string EndDate { get; }
        int Count { get; }
        decimal ChgIV { get; }
        decimal TargetPrice { get; }
        decimal Interval { get; }
        double IV { get; }
    }

    public interface IGreeksService
    {
        void InitializeVolatility();
        void SetCustomGreekSetting(object jobj);
        void EditSpread(SpreadSetting obj);
        void RemoveSpread(string Symbol);
        IGreeksDataProvider GetGreeksDataProvider(decimal dTargetPrice, string strCurrentDate, string strEndDate, int iCount,
            decimal dInterval, decimal dChgIV, double dIV);
    }
}
