/*
 * Maps exchange names to ExchangesEnum values using a dictionary built once from every enum
 * member's name.
 */
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Enum
{
    /// <summary>
    /// ExchangesEnum的扩展方法
    /// </summary>
    public static class ExchangesEnumConvert
    {
        private static Dictionary<string, ExchangesEnum> Cache;
        static ExchangesEnumConvert()
        {
            Cache = new Dictionary<string, ExchangesEnum>();
            foreach (ExchangesEnum exchange in System.Enum.GetValues(typeof(ExchangesEnum)) as ExchangesEnum[])
            {
                Cache.Add(exchange.ToString(), exchange);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Unknown names give Undefined, while a null string
        /// throws from ContainsKey.
        /// </summary>
        public static ExchangesEnum GetEnum(string str)
        {
            if (!Cache.ContainsKey(str))
                return ExchangesEnum.Undefined;

            return Cache[str];
        }
    }
}
