/*
 * Maps symbol prefixes to a fraction setting built from a pipe-delimited file, with lookup by
 * longest dotted prefix. The constructor uses the shared-release file if present, else the common
 * config copy, and loads each non-blank, non-comment line. Unlike the '='-based mappers, neither
 * keys nor lookup symbols are upper-cased, so matching is case-sensitive.
 */
using I4Framework;
using System;
using System.Collections;
using System.IO;
namespace ReadINI
{
    public class GlobalFrac
    {
        private Hashtable hash = new Hashtable();
        public string iniFilePath = "";
        public GlobalFrac()
        {
            string path = Prop.AppManagerPath + "TCoreRelease\\ComShared\\GlobalFrac.ini";
            bool flag = !File.Exists(path);
            if (flag)
            {
                this.iniFilePath = Prop.CommonComPath + "Config\\GlobalFrac.ini";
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
                foreach (string text2 in array)
                {
                    if (text2.Trim().Length != 0 && !text2.StartsWith("#"))
                    {
                        // Fields are positional: field 1 is the key, and fields 2 and 3 are joined
                        // with a comma, so "x|EX.AB.*|1|32" stores "EX.AB" -> "1,32". A line with
                        // fewer than four fields throws, and the outer catch ends the load with
                        // only the earlier lines kept.
                        string[] array2 = text2.Split('|');
                        string key = array2[1];
                        string value = array2[2] + "," + array2[3];
                        if (key.EndsWith(".*"))
                        {
                            key = key.Remove(key.Length - 2);
                        }
                        this.hash[key] = value;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string GetKeyValue(string symbol)
        {
            try
            {
                string result;
                if (symbol == "")
                {
                    result = "";
                }
                else
                {
                    string[] array = symbol.Split(new char[]
                    {
                        '.'
                    });
                    // No separate exact-match step is needed, because the first pass joins all
                    // parts and so tests the whole symbol.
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
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
