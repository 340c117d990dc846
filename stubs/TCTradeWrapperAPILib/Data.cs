// Stand-in for the trade COM client's data objects (TCTradeWrapperAPILib): the named-item
// accessors, accounts, report lists and the objects the core leaves empty here.
using System;
using System.Collections.Generic;

namespace TCTradeWrapperAPILib
{
    /// <summary>Base of the records: named items, falling back to the property of that name.</summary>
    public class ADIData
    {
        internal readonly Dictionary<string, string> Items = new Dictionary<string, string>();

        public string GetItemData(string key)
        {
            if (Items.TryGetValue(key, out string value)) return value;
            return GetType().GetProperty(key)?.GetValue(this)?.ToString() ?? "";
        }

        internal long ItemLong(string key) => long.TryParse(GetItemData(key), out long v) ? v : 0;
    }

    public partial class adiAccountItem
    {
        public string GetStringItem(string key) => GetItemData(key);
    }

    /// <summary>An account; the simulated broker has no account groups, so it has no sub-accounts.</summary>
    public class ADIAccount : adiAccountItem
    {
        public int GetSubAccountCount() => 0;
        public string GetSubAccountData(int index) => "";
    }

    public partial class ADIPosition
    {
        public long GetItemVal(string key) => ItemLong(key);
    }

    public partial class RPTExecutionReport
    {
        internal readonly List<string> FillIDs = new List<string>();
        public string GetFilledOrderReportID(int index) => index >= 0 && index < FillIDs.Count ? FillIDs[index] : "";
    }

    public partial class RptSpreadOrder
    {
        public long GetItemValue(string key) => ItemLong(key);
        public string GetItemString(string key) => GetItemData(key);
    }

    /// <summary>Exercise status record: one exercise of a long option holding (TradeCore.Exercise).</summary>
    public class ADIExerciseStatus : ADIData { }

    /// <summary>Combination order record; the simulated core holds no combinations.</summary>
    public class adiCombinationOrderItem : ADIData { }

    /// <summary>Position Greeks tracker; the simulated core computes no Greeks, so it holds no data.</summary>
    public class adiPositionTracker
    {
        public string GetSubKeys(string key) => "";
    }

    /// <summary>A list of report ids (GetReportData 3, 4, 5).</summary>
    public class RPTReports
    {
        internal readonly List<string> IDs = new List<string>();
        public int Count => IDs.Count;
        public string GetReportID(int index) => index >= 0 && index < IDs.Count ? IDs[index] : "";
    }

    /// <summary>Group order kinds (NOP GroupType).</summary>
    public static class TCEnumOrder
    {
        public enum GroupType { OTO = 3, OTOCO = 4 }
    }
}

namespace TCTradeWrapperAPILib
{
    public partial class NOPFutOpt
    {
        /// <summary>Extra order strings for the broker; the simulated core books the order without them.</summary>
        public void SetExtraStr(string key, string value) { }
    }
}
