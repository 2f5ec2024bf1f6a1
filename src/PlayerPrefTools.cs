/*
 * Reads an int PlayerPrefs entry as a bool; zero or a missing key gives false.
 */
using UnityEngine;
using Boomlagoon.JSON;

public static class PlayerPrefTools {
  public static bool GetBool(string key) {
    var val = PlayerPrefs.GetInt(key);
    return val == 0 ? false : true;
  }
}
