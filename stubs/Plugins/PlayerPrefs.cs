// Stand-in for PreviewLabs' file-based PlayerPrefs: typed values by key, loaded from the file on
// first use and written on Flush, so save data survives a restart. PLAYERPREFS_FILE names the file
// (PlayerPrefs.txt in the working folder by default). One line a key: key, type and value, tab
// separated, with backslash escapes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PreviewLabs
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		public static string FilePath { get; set; } = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string path && path.Length > 0 ? path : "PlayerPrefs.txt";

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
					Load();
				return values;
			}
		}

		static void Load()
		{
			values = new Dictionary<string, object>();
			if (!File.Exists(FilePath))
				return;
			foreach (string line in File.ReadAllLines(FilePath))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3)
					continue;
				string key = Unescape(parts[0]);
				string text = Unescape(parts[2]);
				switch (parts[1])
				{
				case "int": values[key] = int.Parse(text, CultureInfo.InvariantCulture); break;
				case "long": values[key] = long.Parse(text, CultureInfo.InvariantCulture); break;
				case "float": values[key] = float.Parse(text, CultureInfo.InvariantCulture); break;
				case "bool": values[key] = text == "True"; break;
				default: values[key] = text; break;
				}
			}
		}

		/// <summary>
		/// The whole file is rewritten on every call, even when nothing has changed; PreviewLabs
		/// skips the write when no value was set.
		/// </summary>
		public static void Flush()
		{
			StringBuilder file = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string type = pair.Value is int ? "int" : pair.Value is long ? "long" : pair.Value is float ? "float" : pair.Value is bool ? "bool" : "string";
				string text = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				file.Append(Escape(pair.Key)).Append('\t').Append(type).Append('\t').Append(Escape(text)).Append('\n');
			}
			File.WriteAllText(FilePath, file.ToString());
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length)
				{
					b.Append(s[i]);
					continue;
				}
				char next = s[++i];
				b.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
			}
			return b.ToString();
		}

		// A key written as one type and read as another is converted, as the game mixes int and
		// long access to some keys.
		static T Get<T>(string key, T defaultValue)
		{
			object value;
			if (!Values.TryGetValue(key, out value))
				return defaultValue;
			if (value is T)
				return (T)value;
			// A value that cannot be converted, such as the text abc read as an int, gives the
			// default here instead of throwing; PreviewLabs casts the stored object directly.
			try
			{
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Values[key] = value; }

		public static long GetLong(string key) { return Get(key, 0L); }
		public static long GetLong(string key, long defaultValue) { return Get(key, defaultValue); }
		public static void SetLong(string key, long value) { Values[key] = value; }

		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static void SetFloat(string key, float value) { Values[key] = value; }

		public static string GetString(string key) { return Get(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static void SetString(string key, string value) { Values[key] = value; }

		public static bool GetBool(string key) { return Get(key, false); }
		public static bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }
		public static void SetBool(string key, bool value) { Values[key] = value; }
	}
}
