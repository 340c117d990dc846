/*
 * Reads a second broker INI file into four static dictionaries keyed by section name: display
 * name, session-key list, session-name list and raw session type. Unlike BrokerList, it removes no
 * broker; the SessionType value is stored as written for callers to compare. Repeated construction
 * adds to or overwrites the same static maps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
namespace ReadINI
{
	public class BrokerList2
	{
		public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();

		public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();

		public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();

		/// <summary>
		/// Each broker's trimmed SessionType value as written, with no check against an allowed
		/// list.
		/// </summary>
		public static Dictionary<string, string> dict_BrokerSessionType = new Dictionary<string, string>();

		public BrokerList2()
		{
			string path = I4Framework.Prop.AppGlobalRootPath + "BrokerList2.ini";
			Trace.WriteLine("BrokerList: " + path);
			bool flag = File.Exists(path);
			if (flag)
			{
				IniToHash(path);
			}
		}

		private void IniToHash(string filepath)
		{
			try
			{
				string ci = I4Framework.Func.GetAppGlobalPermanentData("SessionType", "", false);
				string[] array = File.ReadAllLines(filepath);
				// Key lines before any bracketed header land under the empty-string key.
				string brokerkey = "";
				foreach (string text in array)
				{
					// A line counts as a header when it starts with '[' and holds ']' anywhere;
					// every bracket is stripped, so "[B01]" gives "B01".
					if (text.StartsWith("[") && text.Contains("]"))
					{
						brokerkey = text.Replace("[", "").Replace("]", "").Trim();
						dict_BrokerList[brokerkey] = "";
					}
					else
					{
						if (text.Contains("="))
						{
							string[] array2 = text.Split('=');
							string text2 = array2[0].Trim();
							string text3 = array2[1].Trim();
							if (text2 == "BrokerName")
							{
								dict_BrokerList[brokerkey] = text3;
							}
							else
							{
								if (text2 == "SessionKey")
								{
									// Blank or whitespace-only parts are dropped, e.g. "K1||K2 "
									// gives ["K1","K2"].
									string[] array4 = text3.Split('|');
									List<string> list = new List<string>();
									string[] array5 = array4;
									foreach (string text5 in array5)
									{
										if (text5.Trim() != "")
										{
											list.Add(text5.Trim());
										}
									}
									dict_BrokerSessionKey[brokerkey] = list;
								}
								else
								{
									if (text2 == "SessionName")
									{
										string[] array6 = text3.Split('|');
										List<string> list2 = new List<string>();
										string[] array5 = array6;
										foreach (string text6 in array5)
										{
											if (text6.Trim() != "")
											{
												list2.Add(text6.Trim());
											}
										}
										dict_BrokerSessionName[brokerkey] = list2;
									}
									else
									{
										if (text2 == "SessionType")
										{
											dict_BrokerSessionType[brokerkey] = text3;
										}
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
	}
}
