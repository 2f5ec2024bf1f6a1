// Stand-in for PlayerPrefsX: bools, longs and int arrays kept in UnityEngine.PlayerPrefs.
using System;
using System.Globalization;
using UnityEngine;

public static class PlayerPrefsX
{
    // Bools are stored as int 1/0.
    public static bool GetBool(string name, bool defaultValue = false)
    {
        return PlayerPrefs.HasKey(name) ? PlayerPrefs.GetInt(name) == 1 : defaultValue;
    }

    public static void SetBool(string name, bool value)
    {
        PlayerPrefs.SetInt(name, value ? 1 : 0);
    }

    // Longs are stored as their decimal string; 0 when missing or unreadable.
    public static long GetLong(string key)
    {
        long value;
        return PlayerPrefs.HasKey(key) && long.TryParse(PlayerPrefs.GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    public static void SetLong(string key, long value)
    {
        PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    // Int arrays are stored comma-separated; empty when missing.
    public static int[] GetIntArray(string key)
    {
        string s = PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
        if (string.IsNullOrEmpty(s)) return new int[0];
        return Array.ConvertAll(s.Split(','), part => int.Parse(part, NumberStyles.Integer, CultureInfo.InvariantCulture));
    }

    public static void SetIntArray(string key, int[] values)
    {
        PlayerPrefs.SetString(key, string.Join(",", Array.ConvertAll(values, v => v.ToString(CultureInfo.InvariantCulture))));
    }
}
