/*
 * Converts both ways between trade names and "field1.field2" strings using a pipe-delimited file,
 * held in two Hashtables that are filled together. The constructor tries the shared-release file,
 * then the common config copy, and loads only if one of them exists.
 */
using System;
using System.Collections;
using System.IO;
using I4Framework;
namespace ReadINI
{
	public class TradeNameConverter
	{
		private Hashtable hash_tradeName = new Hashtable();

		private Hashtable hash_symbol = new Hashtable();

		public string filePath = "";

		public TradeNameConverter()
		{
			filePath = Prop.AppManagerPath + "TCoreRelease\\ComShared\\TradeName_Pats.txt";
			bool flag = !File.Exists(filePath);
			if (flag)
			{
				filePath = Prop.CommonComPath + "Config\\TradeName_Pats.txt";
			}
			bool flag2 = File.Exists(filePath);
			if (flag2)
			{
				FileToHash(filePath);
			}
		}

		/// <summary>
		/// A line with fewer than three '|' fields is skipped.
		/// </summary>
		private void FileToHash(string filepath)
		{
			string[] array = File.ReadAllLines(filepath);
			foreach (string text in array)
			{
				// Blank lines and '#' comments are skipped before the field count is checked.
				bool flag = !(text == "") && !text.StartsWith("#") && text.Split('|').Length >= 3;
				if (flag)
				{
					string[] array2 = text.Split('|');
					string key = array2[0];
					// E.g. "T1|EX|AB" stores "EX.AB" -> "T1" in hash_tradeName and "T1" -> "EX.AB"
					// in hash_symbol; a later line with the same key overwrites the earlier one.
					string value = array2[1] + "." + array2[2];
					hash_tradeName[value] = key;
					hash_symbol[key] = value;
				}
			}
		}

		/// <summary>
		/// Looks up id among the joined "field1.field2" strings and returns the first field, so
		/// "EX.AB" gives "T1"; an unknown id gives "".
		/// </summary>
		public string ConvertToSymbol(string id)
		{
			try
			{
				string result;
				if (hash_tradeName.ContainsKey(id))
				{
					result = hash_tradeName[id].ToString();
				}
				else
				{
					result = "";
				}
				return result;
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Looks up a first-field name and returns its joined "field1.field2" string, or "" when
		/// absent; a null argument throws inside the try, and the catch returns "".
		/// </summary>
		public string ConvertToTradeName(string symbol)
		{
			try
			{
				string result;
				if (hash_symbol.ContainsKey(symbol))
				{
					result = hash_symbol[symbol].ToString();
				}
				else
				{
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
