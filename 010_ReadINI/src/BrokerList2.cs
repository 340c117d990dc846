using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
namespace ReadINI
{
	/// <summary>
	/// Like BrokerList, but it keeps each broker's SessionType in a map instead of filtering
	/// brokers out.
	/// </summary>
	public class BrokerList2
	{
		public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();

		public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();

		public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();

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

		/// <summary>
		/// Key lines belong to the last [section] seen. A repeated key overwrites the earlier
		/// value.
		/// </summary>
		private void IniToHash(string filepath)
		{
			try
			{
				// The value read here is not used by the parsing below.
				string ci = I4Framework.Func.GetAppGlobalPermanentData("SessionType", "", false);
				string[] array = File.ReadAllLines(filepath);
				string brokerkey = "";
				foreach (string text in array)
				{
					bool flag6 = text.StartsWith("[") && text.Contains("]");
					bool flag7 = flag6;
					if (flag7)
					{
						// The first bracket line creates the entry with an empty name, which a
						// later BrokerName line replaces.
						brokerkey = text.Replace("[", "").Replace("]", "").Trim();
						dict_BrokerList[brokerkey] = "";
					}
					else
					{
						bool flag8 = text.Contains("=");
						bool flag9 = flag8;
						if (flag9)
						{
							string[] array2 = text.Split('=');
							string text2 = array2[0].Trim();
							string text3 = array2[1].Trim();
							bool flag10 = text2 == "BrokerName";
							bool flag11 = flag10;
							if (flag11)
							{
								dict_BrokerList[brokerkey] = text3;
							}
							else
							{
								bool flag12 = text2 == "SessionKey";
								bool flag13 = flag12;
								if (flag13)
								{
									// Entries are trimmed and empty ones dropped, so "X||Y" yields
									// two session keys.
									string[] array4 = text3.Split('|');
									List<string> list = new List<string>();
									string[] array5 = array4;
									foreach (string text5 in array5)
									{
										bool flag14 = text5.Trim() != "";
										bool flag15 = flag14;
										if (flag15)
										{
											list.Add(text5.Trim());
										}
									}
									dict_BrokerSessionKey[brokerkey] = list;
								}
								else
								{
									bool flag16 = text2 == "SessionName";
									bool flag17 = flag16;
									if (flag17)
									{
										string[] array6 = text3.Split('|');
										List<string> list2 = new List<string>();
										string[] array5 = array6;
										foreach (string text6 in array5)
										{
											bool flag18 = text6.Trim() != "";
											bool flag19 = flag18;
											if (flag19)
											{
												list2.Add(text6.Trim());
											}
										}
										dict_BrokerSessionName[brokerkey] = list2;
									}
									else
									{
										bool flag20 = text2 == "SessionType";
										bool flag21 = flag20;
										if (flag21)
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
