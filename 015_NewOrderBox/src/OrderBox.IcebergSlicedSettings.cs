/*
 * Resolves per-symbol iceberg and sliced order settings from INI files under Prop.AppManagerPath
 * and loads the iceberg values into this order box's fields and its ratio control. Each lookup
 * first picks a section: the broker-account section when one matches, otherwise "ALL". It then
 * tries keys in a fixed order: the exact symbol, then a wildcard built from the symbol's first
 * four dot-separated parts, then a category key chosen from the symbol prefix and, for securities,
 * from Util.GetBondsType. IcebergSetting searches IcebergSetting.ini first and falls back to
 * GetDefauleIcebergSetting, which runs the same search on IcebergSetting_default.ini, while
 * GetDefauleSlicedSetting runs it on SlicedSetting_default.ini and returns only the raw string.
 * Errors are logged through Func.SystemLogger rather than thrown, apart from the steps
 * GetDefauleSlicedSetting runs before its try block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using TCoreAPI;
using I4Framework;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>

    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Returns the raw iceberg setting string for a symbol from IcebergSetting_default.ini. The
        /// result is an empty string when the file is missing, has no sections, holds no matching
        /// key, or reading fails. It writes no fields, so IcebergSetting parses the result itself.
        /// IcebergSetting passes the symbol after its own conversion, so the default file is
        /// searched with the same code as the main file.
        /// </summary>
        private string GetDefauleIcebergSetting(string brokerid, string account, string symbol)
        {
            // Built by plain concatenation, so Prop.AppManagerPath has to end with a directory
            // separator for this to name a file inside that folder.
            String iceberg_path = Prop.AppManagerPath + "IcebergSetting_default.ini";
            string iceberdstr = "";
            // Section name of the form broker-account. When both parts are empty it is just "-",
            // which the check further down treats as no account, sending the search to the "ALL"
            // section.
            string brokerid_and_account = brokerid + "-" + account;
            List<string> elementsList = symbol.Split('.').ToList();
            // Wildcard key made from the first four dot-separated parts: "TC.F.X.Y.Z" gives
            // "TC.F.X.Y.*", and a symbol with fewer than four parts gives an empty string here.
            string strProduct = elementsList.Count < 4 ? "" : elementsList[0] + "." + elementsList[1] + "." + elementsList[2] + "." + elementsList[3] + ".*";
            // With fewer than four parts, such as "A.B.C", strProduct becomes the symbol itself.
            // The wildcard step then cannot match where the exact-symbol step failed, and the
            // search falls through to the category keys.
            if(strProduct == "")
            {
                strProduct = symbol;
            }
            string f = iceberg_path;

            try
            {
                // When the default file does not exist nothing is read and the method returns an
                // empty string.
                if (File.Exists(f))
                {
                    // Resolves the path to its absolute form before it is handed to the INI
                    // helpers.
                    f = new FileInfo(f).FullName;
                    // Section names are read once and used only to decide whether a broker-account
                    // section exists.
                    string[] sections = ReadSections(f);
                    // A null section list leaves the result empty.
                    if (sections != null)
                    {
                        string[] keyinfos;
                        // Chooses between the account's own section and the shared "ALL" section;
                        // an empty broker id and account give "-" and go straight to "ALL".
                        if (brokerid_and_account != null && brokerid_and_account != "-")
                        {
                            // This is a substring test over section names, so it passes when any
                            // section contains broker-account anywhere in its name. The keys are
                            // then read from the section whose name is exactly broker-account.
                            if (sections == null || (sections.Any(s => s.Contains(brokerid_and_account))))
                            {
                                // A null key list leaves the result empty; the search is not
                                // retried under "ALL".
                                keyinfos = ReadKeys(brokerid_and_account, f);
                                if (keyinfos != null)
                                {
                                    // Key precedence is exact symbol, then the product wildcard,
                                    // then one category key, and the first test that matches
                                    // decides the branch. The presence tests use Contains on key
                                    // names, while the read uses the exact text as the key.
                                    if (keyinfos.Any(s => s.Contains(symbol)))
                                    {
                                        // A key carrying the full symbol takes priority over any
                                        // wildcard or category entry in the same section.
                                        iceberdstr = ReadValue(brokerid_and_account, symbol, f, "");
                                    }
                                    else if (keyinfos.Any(s => s.Contains(strProduct)))
                                    {
                                        // For "TC.F.X.Y.Z" this reads key "TC.F.X.Y.*", used only
                                        // when no key contains the full symbol.
                                        iceberdstr = ReadValue(brokerid_and_account, strProduct, f, "");
                                    }
                                    else if (symbol.StartsWith("TC.F")) //期貨
                                    {
                                        // Symbols starting with "TC.F" fall back to the FUTURE
                                        // key; if it is absent the result stays empty and no other
                                        // key is tried.
                                        if (keyinfos.Any(s => s.Contains("FUTURE")))
                                        {
                                            iceberdstr = ReadValue(brokerid_and_account, "FUTURE", f, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O")) //選擇權
                                    {
                                        // Same fallback for "TC.O" symbols, using the OPTION key.
                                        if (keyinfos.Any(s => s.Contains("OPTION")))
                                        {
                                            iceberdstr = ReadValue(brokerid_and_account, "OPTION", f, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S.")) //證券
                                    {
                                        keyinfos = ReadKeys(brokerid_and_account, f);
                                        // Securities are split by the string Util.GetBondsType
                                        // returns: empty selects STOCK, "0" selects BOND, "1"
                                        // selects a fixed prefix key, and any other value leaves
                                        // the result empty.
                                        string bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            // A plain stock, with an empty bond type, uses the
                                            // STOCK key only when some key name contains that
                                            // word.
                                            if (keyinfos.Any(s => s.Contains("STOCK")))
                                            {
                                                iceberdstr = ReadValue(brokerid_and_account, "STOCK", f, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keyinfos.Any(s => s.Contains("BOND")))
                                            {
                                                // Bond type "0" uses the BOND key under the same
                                                // presence test.
                                                iceberdstr = ReadValue(brokerid_and_account, "BOND", f, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            // For bond type "1" the key is picked by prefix text
                                            // inside the symbol and read without first checking
                                            // the key list; a symbol holding neither prefix gets
                                            // no value.
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                iceberdstr = ReadValue(brokerid_and_account, "TC.S.SSE.204", f, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                iceberdstr = ReadValue(brokerid_and_account, "TC.S.SZSE.131", f, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No section name contains broker-account, so the same search runs
                                // against the shared "ALL" section.
                                keyinfos = ReadKeys("ALL", f);
                                if (keyinfos != null)
                                {
                                    if (keyinfos.Any(s => s.Contains(symbol)))
                                    {
                                        iceberdstr = ReadValue("ALL", symbol, f, "");
                                    }
                                    else if (keyinfos.Any(s => s.Contains(strProduct)))
                                    {
                                        iceberdstr = ReadValue("ALL", strProduct, f, "");
                                    }
                                    else if (symbol.StartsWith("TC.F")) //期貨
                                    {
                                        // Futures fallback inside "ALL", reached only when neither
                                        // the symbol nor its wildcard appears among the key names.
                                        if (keyinfos.Any(s => s.Contains("FUTURE")))
                                        {
                                            iceberdstr = ReadValue("ALL", "FUTURE", f, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O")) //選擇權
                                    {
                                        if (keyinfos.Any(s => s.Contains("OPTION")))
                                        {
                                            iceberdstr = ReadValue("ALL", "OPTION", f, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S.")) //證券
                                    {
                                        // The bond type decides the securities key here just as in
                                        // the account branch.
                                        string bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keyinfos.Any(s => s.Contains("STOCK")))
                                            {
                                                iceberdstr = ReadValue("ALL", "STOCK", f, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keyinfos.Any(s => s.Contains("BOND")))
                                            {
                                                iceberdstr = ReadValue("ALL", "BOND", f, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                iceberdstr = ReadValue("ALL", "TC.S.SSE.204", f, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                iceberdstr = ReadValue("ALL", "TC.S.SZSE.131", f, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty broker id and account go straight to the "ALL" section with
                            // the same key order.
                            keyinfos = ReadKeys("ALL", f);
                            if (keyinfos != null)
                            {
                                if (keyinfos.Any(s => s.Contains(symbol)))
                                {
                                    iceberdstr = ReadValue("ALL", symbol, f, "");
                                }
                                else if (keyinfos.Any(s => s.Contains(strProduct)))
                                {
                                    iceberdstr = ReadValue("ALL", strProduct, f, "");
                                }
                                else if (symbol.StartsWith("TC.F")) //期貨
                                {
                                    if (keyinfos.Any(s => s.Contains("FUTURE")))
                                    {
                                        iceberdstr = ReadValue("ALL", "FUTURE", f, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O")) //選擇權
                                {
                                    if (keyinfos.Any(s => s.Contains("OPTION")))
                                    {
                                        iceberdstr = ReadValue("ALL", "OPTION", f, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S.")) //證券
                                {
                                    string bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keyinfos.Any(s => s.Contains("STOCK")))
                                        {
                                            iceberdstr = ReadValue("ALL", "STOCK", f, "");
                                        }
                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keyinfos.Any(s => s.Contains("BOND")))
                                        {
                                            iceberdstr = ReadValue("ALL", "BOND", f, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            iceberdstr = ReadValue("ALL", "TC.S.SSE.204", f, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            iceberdstr = ReadValue("ALL", "TC.S.SZSE.131", f, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; the method then returns whatever iceberdstr
                // held, normally empty.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return iceberdstr;
        }
        /// <summary>
        /// Loads the iceberg fields for the current symbol (enable flag, type, quantity and ratio),
        /// then copies the ratio into intUpDown_Variance. It searches IcebergSetting.ini with the
        /// same section and key order as the default lookup and falls back to
        /// IcebergSetting_default.ini when that yields nothing. When neither file exists the fields
        /// keep their previous values and only a warning is logged. It reads symbolType, so
        /// symbolType has to be set for this symbol before the call.
        /// </summary>
        private void IcebergSetting(string brokerid, string account, string symbol)
        {
            try
            {
                // An empty symbol returns at once and leaves all iceberg fields and the control
                // untouched.
                if (symbol == "")
                { 
                    return;
                }

                // Main settings file; the default file below is consulted only when this one
                // yields nothing or is missing.
                string iceberg_path = Prop.AppManagerPath + "IcebergSetting.ini";
                string iceberg_default_path = Prop.AppManagerPath + "IcebergSetting_default.ini";

                // For symbolType 34 the symbol is swapped for the code from ConvertSymbol. That
                // code, not the original, is used for every key lookup in both files, including
                // the wildcard built below.
                if (symbolType == 34) //是台指期貨， 把商品代號改成特別代號
                {
                    symbol = ConvertSymbol(symbol, symbolType);
                }

                // Stays empty unless a key is found; an empty value triggers the default-file
                // fallback below.
                string iceberdstr = "";
                List<string> elementsList = symbol.Split('.').ToList();
                // Built from the possibly converted symbol: "TC.F.X.Y.Z" gives "TC.F.X.Y.*". A
                // symbol with under four parts is used as is.
                string strProduct = elementsList.Count < 4 ? "" : elementsList[0] + "." + elementsList[1] + "." + elementsList[2] + "." + elementsList[3] + ".*"; 
                if (strProduct == "")
                { 
                    strProduct = symbol;
                }
                string brokerid_and_account = brokerid + "-" + account;
                // When the main file exists it is searched first, and the default file is only
                // consulted if that search finds nothing.
                if (File.Exists(iceberg_path))
                {
                    iceberg_path = new FileInfo(iceberg_path).FullName;
                    // If this returns null the search is skipped, iceberdstr stays empty and the
                    // default file is tried below.
                    string[] sections = ReadSections(iceberg_path);

                    if (sections != null)
                    {
                        string[] keyinfos;
                        if (brokerid_and_account != null && brokerid_and_account != "-" )
                        {
                            // Substring match on section names. On a hit the keys come from the
                            // exactly named broker-account section, and a miss there is not
                            // retried under "ALL" in this file.
                            if (sections == null || (sections.Any(s => s.Contains(brokerid_and_account))))
                            {
                                keyinfos = ReadKeys(brokerid_and_account, iceberg_path);
                                if (keyinfos != null)
                                {
                                    // Exact symbol first, then wildcard, then the FUTURE, OPTION,
                                    // STOCK, BOND or bond-prefix category key.
                                    if (keyinfos.Any(s => s.Contains(symbol)))
                                    {
                                        iceberdstr = ReadValue(brokerid_and_account, symbol, iceberg_path, "");
                                    }
                                    else if (keyinfos.Any(s => s.Contains(strProduct)))
                                    {
                                        // Wildcard hit, used only when no key name contains the
                                        // full symbol.
                                        iceberdstr = ReadValue(brokerid_and_account, strProduct, iceberg_path, "");
                                    }
                                    else if (symbol.StartsWith("TC.F")) //期貨
                                    {
                                        if (keyinfos.Any(s => s.Contains("FUTURE")))
                                        {
                                            iceberdstr = ReadValue(brokerid_and_account, "FUTURE", iceberg_path, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O")) //選擇權
                                    {
                                        if (keyinfos.Any(s => s.Contains("OPTION")))
                                        {
                                            iceberdstr = ReadValue(brokerid_and_account, "OPTION", iceberg_path, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S.")) //證券
                                    {
                                        // GetBondsType decides the securities category key exactly
                                        // as in the default lookup.
                                        string bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keyinfos.Any(s => s.Contains("STOCK")))
                                            {
                                                iceberdstr = ReadValue(brokerid_and_account, "STOCK", iceberg_path, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keyinfos.Any(s => s.Contains("BOND")))
                                            {
                                                iceberdstr = ReadValue(brokerid_and_account, "BOND", iceberg_path, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            // Read without a presence check; a symbol with neither
                                            // prefix leaves the result empty and so reaches the
                                            // default-file fallback.
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                iceberdstr = ReadValue(brokerid_and_account, "TC.S.SSE.204", iceberg_path, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                iceberdstr = ReadValue(brokerid_and_account, "TC.S.SZSE.131", iceberg_path, "");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No section name contains broker-account, so the main file's
                                // "ALL" section is searched instead.
                                keyinfos = ReadKeys("ALL", iceberg_path);
                                if (keyinfos != null)
                                {
                                    if (keyinfos.Any(s => s.Contains(symbol)))
                                    {
                                        iceberdstr = ReadValue("ALL", symbol, iceberg_path, "");
                                    }
                                    else if (keyinfos.Any(s => s.Contains(strProduct)))
                                    {
                                        iceberdstr = ReadValue("ALL", strProduct, iceberg_path, "");
                                    }
                                    else if (symbol.StartsWith("TC.F")) //期貨
                                    {
                                        if (keyinfos.Any(s => s.Contains("FUTURE")))
                                        {
                                            iceberdstr = ReadValue("ALL", "FUTURE", iceberg_path, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.O")) //選擇權
                                    {
                                        if (keyinfos.Any(s => s.Contains("OPTION")))
                                        {
                                            iceberdstr = ReadValue("ALL", "OPTION", iceberg_path, "");
                                        }
                                    }
                                    else if (symbol.StartsWith("TC.S.")) //證券
                                    {
                                        string bondsType = Util.GetBondsType(symbol);
                                        if (bondsType == "")
                                        {
                                            if (keyinfos.Any(s => s.Contains("STOCK")))
                                            {
                                                iceberdstr = ReadValue("ALL", "STOCK", iceberg_path, "");
                                            }
                                        }
                                        else if (bondsType == "0")
                                        {
                                            if (keyinfos.Any(s => s.Contains("BOND")))
                                            {
                                                iceberdstr = ReadValue("ALL", "BOND", iceberg_path, "");
                                            }
                                        }
                                        else if (bondsType == "1")
                                        {
                                            if (symbol.Contains("TC.S.SSE.204"))
                                            {
                                                iceberdstr = ReadValue("ALL", "TC.S.SSE.204", iceberg_path, "");
                                            }
                                            else if (symbol.Contains("TC.S.SZSE.131"))
                                            {
                                                iceberdstr = ReadValue("ALL", "TC.S.SZSE.131", iceberg_path, "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty broker id and account search only the "ALL" section of the
                            // main file.
                            keyinfos = ReadKeys("ALL", iceberg_path);
                            if (keyinfos != null)
                            {
                                if (keyinfos.Any(s => s.Contains(symbol)))
                                {
                                    iceberdstr = ReadValue("ALL", symbol, iceberg_path, "");
                                }
                                else if (keyinfos.Any(s => s.Contains(strProduct)))
                                {
                                    iceberdstr = ReadValue("ALL", strProduct, iceberg_path, "");
                                }
                                else if (symbol.StartsWith("TC.F")) //期貨
                                {
                                    if (keyinfos.Any(s => s.Contains("FUTURE")))
                                    {
                                        iceberdstr = ReadValue("ALL", "FUTURE", iceberg_path, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.O")) //選擇權
                                {
                                    if (keyinfos.Any(s => s.Contains("OPTION")))
                                    {
                                        iceberdstr = ReadValue("ALL", "OPTION", iceberg_path, "");
                                    }
                                }
                                else if (symbol.StartsWith("TC.S.")) //證券
                                {
                                    string bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keyinfos.Any(s => s.Contains("STOCK")))
                                        {
                                            iceberdstr = ReadValue("ALL", "STOCK", iceberg_path, "");
                                        }
                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keyinfos.Any(s => s.Contains("BOND")))
                                        {
                                            iceberdstr = ReadValue("ALL", "BOND", iceberg_path, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            iceberdstr = ReadValue("ALL", "TC.S.SSE.204", iceberg_path, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            iceberdstr = ReadValue("ALL", "TC.S.SZSE.131", iceberg_path, "");
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Nothing was found in the main file, so the default file is searched with the
                    // same possibly converted symbol. A symbol missing from both files ends on the
                    // built-in defaults below.
                    if (iceberdstr == "")
                    {
                        iceberdstr = GetDefauleIcebergSetting(brokerid, account, symbol);
                    }

                    if (iceberdstr != "")
                    {
                        // Parts are taken by position, and only the text after the first colon of
                        // each comma-separated part is used. For example "a:1,b:2,c:10,d:3" sets
                        // enable 1, type 2, quantity 10 and ratio 3; the names before the colons
                        // are ignored.
                        string[] iceberkeyinfos = iceberdstr.Split(',');
                        try
                        {
                            // A string with fewer than four parts updates only the leading fields;
                            // the rest keep whatever values they held before this call.
                            if (iceberkeyinfos.Length >= 1)
                            {
                                // A part with no colon makes Split(':')[1] throw, and a
                                // non-integer value makes Convert.ToInt32 throw. Either ends the
                                // parsing there, so fields before the bad part take their new
                                // values and later fields keep their old ones.
                                now_iceberg_enable = Convert.ToInt32(iceberkeyinfos[0].Split(':')[1]);
                            }
                            if (iceberkeyinfos.Length >= 2)
                            {
                                now_iceberg_type = Convert.ToInt32(iceberkeyinfos[1].Split(':')[1]);
                            }
                            if (iceberkeyinfos.Length >= 3)
                            {
                                now_iceberg_qty = Convert.ToInt32(iceberkeyinfos[2].Split(':')[1]);
                            }
                            if (iceberkeyinfos.Length >= 4)
                            {
                                // The ratio is the fourth part and the one value copied to
                                // intUpDown_Variance after parsing.
                                now_iceberg_ratio = Convert.ToInt32(iceberkeyinfos[3].Split(':')[1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Parse errors are logged without resetting the fields, and the ratio
                            // is still pushed to the control below.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        // Built-in defaults when no setting is found in either file: disabled,
                        // type 0, quantity 1 and ratio 1.
                        now_iceberg_enable = 0;
                        now_iceberg_type = 0;
                        now_iceberg_qty = 1;
                        now_iceberg_ratio = 1;
                    }

                    // This branch ends by showing the ratio in the control, whether it came from a
                    // file, the built-in defaults or an earlier call after a parse error.
                    intUpDown_Variance.Value = now_iceberg_ratio;
                }
                else if (File.Exists(iceberg_default_path))
                {
                    // Uses the possibly converted symbol; the parsing and defaults that follow
                    // match the main-file branch.
                    iceberdstr = GetDefauleIcebergSetting(brokerid, account, symbol);
                    if (iceberdstr != "")
                    {
                        string[] iceberkeyinfos = iceberdstr.Split(',');
                        try
                        {
                            if (iceberkeyinfos.Length >= 1)
                            {
                                now_iceberg_enable = Convert.ToInt32(iceberkeyinfos[0].Split(':')[1]);
                            }
                            if (iceberkeyinfos.Length >= 2)
                            {
                                now_iceberg_type = Convert.ToInt32(iceberkeyinfos[1].Split(':')[1]);
                            }
                            if (iceberkeyinfos.Length >= 3)
                            {
                                now_iceberg_qty = Convert.ToInt32(iceberkeyinfos[2].Split(':')[1]);
                            }
                            if (iceberkeyinfos.Length >= 4)
                            {
                                now_iceberg_ratio = Convert.ToInt32(iceberkeyinfos[3].Split(':')[1]);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    else
                    {
                        // Same built-in defaults: disabled, type 0, quantity 1, ratio 1.
                        now_iceberg_enable = 0;
                        now_iceberg_type = 0;
                        now_iceberg_qty = 1;
                        now_iceberg_ratio = 1;
                    }

                    // The ratio is shown in the control at the end of this branch too.
                    intUpDown_Variance.Value = now_iceberg_ratio;
                }
                else
                {
                    // With neither file present the fields and the control are left unchanged and
                    // only a warning is written.
                    Func.SystemLogger(Define.LogStatus.WARNING, this, "[IcebergSetting] FileNotExist");
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and swallowed, including errors from ReadSections,
                // ReadKeys or ReadValue on the main file. The fields are left as they were at the
                // point of failure.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the raw sliced setting string for a symbol from SlicedSetting_default.ini, using
        /// the same section choice and key order as the iceberg lookups. It writes no fields, so
        /// parsing is up to its caller. It does not convert the symbol, so a caller needing the
        /// converted code must pass it in.
        /// </summary>
        private string GetDefauleSlicedSetting(string brokerid, string account, string symbol)
        {
            string defaultSettingFilePath = Prop.AppManagerPath + "SlicedSetting_default.ini";
            string path = defaultSettingFilePath;
            // The path is resolved and its sections read before the try block and before any
            // existence check. An exception from FileInfo or ReadSections therefore reaches the
            // caller instead of being logged.
            path = new FileInfo(path).FullName;
            string[] sections = ReadSections(path);
            string[] keyinfos;

            // The result stays empty unless a lookup below finds a key.
            string slicedstr = "";
            List<string> elementsList = symbol.Split('.').ToList();
            // Same wildcard rule: "TC.O.X.Y.Z" gives "TC.O.X.Y.*", and a symbol with fewer than
            // four parts is used as is.
            string strProduct = elementsList.Count < 4 ? "" : elementsList[0] + "." + elementsList[1] + "." + elementsList[2] + "." + elementsList[3] + ".*";
            if (strProduct == "")
            {
                strProduct = symbol;
            }
            // Both parts empty give "-", which the check below routes to the "ALL" section.
            string brokerid_and_account = brokerid + "-" + account;

            try
            {
                // Nothing is looked up unless sections were read and the file exists; otherwise an
                // empty string is returned.
                if (sections != null && File.Exists(defaultSettingFilePath))
                {
                    if (brokerid_and_account != null && brokerid_and_account != "-")
                    {
                        // Substring match on section names, then keys from the exactly named
                        // broker-account section. A miss in that section returns empty and is not
                        // retried under "ALL".
                        if (sections.Any(s => s.Contains(brokerid_and_account)))
                        {
                            keyinfos = ReadKeys(brokerid_and_account, path);
                            if (keyinfos != null)
                            {
                                // Exact symbol, then wildcard, then the category key; the first
                                // matching test decides.
                                if (keyinfos.Any(s => s.Contains(symbol)))
                                {
                                    slicedstr = ReadValue(brokerid_and_account, symbol, path, "");
                                }
                                else if (keyinfos.Any(s => s.Contains(strProduct)))
                                {
                                    // Wildcard key such as "TC.O.X.Y.*", used when no key name
                                    // contains the full symbol.
                                    slicedstr = ReadValue(brokerid_and_account, strProduct, path, "");
                                }
                                else if (symbol.StartsWith("TC.F")) //期貨
                                {
                                    if (keyinfos.Any(s => s.Contains("FUTURE")))
                                    {
                                        // Futures with no exact or wildcard key use FUTURE; if it
                                        // is absent, the result stays empty.
                                        slicedstr = ReadValue(brokerid_and_account, "FUTURE", path, "");
                                    }

                                }
                                else if (symbol.StartsWith("TC.O")) //選擇權
                                {
                                    if (keyinfos.Any(s => s.Contains("OPTION")))
                                    {
                                        slicedstr = ReadValue(brokerid_and_account, "OPTION", path, "");
                                    }

                                }
                                else if (symbol.StartsWith("TC.S.")) //證券
                                {
                                    // Securities category: an empty bond type means STOCK, "0"
                                    // means BOND, and "1" picks a prefix key.
                                    string bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keyinfos.Any(s => s.Contains("STOCK")))
                                        {
                                            slicedstr = ReadValue(brokerid_and_account, "STOCK", path, "");
                                        }

                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keyinfos.Any(s => s.Contains("BOND")))
                                        {
                                            slicedstr = ReadValue(brokerid_and_account, "BOND", path, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        // Read without checking the key list; other symbols of
                                        // this bond type get no value.
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            slicedstr = ReadValue(brokerid_and_account, "TC.S.SSE.204", path, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            slicedstr = ReadValue(brokerid_and_account, "TC.S.SZSE.131", path, "");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No section name contains broker-account, so the shared "ALL" section
                            // is searched.
                            keyinfos = ReadKeys("ALL", path);
                            if (keyinfos != null)
                            {
                                if (keyinfos.Any(s => s.Contains(symbol)))
                                {
                                    slicedstr = ReadValue("ALL", symbol, path, "");
                                }
                                else if (keyinfos.Any(s => s.Contains(strProduct)))
                                {
                                    slicedstr = ReadValue("ALL", strProduct, path, "");
                                }
                                else if (symbol.StartsWith("TC.F")) //期貨
                                {
                                    if (keyinfos.Any(s => s.Contains("FUTURE")))
                                    {
                                        slicedstr = ReadValue("ALL", "FUTURE", path, "");
                                    }

                                }
                                else if (symbol.StartsWith("TC.O")) //選擇權
                                {
                                    if (keyinfos.Any(s => s.Contains("OPTION")))
                                    {
                                        slicedstr = ReadValue("ALL", "OPTION", path, "");
                                    }

                                }
                                else if (symbol.StartsWith("TC.S.")) //證券
                                {
                                    string bondsType = Util.GetBondsType(symbol);
                                    if (bondsType == "")
                                    {
                                        if (keyinfos.Any(s => s.Contains("STOCK")))
                                        {
                                            slicedstr = ReadValue("ALL", "STOCK", path, "");
                                        }

                                    }
                                    else if (bondsType == "0")
                                    {
                                        if (keyinfos.Any(s => s.Contains("BOND")))
                                        {
                                            slicedstr = ReadValue("ALL", "BOND", path, "");
                                        }
                                    }
                                    else if (bondsType == "1")
                                    {
                                        if (symbol.Contains("TC.S.SSE.204"))
                                        {
                                            slicedstr = ReadValue("ALL", "TC.S.SSE.204", path, "");
                                        }
                                        else if (symbol.Contains("TC.S.SZSE.131"))
                                        {
                                            slicedstr = ReadValue("ALL", "TC.S.SZSE.131", path, "");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty broker id and account use the "ALL" section directly.
                        keyinfos = ReadKeys("ALL", path);
                        if (keyinfos != null)
                        {
                            if (keyinfos.Any(s => s.Contains(symbol)))
                            {
                                slicedstr = ReadValue("ALL", symbol, path, "");
                            }
                            else if (keyinfos.Any(s => s.Contains(strProduct)))
                            {
                                slicedstr = ReadValue("ALL", strProduct, path, "");
                            }
                            else if (symbol.StartsWith("TC.F")) //期貨
                            {
                                if (keyinfos.Any(s => s.Contains("FUTURE")))
                                {
                                    slicedstr = ReadValue("ALL", "FUTURE", path, "");
                                }

                            }
                            else if (symbol.StartsWith("TC.O")) //選擇權
                            {
                                if (keyinfos.Any(s => s.Contains("OPTION")))
                                {
                                    slicedstr = ReadValue("ALL", "OPTION", path, "");
                                }

                            }
                            else if (symbol.StartsWith("TC.S.")) //證券
                            {
                                string bondsType = Util.GetBondsType(symbol);
                                if (bondsType == "")
                                {
                                    if (keyinfos.Any(s => s.Contains("STOCK")))
                                    {
                                        slicedstr = ReadValue("ALL", "STOCK", path, "");
                                    }

                                }
                                else if (bondsType == "0")
                                {
                                    if (keyinfos.Any(s => s.Contains("BOND")))
                                    {
                                        slicedstr = ReadValue("ALL", "BOND", path, "");
                                    }
                                }
                                else if (bondsType == "1")
                                {
                                    if (symbol.Contains("TC.S.SSE.204"))
                                    {
                                        slicedstr = ReadValue("ALL", "TC.S.SSE.204", path, "");
                                    }
                                    else if (symbol.Contains("TC.S.SZSE.131"))
                                    {
                                        slicedstr = ReadValue("ALL", "TC.S.SZSE.131", path, "");
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors inside the try block are logged and swallowed, leaving slicedstr as it
                // was.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


            // Empty when nothing matched or an error was logged.
            return slicedstr;
        }

    }
}
