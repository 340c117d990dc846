/*
 * Reads the common GlobalSetting INI into two Hashtables, one for each recognised section, and
 * answers lookups by section name and symbol. Parsing is a small state machine: the [GlobalOrder]
 * and [GlobalFuture] header lines switch the target table, and "KEY=VALUE" lines are stored
 * upper-cased in whichever table is active, with a trailing ".*" stripped from keys. GetKeyValue
 * upper-cases the symbol and walks its dotted prefixes from longest to shortest in the chosen
 * table. Any other section name yields "".
 */
using I4Framework;
using System;
using System.Collections;
using System.IO;
namespace ReadINI
{
    public class GlobalSetting
    {
        /// <summary>
        /// Entries from the [GlobalOrder] section, keyed by upper-cased symbol prefix.
        /// </summary>
        private Hashtable hash_GlobalOrder = new Hashtable();
        /// <summary>
        /// Entries from the [GlobalFuture] section, with the same key form.
        /// </summary>
        private Hashtable hash_GlobalFuture = new Hashtable();
        public GlobalSetting()
        {
            string text = Prop.CommonComPath + "Config\\GlobalSetting.ini";
            // There is no fallback path: if the file is missing, the load throws inside IniToHash,
            // the exception is caught, and both tables stay empty.
            this.IniToHash(text);
        }
        private void IniToHash(string filepath)
        {
            try
            {
                string[] array = File.ReadAllLines(filepath);
                // 0 means before any known section, where lines are ignored; 1 means GlobalOrder;
                // 2 means GlobalFuture.
                int num = 0;
                foreach (string text in array)
                {
                    // The header must match exactly, so a header with trailing spaces or different
                    // case does not switch the state.
                    if (text == "[GlobalOrder]")
                    {
                        num = 1;
                    }
                    else
                    {
                        // Any other header is not a switch: it has no '=', so it is skipped, and
                        // the lines after it still go into the table that was active before it.
                        if (text == "[GlobalFuture]")
                        {
                            num = 2;
                        }
                        else
                        {
                            if (num == 1)
                            {
                                if (text.Contains("=") && !text.StartsWith("#"))
                                {
                                    string[] array2 = text.Split('=');
                                    string key = array2[0].Trim().ToUpper();
                                    string value = array2[1].Trim().ToUpper();
                                    // "EX.AB.*" is stored as "EX.AB", so it matches any symbol
                                    // under that prefix.
                                    if (key.EndsWith(".*"))
                                    {
                                        key = key.Remove(key.Length - 2);
                                    }
                                    this.hash_GlobalOrder[key] = value;
                                }
                            }
                            else
                            {
                                if (num == 2)
                                {
                                    if (text.Contains("=") && !text.StartsWith("#"))
                                    {
                                        string[] array2 = text.Split('=');
                                        string key2 = array2[0].Trim().ToUpper();
                                        string value2 = array2[1].Trim().ToUpper();
                                        if (key2.EndsWith(".*"))
                                        {
                                            key2 = key2.Remove(key2.Length - 2);
                                        }
                                        this.hash_GlobalFuture[key2] = value2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public string GetKeyValue(string section, string symbol)
        {
            try
            {
                // A null symbol throws here, and the outer catch returns "".
                symbol = symbol.ToUpper();
                string result;
                if (symbol == "")
                {
                    result = "";
                }
                else
                {
                    // The section name is compared case-sensitively and is not upper-cased, unlike
                    // the symbol.
                    if (section == "GlobalOrder")
                    {
                        string[] array = symbol.Split('.');
                        // E.g. "EX.AB.2409" tries "EX.AB.2409", then "EX.AB", then "EX".
                        for (int i = array.Length; i > 0; i--)
                        {
                            string text = string.Join(".", array, 0, i);
                            if (this.hash_GlobalOrder.ContainsKey(text))
                            {
                                return this.hash_GlobalOrder[text].ToString();
                            }
                        }
                        result = "";
                    }
                    else
                    {
                        if (section == "GlobalFuture")
                        {
                            // This exact-match check gives the same result as the first pass of
                            // the loop below.
                            if (this.hash_GlobalFuture.ContainsKey(symbol))
                            {
                                result = this.hash_GlobalFuture[symbol].ToString();
                            }
                            else
                            {
                                string[] array2 = symbol.Split('.');
                                for (int j = array2.Length; j > 0; j--)
                                {
                                    string text2 = string.Join(".", array2, 0, j);
                                    if (this.hash_GlobalFuture.ContainsKey(text2))
                                    {
                                        return this.hash_GlobalFuture[text2].ToString();
                                    }
                                }
                                result = "";
                            }
                        }
                        else
                        {
                            result = "";
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
