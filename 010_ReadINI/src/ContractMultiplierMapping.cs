/*
 * Maps contract symbols to multiplier strings read from an INI file, with lookup by longest dotted
 * prefix. The constructor picks the shared-release copy if it exists, else a copy under the common
 * config folder, and loads "KEY=VALUE" lines into a Hashtable with both sides upper-cased.
 * GetKeyValue upper-cases the symbol and tries it whole, then drops trailing dot-separated parts
 * until a stored key matches.
 */
using I4Framework;
using System;
using System.Collections;
using System.IO;
namespace ReadINI
{
    public class ContractMultiplierMapping
    {
        private Hashtable hash = new Hashtable();

        /// <summary>
        /// Path the table was loaded from, chosen by the constructor.
        /// </summary>
        public string iniFilePath = "";

        public ContractMultiplierMapping()
        {
            string path = Prop.AppManagerPath + "TCoreRelease\\ComShared\\ContractMultiplierMapping.ini";
            bool flag = !File.Exists(path);
            if (flag)
            {
                this.iniFilePath = Prop.CommonComPath + "Config\\ContractMultiplierMapping.ini";
            }
            else
            {
                this.iniFilePath = path;
            }
            // If neither file exists, ReadAllLines throws inside IniToHash, the exception is
            // caught, and the table stays empty, so every lookup returns "".
            this.IniToHash(this.iniFilePath);
        }



        private void IniToHash(string filepath)
        {
            try
            {
                string[] array = File.ReadAllLines(filepath);
                foreach (string text in array)
                {
                    // Only lines with an '=' and no leading '#' are stored as entries.
                    if (text.Contains("=") && !text.StartsWith("#"))
                    {
                        string[] array2 = text.Split('=');
                        string key = array2[0].Trim().ToUpper();
                        string keyValue = array2[1].Trim().ToUpper();

                        // A trailing ".*" is stripped so a wildcard key becomes a prefix key:
                        // "EX.AB.*" is stored as "EX.AB" and then matches every symbol under it
                        // through the prefix loop in GetKeyValue.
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

        /// <summary>
        /// Returns "" when nothing matches. The symbol is upper-cased like the stored keys.
        /// </summary>
        public string GetKeyValue(string symbol)
        {
            string result;
            try
            {
                // A null symbol throws here, and the catch returns "".
                symbol = symbol.ToUpper();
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
                        string[] array = symbol.Split(new char[]{'.'});
                        // Tries prefixes from longest to shortest, e.g. "EX.AB.2409" checks
                        // "EX.AB.2409", then "EX.AB", then "EX"; the first hit wins.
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
