/*
 * Describes an exchange and the categories it contains, and declares the shared base class whose
 * code, original code, name and classify-name strings default to empty rather than null.
 * ExchangeInfo keeps its categories both as a set and as a string-keyed concurrent dictionary,
 * which are filled independently. GetDisplayExchange returns Name.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains
{
    //交易所信息
    public class ExchangeInfo : ClassificationsGroupInfo
    {
        public Domains.Services.Quote.SymbolType SymbolType { get; set; }

        /// <summary>
        /// 所包含的类型（主力期货、交割期货、股票）
        /// </summary>
        public HashSet<ClassTypeInfo> ClassTypeInfoHashSet { get; } = new HashSet<ClassTypeInfo>();

        public ConcurrentDictionary<string, ClassTypeInfo> ClassTypeDictionary { get; } = new ConcurrentDictionary<string, ClassTypeInfo>();

        public string GetDisplayExchange()
        {
            return Name;
        }
    }

    /// <summary>
    /// 分类
    /// </summary>
    public class ClassificationsGroupInfo
    {
        public string ClissifyName { get; set; } = string.Empty;

        public string Code { get; set; } = string.Empty;

        public string OriCode { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;
    }
}
