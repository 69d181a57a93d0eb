// Stand-in for Unity's PlayerPrefs: kept in a text file under Application.persistentDataPath, read lazily.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Unity's PlayerPrefs also has GetString, SetString, HasKey and DeleteKey, which this stub
	/// does not offer.
	/// </summary>
	public static class PlayerPrefs
	{
		internal static Dictionary<string, object> s_Values;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var p = line.Split(' ');
						if (p.Length < 3) continue;
						string v = Uri.UnescapeDataString(p[2]);
						s_Values[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? int.Parse(v) : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				return s_Values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static void SetInt(string key, int value) => Values[key] = value;
		public static void SetFloat(string key, float value) => Values[key] = value;

		public static void Save()
		{
			if (s_Values == null) return;
			Directory.CreateDirectory(Application.persistentDataPath);
			using (var w = new StreamWriter(FilePath))
				foreach (var p in s_Values)
					w.WriteLine((p.Value is int ? "i " : p.Value is float ? "f " : "s ") + Uri.EscapeDataString(p.Key) + " "
						+ Uri.EscapeDataString(p.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : p.Value.ToString()));
		}
	}
}
