/*
 * Loads broker definitions from an INI file under the global root into three static dictionaries
 * keyed by the bracketed section name: display name, session-key list and session-name list.
 * Constructing an instance first constructs SessionType, which fills its static allowed-type list,
 * then parses the file line by line. A section whose SessionType value is missing from a non-empty
 * allowed list is dropped from the name map. The dictionaries are static, so each construction
 * adds to or overwrites what earlier ones stored.
 */
using I4Framework;
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
namespace ReadINI
{
    public class BrokerList
    {
        public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();

        public BrokerList()
        {
            // Must run before IniToHash: the SessionType filter below reads
            // SessionType.list_sessionType, which this constructor fills.
            new SessionType();
            string filepath = Prop.AppGlobalRootPath + "BrokerList.ini";
            Trace.WriteLine("BrokerList: " + filepath);
            // With no file, the static maps keep whatever they already held.
            if (File.Exists(filepath))
            {
                this.IniToHash(filepath);
            }
        }



        private void IniToHash(string filepath)
        {
            try
            {
                string[] array = File.ReadAllLines(filepath);
                // Key lines that come before any section header are stored under this empty-string
                // broker id.
                string strBID = "";
                foreach (string value in array)
                {
                    if (value.StartsWith("[") && value.Contains("]"))
                    {
                        strBID = value.Replace("[", "").Replace("]", "").Trim();
                        // Registers the broker with an empty name, so a section with no BrokerName
                        // line still appears in dict_BrokerList.
                        dict_BrokerList[strBID] = "";
                        continue;
                    }
                    if (!value.Contains("="))
                    {
                        continue;
                    }
                    string[] array3 = value.Split('=');
                    string text = array3[0].Trim();
                    string text2 = array3[1].Trim();
                    if (text == "BrokerName")
                    {
                        dict_BrokerList[strBID] = text2;
                    }
                    if (text == "SessionKey")
                    {
                        // Blank parts of the pipe list are dropped, e.g. "A| |B|" gives ["A","B"].
                        string[] array4 = text2.Split('|');
                        List<string> list = new List<string>();
                        string[] array5 = array4;
                        foreach (string item in array5)
                        {
                            if (item.Trim() != "")
                            {
                                list.Add(item.Trim());
                            }
                        }
                        dict_BrokerSessionKey[strBID] = list;
                    }
                    if (text == "SessionName")
                    {
                        string[] array6 = text2.Split('|');
                        List<string> list2 = new List<string>();
                        string[] array7 = array6;
                         foreach (string item2 in array7)
                        {

                            if (item2.Trim() != "")
                            {
                                list2.Add(item2.Trim());
                            }
                        }
                        dict_BrokerSessionName[strBID] = list2;
                    }
                    // When the allowed list is empty no broker is removed; with allowed ["X"] and
                    // "SessionType=Y" the broker leaves dict_BrokerList, while its key and name
                    // lists stay, and a BrokerName line after this one in the same section adds it
                    // back.
                    if (text == "SessionType" && SessionType.list_sessionType.Count > 0 && !SessionType.list_sessionType.Contains(text2))
                    {
                        dict_BrokerList.Remove(strBID);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
