/*
 * Keeps string settings in an in-memory dictionary and persists them to settings.txt under the
 * persistent data path, as alternating key and value lines. The lazily created singleton loads the
 * file once, when it builds its own object. Setters and getters work only on memory, and the file
 * is written on Save or at application quit. Numbers are stored with ToString and read back with
 * Parse.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class ChadSaveSystem : MonoBehaviour
{
    private static ChadSaveSystem instance;
    public static ChadSaveSystem Instance
    {
        get
        {
            if (instance == null)
            {
                // A component already present in a scene is returned as is, without Load being run
                // on it.
                instance = FindObjectOfType<ChadSaveSystem>();
                if (instance == null)
                {
                    GameObject chadsavesystemObject = new GameObject("savesystem");
                    DontDestroyOnLoad(chadsavesystemObject);
                    instance = chadsavesystemObject.AddComponent<ChadSaveSystem>();

                    instance.Load();
                }
            }
            return instance;
        }
    }

    private Dictionary<string, string> items = new Dictionary<string, string>();

    string fileSavePath()
    {
        return Application.persistentDataPath + "/" + "settings.txt";
    }

    void Load()
    {
        items.Clear();
        try
        {
            string[] lines = File.ReadAllLines(fileSavePath());
            // Lines pair up as key then value; any exception, such as a missing file, ends loading
            // quietly and keeps the pairs added so far.
            for (int idx = 0; idx < lines.Length; idx += 2)
            {
                items.Add(lines[idx], lines[idx+1]);
            }
        }
        catch (Exception)
        {
        }
    }

    public void Save()
    {
        List<string> lines = new List<string>();
        foreach (KeyValuePair<string, string> kvp in items)
        {
            lines.Add(kvp.Key);
            lines.Add(kvp.Value);
        }

        // Overwrites the whole file, so keys removed by DeleteAll disappear from disk only after a
        // Save.
        File.WriteAllLines(fileSavePath(), lines.ToArray());
    }

    void OnApplicationQuit()
    {
        Save();
    }

    public void SetFloat(string key, float value)
    {
        items[key] = value.ToString();
    }

    public void SetInt(string key, int value)
    {
        items[key] = value.ToString();
    }

    public void SetString(string key, string value)
    {
        items[key] = value;
    }

    public float GetFloat(string key, float defaultVal = 0.0f)
    {
        string value;
        if (!items.TryGetValue(key, out value))
        {
            return defaultVal;
        }
        return float.Parse(value);
    }

    public int GetInt(string key, int defaultVal = 0)
    {
        string value;
        if (!items.TryGetValue(key, out value))
        {
            return defaultVal;
        }
        return int.Parse(value);
    }

    public string GetString(string key, string defaultVal = "")
    {
        string value;
        if (!items.TryGetValue(key, out value))
        {
            return defaultVal;
        }
        return value;
    }

    public void DeleteAll()
    {
        items.Clear();
    }
}
