/*
 * Persists textures in PlayerPrefs as Base64 PNG data under the key. The width, height and save
 * time are stored under the "_w", "_h" and "_t" suffixed keys. Load returns null when the main key
 * is absent.
 */
using System;

using UnityEngine;

public static class Texture2DLoadSave
{
    public static void Save (Texture2D tex, string key)
    {
        byte[] b = tex.EncodeToPNG ();
        string data = Convert.ToBase64String (b);

        PlayerPrefs.SetString (key, data);
        PlayerPrefs.SetInt (key + "_w", tex.width);
        PlayerPrefs.SetInt (key + "_h", tex.height);
        PlayerPrefsX.SetLong(key + "_t", DateTime.Now.ToBinary());
    }

    public static Texture2D Load (string key, out DateTime timestamp)
    {
        // On a miss the timestamp is DateTime.FromBinary(0), year 1, so age checks see the entry
        // as expired.
        timestamp = DateTime.FromBinary(0);

        if (!PlayerPrefs.HasKey (key))
            return null;

        string data = PlayerPrefs.GetString (key);
        int width = PlayerPrefs.GetInt (key + "_w");
        int height = PlayerPrefs.GetInt (key + "_h");
        timestamp = DateTime.FromBinary(PlayerPrefsX.GetLong(key + "_t"));

        byte[] b = Convert.FromBase64String (data);

        Texture2D tex = new Texture2D (width, height);

        // LoadImage replaces the placeholder size with the PNG's own dimensions.
        tex.LoadImage (b);
        return tex;
    }

    public static void Delete(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }
}
