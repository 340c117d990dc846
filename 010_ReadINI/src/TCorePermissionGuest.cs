/*
 * Loads guest permission settings from a fixed encoded file into its own static map from section
 * to key/value pairs, separate from the map in TCorePermission. Construction logs start and end,
 * and the file is parsed only if it exists. Decoding has three stages: hex pairs become characters
 * by XOR with the previous pair, that text is read as Base64, and the bytes are taken as UTF-16
 * INI text whose sections and "key=value" lines fill the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using I4Framework;
namespace ReadINI
{
	public class TCorePermissionGuest
	{
		public static Dictionary<string, Dictionary<string, string>> dict_TCorePermission = new Dictionary<string, Dictionary<string, string>>();

		public TCorePermissionGuest()
		{
			// The file name is fixed, with no session-type variant.
			string filepath = Prop.AppGlobalRootPath + "TCorePermission_Guest.ini";
			Func.SystemLogger(Define.LogStatus.Info, this, new string[]
			{
				"[TCorePermissionGuest] start " + filepath
			});
			bool flag = File.Exists(filepath);
			bool flag2 = flag;
			if (flag2)
			{
				IniToHash(filepath);
			}
			Func.SystemLogger(Define.LogStatus.Info, this, new string[]
			{
				"[TCorePermissionGuest] end " + filepath
			});
		}

		private void IniToHash(string filepath)
		{
			try
			{
				string text = File.ReadAllText(filepath, Encoding.UTF8);
				string s = "";
				string text2 = "";
				// Decoding needs an even, non-zero number of characters; otherwise nothing is
				// decoded and the map is left untouched.
				bool flag = text.Length > 0 && text.Length % 2 == 0;
				bool flag2 = flag;
				if (flag2)
				{
					int length = text.Length;
					char[] array = text.ToCharArray();
					// This seed value produces no output character, so n hex pairs yield n-1
					// characters.
					int i = Convert.ToInt32(array[0].ToString() + array[1].ToString(), 16);
					int num = 2;
					List<char> list = new List<char>();
					while (array.Length > num)
					{
						string value = array[num].ToString() + array[num + 1].ToString();
						num += 2;
						int num2 = Convert.ToInt32(value, 16);
						// E.g. a previous pair 0x10 and a current pair 0x51 give (char)0x41 = 'A';
						// the current pair then becomes the previous one.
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
					text2 = Encoding.Unicode.GetString(Convert.FromBase64String(s));
				}
				bool flag5 = text2.Length > 0;
				bool flag6 = flag5;
				if (flag6)
				{
					// Each CRLF leaves an empty entry between CR and LF, and that entry matches
					// neither branch.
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
							// A repeated section header reuses the existing inner map, so later
							// keys add to or overwrite earlier ones.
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
