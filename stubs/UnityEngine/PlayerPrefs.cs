// Stand-in for Unity's PlayerPrefs: values kept in the JSON file named by PLAYERPREFS_FILE, in memory when unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine;

public static class PlayerPrefs
{
    class Store
    {
        public Dictionary<string, int> Ints { get; set; } = new();
        public Dictionary<string, float> Floats { get; set; } = new();
        public Dictionary<string, string> Strings { get; set; } = new();
    }

    static Store _store;

    static PlayerPrefs() => Load();

    static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE");

    internal static void Load()
    {
        var path = FilePath;
        _store = !string.IsNullOrEmpty(path) && File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
    }

    public static void Save()
    {
        var path = FilePath;
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllText(path, JsonSerializer.Serialize(_store));
        }
    }

    /// <summary>
    /// This writes the file on every set, whereas Unity keeps changes in memory until Save or quit.
    /// A key holds only one type at a time here.
    /// </summary>
    static void Set<T>(Dictionary<string, T> values, string key, T value)
    {
        Remove(key);
        values[key] = value;
        Save();
    }

    static bool Remove(string key) => _store.Ints.Remove(key) | _store.Floats.Remove(key) | _store.Strings.Remove(key);

    public static int GetInt(string key, int defaultValue = 0) => _store.Ints.TryGetValue(key, out var v) ? v : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => _store.Floats.TryGetValue(key, out var v) ? v : defaultValue;
    public static string GetString(string key, string defaultValue = "") => _store.Strings.TryGetValue(key, out var v) ? v : defaultValue;
    public static void SetInt(string key, int value) => Set(_store.Ints, key, value);
    public static void SetFloat(string key, float value) => Set(_store.Floats, key, value);
    public static void SetString(string key, string value) => Set(_store.Strings, key, value);
    public static bool HasKey(string key) => _store.Ints.ContainsKey(key) || _store.Floats.ContainsKey(key) || _store.Strings.ContainsKey(key);

    public static void DeleteAll()
    {
        _store = new();
        Save();
    }
}
