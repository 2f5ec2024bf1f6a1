using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While enabled, this object's sprite or UI graphic is drawn in one flat color (the shader's
/// _UniformColor, on through _UniformColorAmount 1); disabled it is drawn as it is.
/// </summary>
public class UniformColor : MonoBehaviour {
	public Color color = Color.white;

	void OnEnable() {
		Material material = CurrentMaterial();
		if (material != null) {
			material.SetColor("_UniformColor", color);
			material.SetFloat("_UniformColorAmount", 1f);
		}
	}

	void OnDisable() {
		Material material = CurrentMaterial();
		if (material != null) {
			material.SetFloat("_UniformColorAmount", 0f);
		}
	}

	private Material CurrentMaterial() {
		foreach (Renderer renderer in GetComponents<Renderer>()) {
			return renderer.material;
		}
		foreach (Graphic graphic in GetComponents<Graphic>()) {
			return graphic.material;
		}
		return null;
	}
}
