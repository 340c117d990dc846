/*
 * Loads every "ErrCode_*" file in the culture's Strings folder into a static map from the
 * file-name suffix to that file's key/value pairs. Each file is parsed on its own thread, so the
 * constructor returns before loading ends, and the map fills in as the threads complete.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
namespace ReadINI
{
	public class ErrCode
	{
		public static Dictionary<string, Dictionary<string, string>> dict_broker_errCode = new Dictionary<string, Dictionary<string, string>>();

		public ErrCode()
		{
			// The folder is the common path plus the culture name plus "\Strings\"; if the folder
			// is missing, the constructor throws.
			string[] files = Directory.GetFiles(Prop.CommonComPath + Prop.AppCulture + "\\Strings\\");
			for (int i = 0; i < files.Length; i++)
			{
				string file = files[i];
				if (new FileInfo(file).Name.StartsWith("ErrCode_"))
				{
					Trace.WriteLine("ErrCode file: " + file);
					new Thread(delegate()
					{
						try
						{
							this.IniToHash(file);
						}
						catch (Exception)
						{
						}
					}).Start();
				}
			}
		}

		private void IniToHash(string filepath)
		{
			try
			{
				// E.g. "ErrCode_B01.ini" gives the key "B01".
				string key = new FileInfo(filepath).Name.Replace("ErrCode_", "").Replace(".ini", "");
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				string[] array = File.ReadAllLines(filepath);
				foreach (string text in array)
				{
					// Skips section headers, '#' comments, blank lines and lines without '='.
					if (!text.StartsWith("[") && !text.StartsWith("#") && !(text.Trim() == "") && text.Contains("="))
					{
						string[] array2 = text.Split(new char[]
						{
							'='
						});
						string key2 = array2[0].Trim();
						string value = array2[1].Trim();
						dictionary[key2] = value;
					}
				}
				// The map is published once the file is read, so readers never see it partly filled.
				lock (ErrCode.dict_broker_errCode)
				{
					ErrCode.dict_broker_errCode[key] = dictionary;
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
