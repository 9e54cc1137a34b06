// Stands in for the in-house UnityCommon.Util library: virtual file packs over real files, save paths, MiniJSON, epoch time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UnityCommon
{
    public static class DateTimeExtensions
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Milliseconds since 1970-01-01 UTC (a local time is converted to UTC first).</summary>
        public static long TimeSinceEpoch(this DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
                time = time.ToUniversalTime();
            return (long)(time - Epoch).TotalMilliseconds;
        }
    }
}

namespace UnityCommon.Util
{
    /// <summary>Reads and writes files under one folder on disk.</summary>
    public class RawFileSystemDriver
    {
        public RawFileSystemDriver(string rootPath) { RootPath = Path.GetFullPath(rootPath); }

        public string RootPath { get; }

        internal string PathOf(string folder, string file) => Path.Combine(RootPath, folder ?? "", file);
    }

    /// <summary>A pack: a list of drivers, newest first for reads and writes.</summary>
    public class FileSystem
    {
        internal readonly List<RawFileSystemDriver> drivers = new List<RawFileSystemDriver>();

        public bool contains(RawFileSystemDriver driver) => drivers.Exists(d => d.RootPath == driver.RootPath);

        public void addDriver(RawFileSystemDriver driver) => drivers.Insert(0, driver);
    }

    public static class VFS
    {
        static readonly Dictionary<string, FileSystem> packs = new Dictionary<string, FileSystem>();

        public static FileSystem GetFileSystem(string packName, bool silent = false)
        {
            packs.TryGetValue(packName, out var fs);
            if (fs == null && !silent)
                Debug.LogWarning("VFS: no file system named " + packName);
            return fs;
        }

        public static void AddFileSystem(string packName, FileSystem fileSystem) => packs[packName] = fileSystem;

        internal static void Reset() => packs.Clear();

        /// <summary>The file in the pack's newest driver that has it, or in the pack's default save folder; null when missing.</summary>
        public static string LoadStringFromFile(string packName, string folder, string file)
        {
            foreach (var driver in Drivers(packName))
            {
                string path = driver.PathOf(folder, file);
                if (File.Exists(path))
                    return File.ReadAllText(path);
            }
            return null;
        }

        /// <summary>Writes through the pack's newest driver; a pack never registered writes to its default save folder.</summary>
        public static void SaveStringToFile(string packName, string folder, string file, string text)
        {
            string path = Drivers(packName)[0].PathOf(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        static List<RawFileSystemDriver> Drivers(string packName)
        {
            if (packs.TryGetValue(packName, out var fs) && fs.drivers.Count > 0)
                return fs.drivers;
            return new List<RawFileSystemDriver> { new RawFileSystemDriver(Utils.GetSavePath(packName + "/", false, false)) };
        }
    }

    public static class Utils
    {
        /// <summary>A path under Application.persistentDataPath (or temporaryCachePath for cache data), its folder created on request.</summary>
        public static string GetSavePath(string relativePath, bool create, bool cache)
        {
            string root = cache ? Application.temporaryCachePath : Application.persistentDataPath;
            string path = Path.Combine(root, relativePath);
            if (create)
                Directory.CreateDirectory(relativePath.EndsWith("/") ? path : Path.GetDirectoryName(path));
            return path;
        }
    }

    public static class MiniJsonExtensions
    {
        /// <summary>Objects become Hashtables, arrays ArrayLists, integers long, other numbers double; null when the text is not a JSON object.</summary>
        public static Hashtable hashtableFromJson(this string json)
        {
            try
            {
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                return Convert(JsonConvert.DeserializeObject<JToken>(json, settings)) as Hashtable;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var table = new Hashtable();
                    foreach (var p in o.Properties()) table[p.Name] = Convert(p.Value);
                    return table;
                case JArray a:
                    var list = new ArrayList();
                    foreach (var item in a) list.Add(Convert(item));
                    return list;
                case JValue v when v.Type == JTokenType.Integer:
                    return System.Convert.ToInt64(v.Value);
                case JValue v when v.Type == JTokenType.Float:
                    return System.Convert.ToDouble(v.Value);
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }
    }
}
