/*
 * Collects allowed session-type names from a file under the global root into a static list that
 * BrokerList uses to filter brokers. Each line is split on '|', each part is trimmed, and new
 * non-blank names are appended without duplicates; repeated construction keeps adding to the same
 * list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
namespace ReadINI
{
	internal class SessionType
	{
		/// <summary>
		/// When this list is empty, BrokerList removes no broker.
		/// </summary>
		public static List<string> list_sessionType = new List<string>();

		public SessionType()
		{
			string path = I4Framework.Prop.AppGlobalRootPath + "SessionType.ini";
			Trace.WriteLine("SessionType: " + path);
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
				string[] array = File.ReadAllLines(filepath);
				string[] array2 = array;
				foreach (string text in array2)
				{
					string[] array3 = text.Split('|');
					string[] array4 = array3;
					foreach (string text2 in array4)
					{
						// Entries are trimmed, as BrokerList compares trimmed values.
						if (text2.Trim() != "" && !list_sessionType.Contains(text2.Trim()))
						{
							list_sessionType.Add(text2.Trim());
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
