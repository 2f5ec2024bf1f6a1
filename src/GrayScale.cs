using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grays out this object's sprite or UI graphic through its material's _EffectAmount (0 full
/// color, 1 fully gray). Enabled it applies the amount; disabled or removed it gives back full
/// color.
/// </summary>
public class GrayScale : MonoBehaviour {
	private float m_effectAmount = 1f;
	private Material m_forcedMaterial;

	public float _EffectAmount {
		get { return m_effectAmount; }
		set {
			m_effectAmount = value;
			if (enabled) {
				SetEffectAmount(value);
			}
		}
	}

	/// <summary>
	/// Draws with this material instead of the renderer's own; null stops forcing one.
	/// </summary>
	public Material ForceMaterial {
		set {
			m_forcedMaterial = value;
			if (value != null) {
				foreach (Renderer renderer in GetComponents<Renderer>()) {
					renderer.material = value;
				}
				foreach (Graphic graphic in GetComponents<Graphic>()) {
					graphic.material = value;
				}
			}
			SetEffectAmount(enabled ? m_effectAmount : 0f);
		}
	}

	void OnEnable() {
		SetEffectAmount(m_effectAmount);
	}

	void OnDisable() {
		SetEffectAmount(0f);
	}

	private void SetEffectAmount(float value) {
		Material material = CurrentMaterial();
		if (material != null) {
			material.SetFloat("_EffectAmount", value);
		}
	}

	/// <summary>
	/// The forced material, else the renderer's or the graphic's own; null when the object has
	/// neither.
	/// </summary>
	private Material CurrentMaterial() {
		if (m_forcedMaterial != null) {
			return m_forcedMaterial;
		}
		foreach (Renderer renderer in GetComponents<Renderer>()) {
			return renderer.material;
		}
		foreach (Graphic graphic in GetComponents<Graphic>()) {
			return graphic.material;
		}
		return null;
	}
}
