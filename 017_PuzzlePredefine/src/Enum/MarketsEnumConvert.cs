/*
 * Converts market letters to MarketsEnum flags, and splits combined flags back into a set through
 * Utility.SplitEnum.
 */
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Enum
{
    /// <summary>
    /// MarketsEnum的扩展方法
    /// </summary>
    public static class MarketsEnumConvert
    {
        public static HashSet<MarketsEnum> Split(MarketsEnum marketsEnums)
        {
            return Utility.SplitEnum<MarketsEnum>(marketsEnums);
        }


        /// <summary>
        /// Combines each character's flag with bitwise OR; for example, "SO" gives Stock | Option.
        /// Unrecognised letters contribute Undefined, and letter case is ignored.
        /// </summary>
        public static MarketsEnum GetEnum(string str)
        {
            MarketsEnum market = MarketsEnum.Undefined;
            foreach (char c in str)
            {
                market |= GetEnum(c);
            }

            return market;
        }

        /// <summary>
        /// Maps single letters case-insensitively: S to stock, F to futures and O to option.
        /// </summary>
        public static MarketsEnum GetEnum(char c)
        {
            switch (c)
            {
                case 'S':
                case 's':
                    return MarketsEnum.Stock;
                case 'F':
                case 'f':
                    return MarketsEnum.Futures;
                case 'O':
                case 'o':
                    return MarketsEnum.Option;
                default:
                    return MarketsEnum.Undefined;
            }
        }
    }
}
