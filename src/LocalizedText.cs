using UnityEngine;
using TMPro;

/// <summary>
/// Shows the localized text of key on this object's text, a KZText or else a TextMeshProUGUI,
/// searched from this object down.
/// </summary>
public class LocalizedText : MonoBehaviour {
	[SerializeField]
	private string m_key;

	public string key {
		set {
			m_key = value;
			Apply();
		}
	}

	void Start() {
		// A key set in the prefab is shown once the object starts.
		if (!string.IsNullOrEmpty(m_key)) {
			Apply();
		}
	}

	private void Apply() {
		KZText kzText = GetComponentInChildren<KZText>(true);
		if (kzText != null) {
			kzText.text = Localize.KZGet(m_key, kzText);
			return;
		}

		TextMeshProUGUI tmpText = GetComponentInChildren<TextMeshProUGUI>(true);
		if (tmpText != null) {
			tmpText.text = Localize.Get(m_key);
		}
	}
}
