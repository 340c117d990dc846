/*
 * Maps symbols to tick-size strings from an INI file, using the same lookup rules as the
 * multiplier mapping. The constructor uses the shared-release file if present, else the common
 * config copy. IniToHash stores upper-cased "KEY=VALUE" pairs and turns a trailing ".*" into a
 * plain prefix key. GetKeyValue upper-cases the symbol, tries an exact match, then shorter dotted
 * prefixes, and returns "" when nothing matches.
 */
using I4Framework;
using System;
using System.Collections;
using System.IO;

namespace ReadINI
{
    public class TickSizeMapping
    {
        private Hashtable hash = new Hashtable();
        /// <summary>
        /// Path actually read, set in the constructor.
        /// </summary>
        public string iniFilePath = "";

        public TickSizeMapping()
        {
            string path = Prop.AppManagerPath + "TCoreRelease\\ComShared\\TickSizeMapping.ini";
            bool flag = !File.Exists(path);
            if (flag)
            {
                this.iniFilePath = Prop.CommonComPath + "Config\\TickSizeMapping.ini";
            }
            else
            {
                this.iniFilePath = path;
            }
            // A missing file is caught inside IniToHash and leaves the table empty.
            this.IniToHash(this.iniFilePath);
        }


        private void IniToHash(string filepath)
        {
            try
            {
                string[] array = File.ReadAllLines(filepath);
                foreach (string text in array)
                {
                    if (text.Contains("=") && !text.StartsWith("#"))
                    {
                        string[] array2 = text.Split('=');
                        string key = array2[0].Trim().ToUpper();
                        string keyValue = array2[1].Trim().ToUpper();
                        // E.g. "EX.AB.*=0.25" is stored as "EX.AB" -> "0.25".
                        if (key.EndsWith(".*"))
                        {
                            key = key.Remove(key.Length - 2);
                        }
                        this.hash[key] = keyValue;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetKeyValue(string symbol)
        {
            // Upper-casing runs outside the try, so a null symbol throws to the caller instead of
            // returning "".
            symbol = symbol.ToUpper();
            string result;
            try
            {
                if (symbol == "")
                {
                    result = "";
                }
                else
                {
                    if (this.hash.ContainsKey(symbol))
                    {
                        result = this.hash[symbol].ToString();
                    }
                    else
                    {
                        string[] array = symbol.Split(new char[]
                        {
                            '.'
                        });
                        // E.g. "EX.AB.2409" with only "EX.AB" stored returns that key's value on
                        // the second pass.
                        for (int i = array.Length; i > 0; i--)
                        {
                            string text = string.Join(".", array, 0, i);
                            if (this.hash.ContainsKey(text))
                            {
                                result = this.hash[text].ToString();
                                return result;
                            }
                        }
                        result = "";
                    }
                }
            }
            catch (Exception)
            {
                result = "";
            }
            return result;
        }
    }
}
