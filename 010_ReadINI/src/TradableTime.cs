using I4Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
namespace ReadINI
{
    /// <summary>
    /// Maps symbols to trading-time ranges, with the value split on ';'.
    /// </summary>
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
                    // The comment check uses the trimmed line, unlike the other loaders, so
                    // indented '#' lines are skipped.
                    bool flag = text.Trim().Length != 0 && !text.Trim().StartsWith("#");
                    bool flag2 = flag;
                    if (flag2)
                    {
                        // The per-line try skips a line without '=' instead of ending the whole
                        // load.
                        try
                        {
                            string[] array2 = text.Split('=');
                            // The key is upper-cased like the symbol in GetKeyValue; the value
                            // is kept as written.
                            string key = array2[0].Trim().ToUpper();
                            string value = array2[1];
                            bool flag3 = key.EndsWith(".*");
                            bool flag4 = flag3;
                            if (flag4)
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
            symbol = symbol.ToUpper();
            List<string> result;
            try
            {
                List<string> list = new List<string>();
                // An empty symbol returns an empty list. When nothing matches, the result is a
                // one-element list holding "".
                bool flag = symbol == "";
                bool flag2 = flag;
                if (flag2)
                {
                    result = list;
                }
                else
                {
                    bool flag3 = this.hash.ContainsKey(symbol);
                    bool flag4 = flag3;
                    if (flag4)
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
                        string @string = "";
                        // Longest prefix first, as in the other mappers: the first match is kept.
                        for (int i = array.Length; i > 0; i--)
                        {
                            string text = string.Join(".", array, 0, i);
                            bool flag5 = this.hash.ContainsKey(text);
                            bool flag6 = flag5;
                            if (flag6)
                            {
                                @string = this.hash[text].ToString();
                                break;
                            }
                        }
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
