/*
 * Loads permission settings from an encoded file, chosen by the stored session type, into a static
 * map from section name to key/value pairs. The constructor picks "TCorePermission_<type>.ini"
 * when a session type is stored, else the plain file name, logs start and end, and parses only if
 * the file exists. IniToHash first turns the file text into INI text through a hex, chained-XOR
 * and Base64 step, then reads sections and "key=value" lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using I4Framework;
namespace ReadINI
{
	public class TCorePermission
	{
		public static Dictionary<string, Dictionary<string, string>> dict_TCorePermission = new Dictionary<string, Dictionary<string, string>>();

		public TCorePermission()
		{
			// An empty stored value keeps the plain file name.
			string sessionType = Func.GetAppGlobalPermanentData("SessionType", "", false);
			string filepath = Prop.AppGlobalRootPath + "TCorePermission.ini";
			if (!string.IsNullOrEmpty(sessionType))
			{
				filepath = Prop.AppGlobalRootPath + "TCorePermission_" + sessionType + ".ini";
			}
			Func.SystemLogger(Define.LogStatus.Info, this, new string[]
			{
				"[TCorePermission] start " + filepath
			});
			bool flag = File.Exists(filepath);
			bool flag2 = flag;
			if (flag2)
			{
				IniToHash(filepath);
			}
			Func.SystemLogger(Define.LogStatus.Info, this, new string[]
			{
				"[TCorePermission] end " + filepath
			});
		}

		private void IniToHash(string filepath)
		{
			try
			{
				string text = File.ReadAllText(filepath, Encoding.UTF8);
				string s = "";
				string text2 = "";
				// The text must be hex pairs: an odd or zero length skips decoding and leaves the
				// map unchanged.
				bool flag = text.Length > 0 && text.Length % 2 == 0;
				bool flag2 = flag;
				if (flag2)
				{
					int length = text.Length;
					char[] array = text.ToCharArray();
					// The first hex pair only seeds the chain; each later pair is XORed with the
					// pair before it to give one character, e.g. pairs 41 then 03 give
					// (char)(0x41^0x03) = 'B'.
					int i = Convert.ToInt32(array[0].ToString() + array[1].ToString(), 16);
					int num = 2;
					List<char> list = new List<char>();
					while (array.Length > num)
					{
						string value = array[num].ToString() + array[num + 1].ToString();
						num += 2;
						int num2 = Convert.ToInt32(value, 16);
						char value2 = Convert.ToChar(i ^ num2);
						list.Add(value2);
						i = num2;
					}
					bool flag3 = list.Count > 0;
					bool flag4 = flag3;
					if (flag4)
					{
						s = string.Concat(list);
					}
					// The chained characters form Base64 of UTF-16 text; input that is not Base64
					// throws, and the catch leaves the map as it was.
					text2 = Encoding.Unicode.GetString(Convert.FromBase64String(s));
				}
				bool flag5 = text2.Length > 0;
				bool flag6 = flag5;
				if (flag6)
				{
					// CR and LF are separate split characters, so CRLF text yields empty entries;
					// those have neither '[' nor '=' and are skipped.
					string[] array2 = text2.Split(Environment.NewLine.ToCharArray());
					string text3 = "";
					string[] array3 = array2;
					foreach (string text4 in array3)
					{
						bool flag7 = text4.StartsWith("[") && text4.Contains("]");
						bool flag8 = flag7;
						if (flag8)
						{
							text3 = text4.Replace("[", "").Replace("]", "").Trim();
							// An existing section is kept, so reading the same section again
							// merges keys into it instead of replacing it.
							bool flag9 = !dict_TCorePermission.ContainsKey(text3);
							bool flag10 = flag9;
							if (flag10)
							{
								Dictionary<string, string> dictionary = new Dictionary<string, string>();
								dict_TCorePermission[text3] = dictionary;
							}
						}
						else
						{
							bool flag11 = text4.Contains("=") && !text4.StartsWith("#");
							bool flag12 = flag11;
							if (flag12)
							{
								string[] array4 = text4.Split('=');
								string key = array4[0].Trim();
								string value = array4[1].Trim();
								dict_TCorePermission[text3][key] = value;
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
