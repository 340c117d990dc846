/*
 * Maps symbols to lists of tradable-time strings from a text file of "KEY=VALUE" lines, where each
 * value holds ';'-separated entries. The constructor uses the shared-release file if present, else
 * the common config copy. Keys are upper-cased, and a trailing ".*" becomes a prefix key.
 * GetKeyValue upper-cases the symbol, finds an exact or longest-prefix key, and splits that key's
 * value on ';'.
 */
using I4Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
namespace ReadINI
{
    public class TradableTime
    {
        private Hashtable hash = new Hashtable();
        public string iniFilePath = "";

        public TradableTime()
        {
            string path = Prop.AppManagerPath + "TCoreRelease\\ComShared\\TradableTime.txt";
            bool flag = !File.Exists(path);
            if (flag)
            {
                this.iniFilePath = Prop.CommonComPath + "Config\\TradableTime.txt";
            }
            else
            {
                this.iniFilePath = path;
            }
            this.IniToHash(this.iniFilePath);
        }


        private void IniToHash(string filepath)
        {
            try
            {
                string[] array = File.ReadAllLines(filepath);
                foreach (string text in array)
                {
                    // Unlike the other mappers, a '#' after leading whitespace still marks a
                    // comment here.
                    if (text.Trim().Length != 0 && !text.Trim().StartsWith("#"))
                    {
                        // A line that fails to parse, such as one with no '=', is skipped on its
                        // own and does not stop the rest of the load.
                        try
                        {
                            string[] array2 = text.Split('=');
                            // The key is upper-cased like the symbol in GetKeyValue; the value
                            // is kept as written.
                            string key = array2[0].Trim().ToUpper();
                            // Values are not trimmed, so spaces around them stay in the split
                            // entries.
                            string value = array2[1];
                            if (key.EndsWith(".*"))
                            {
                                key = key.Remove(key.Length - 2);
                            }
                            this.hash[key] = value;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public List<string> GetKeyValue(string symbol)
        {
            // This runs outside the try, so a null symbol throws to the caller.
            symbol = symbol.ToUpper();
            List<string> result;
            try
            {
                // An empty symbol returns this empty list.
                List<string> list = new List<string>();
                if (symbol == "")
                {
                    result = list;
                }
                else
                {
                    if (this.hash.ContainsKey(symbol))
                    {
                        list = new List<string>(this.hash[symbol].ToString().Split(new char[]
                        {
                            ';'
                        }));
                    }
                    else
                    {
                        string[] array = symbol.Split(new char[]
                        {
                            '.'
                        });
                        // Stays "" when no prefix matches; splitting "" gives one empty string, so
                        // a miss returns [""] rather than an empty list.
                        string @string = "";
                        // Longest prefix first, as in the other mappers: the first match is kept.
                        for (int i = array.Length; i > 0; i--)
                        {
                            string text = string.Join(".", array, 0, i);
                            if (this.hash.ContainsKey(text))
                            {
                                @string = this.hash[text].ToString();
                                break;
                            }
                        }
                        // E.g. a stored value "A;B" gives ["A","B"].
                        list = new List<string>(@string.Split(new char[]
                        {
                            ';'
                        }));
                    }
                    result = list;
                }
            }
            catch (Exception)
            {
                result = new List<string>();
            }
            return result;
        }
    }
}
