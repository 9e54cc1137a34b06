// Stands in for UnityEngine.PlayerPrefs: typed key/values kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_data;
        static string s_loadedFrom;

        static string FilePath => Path.Combine(Engine.PersistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string> Data
        {
            get
            {
                if (s_data == null || s_loadedFrom != FilePath)
                {
                    s_loadedFrom = FilePath;
                    s_data = File.Exists(s_loadedFrom) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(s_loadedFrom)) ?? new Dictionary<string, string>() : new Dictionary<string, string>();
                }
                return s_data;
            }
        }
        internal static void Unload() { s_data = null; s_loadedFrom = null; }

        /// <summary>
        /// Every set writes the whole file at once, while Unity keeps changes in memory until Save
        /// is called or the application quits.
        /// </summary>
        static void Put(string key, string v) { Data[key] = v; Save(); }
        static bool TryGet(string key, char type, out string v)
        {
            v = null;
            if (!Data.TryGetValue(key, out var s) || s.Length < 2 || s[0] != type) return false;
            v = s.Substring(2);
            return true;
        }
        public static void SetInt(string key, int value) => Put(key, "i:" + value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Put(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Put(key, "s:" + (value ?? ""));
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => TryGet(key, 'i', out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => TryGet(key, 'f', out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => TryGet(key, 's', out var v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
        public static void DeleteAll() { Data.Clear(); Save(); }
        public static void Save()
        {
            if (s_data == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(s_loadedFrom));
            File.WriteAllText(s_loadedFrom, JsonConvert.SerializeObject(s_data));
        }
    }
}
