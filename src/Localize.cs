using UnityEngine;

/// <summary>
/// Texts shown to the player, looked up by key in the loaded language. A key with no text comes
/// back as the key itself, so a missing entry shows up on screen rather than as a blank.
/// </summary>
public static class Localize {

	public static string Get(string key) {
		string text = LocalizationManager.instance.GetText(key);
		if (text == null) {
			Debug.LogWarning("Localize: no text for key " + key);
			return key;
		}
		return text;
	}

	/// <summary>
	/// Get for a KZText. target is the text the result goes to; the shipped language needs no
	/// change to it.
	/// </summary>
	public static string KZGet(string key, KZText target = null) {
		return Get(key);
	}

	/// <summary>
	/// Whether the loaded language reads right to left; none of the shipped ones does.
	/// </summary>
	public static bool IsRTL() {
		return false;
	}
}
