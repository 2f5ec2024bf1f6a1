/*
 * Reports analytics events by merging the caller's key/value data with the current player's
 * dictionary and some device and session figures. It then hands the result to GameOps.ReportEvent
 * as one flat array of alternating keys and values. Both public overloads go through a single
 * lazily created instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameOpsUtils
{
    static GameOpsUtils instance;

    public GameOpsUtils()
    {

    }

    public static GameOpsUtils Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new GameOpsUtils();
            }

            return instance;
        }
    }

    public static void ReportEvent(string eventType, params object[] eventData)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        // Arguments are read as key, value pairs, so ("level", 3, "score", 50) gives two entries,
        // and a repeated key keeps its last value.
        for (int i = 0; i < eventData.Length; i += 2)
        {
            dict[eventData[i].ToString()] = eventData[i + 1];
        }

        ReportEvent(eventType, dict);
    }

    public static void ReportEvent(
        string eventType,
        Dictionary<string, object> eventData)
    {
        Instance.ReportEventImpl(eventType, eventData);
    }

    void ReportEventImpl(
        string eventType,
        Dictionary<string, object> eventData)
    {
        // The player's fields form the base; the device and session fields are written into the
        // caller's own dictionary before merging.
        Dictionary<string, object> dict = UserState.CurrentPlayer.ToDictionary(null);

        eventData["device_resolution_x"] = Screen.width;
        eventData["device_resolution_y"] = Screen.height;
        eventData["device_memory_size"] = SystemInfo.systemMemorySize;
        eventData["average_fps"] = Mathf.RoundToInt(FPSCounter.AverageFPS);
        eventData["session_count"] = PlayerPrefs.GetInt("SessionCount", 0);

        // On a key clash, event data overwrites the player's value.
        foreach (KeyValuePair<string, object> item in eventData)
        {
            dict[item.Key] = item.Value;
        }

        GameOps.ReportEvent(eventType, DictionaryToList(dict).ToArray());
    }

    /// <summary>
    /// Flattens the dictionary back into the alternating key, value layout that the params overload
    /// reads.
    /// </summary>
    List<object> DictionaryToList(Dictionary<string, object> dict)
    {
        List<object> list = new List<object>();

        foreach (KeyValuePair<string, object> item in dict)
        {
            list.Add(item.Key.ToString());
            list.Add(item.Value);
        }

        return list;
    }
}
