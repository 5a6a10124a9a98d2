// Stand-in for Unity's UnityEngine (5.x), part: PlayerPrefs, kept in the file PlayerPrefs.json under
// Application.persistentDataPath (written on every change, read again when that folder changes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";

		private static Dictionary<string, object> s_Values;
		private static string s_LoadedFrom;

		private static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine(Engine.PersistentDataPath, FileName);
				if (s_Values == null || s_LoadedFrom != file)
				{
					s_Values = Read(file);
					s_LoadedFrom = file;
				}
				return s_Values;
			}
		}

		/// <summary>Each entry is {"type": "int"|"float"|"string", "value": ...}: Unity keeps the three kinds apart.</summary>
		private static Dictionary<string, object> Read(string file)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			if (!File.Exists(file))
				return values;
			try
			{
				using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
				{
					foreach (JsonProperty entry in document.RootElement.EnumerateObject())
					{
						JsonElement value = entry.Value.GetProperty("value");
						switch (entry.Value.GetProperty("type").GetString())
						{
							case "int":
								values[entry.Name] = value.GetInt32();
								break;
							case "float":
								values[entry.Name] = value.GetSingle();
								break;
							default:
								values[entry.Name] = value.GetString();
								break;
						}
					}
				}
			}
			catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is KeyNotFoundException || e is FormatException)
			{
				Debug.LogError("PlayerPrefs: '" + file + "' can't be read (" + e.Message + "); starting empty.");
			}
			return values;
		}

		private static void Write()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					writer.WriteStartObject();
					foreach (KeyValuePair<string, object> entry in s_Values)
					{
						writer.WriteStartObject(entry.Key);
						if (entry.Value is int)
						{
							writer.WriteString("type", "int");
							writer.WriteNumber("value", (int)entry.Value);
						}
						else if (entry.Value is float)
						{
							writer.WriteString("type", "float");
							writer.WriteNumber("value", (float)entry.Value);
						}
						else
						{
							writer.WriteString("type", "string");
							writer.WriteString("value", (string)entry.Value);
						}
						writer.WriteEndObject();
					}
					writer.WriteEndObject();
				}
				Directory.CreateDirectory(Path.GetDirectoryName(s_LoadedFrom));
				File.WriteAllBytes(s_LoadedFrom, stream.ToArray());
			}
		}

		private static void Set(string key, object value)
		{
			Values[key] = value;
			// This writes the file at once on every change. Unity keeps changes in memory until
			// PlayerPrefs.Save or a normal quit.
			Write();
		}

		private static T Get<T>(string key, T defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				Write();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Write();
		}

		internal static void Internal_Reset()
		{
			s_Values = null;
			s_LoadedFrom = null;
		}
	}
}
