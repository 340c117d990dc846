/*
 * Maps a culture name to the Chinese script to use.
 */
using System;

namespace Puzzle.Predefine.Enum
{
    /// <summary>
    /// LanguageTypeEnum的扩展方法
    /// </summary>
    public static class LanguageTypeEnumConvert
    {
        /// <summary>
        /// Only the five listed Traditional names, such as "zh-HK", give Traditional. Every other
        /// value, including null, empty and non-Chinese cultures, falls to Simplified.
        /// </summary>
        public static LanguageTypeEnum GetEnum(string str)
        {
            switch (str)
            {
                case "zh-CHT":
                case "zh-TW":
                case "zh-HK":
                case "zh-Hant":
                case "zh-MO":
                    return LanguageTypeEnum.Traditional;
                case "zh-CHS":
                case "zh-CN":
                case "zh-Hans":
                case "zh-SG":
                default:
                    return LanguageTypeEnum.Simplified;
            }
        }
    }
}
