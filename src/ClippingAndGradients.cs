using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the clipping and gradient shader of this object's sprite or UI graphic: each property
/// is pushed to the material's shader property of the same name (clip from the top, bottom and
/// right, gradient bands and a shine band, as fractions of the sprite).
/// </summary>
public class ClippingAndGradients : MonoBehaviour {
	private float m_clipUp;
	private float m_clipDown;
	private float m_clipRight;
	private float m_minGrad;
	private float m_maxGrad;
	private float m_minRightGrad;
	private float m_maxRightGrad;
	private float m_shineSize;
	private float m_shinePos;
	private float m_shaderChange;
	private Material m_forcedMaterial;

	public float _ClipUp { get { return m_clipUp; } set { m_clipUp = value; SetFloat("_ClipUp", value); } }
	public float _ClipDown { get { return m_clipDown; } set { m_clipDown = value; SetFloat("_ClipDown", value); } }
	public float _ClipRight { get { return m_clipRight; } set { m_clipRight = value; SetFloat("_ClipRight", value); } }
	public float _MinGrad { get { return m_minGrad; } set { m_minGrad = value; SetFloat("_MinGrad", value); } }
	public float _MaxGrad { get { return m_maxGrad; } set { m_maxGrad = value; SetFloat("_MaxGrad", value); } }
	public float _MinRightGrad { get { return m_minRightGrad; } set { m_minRightGrad = value; SetFloat("_MinRightGrad", value); } }
	public float _MaxRightGrad { get { return m_maxRightGrad; } set { m_maxRightGrad = value; SetFloat("_MaxRightGrad", value); } }
	public float _ShineSize { get { return m_shineSize; } set { m_shineSize = value; SetFloat("_ShineSize", value); } }
	public float _ShinePos { get { return m_shinePos; } set { m_shinePos = value; SetFloat("_ShinePos", value); } }

	/// <summary>
	/// Picks the shader variant (the damaged-building flash sets 1).
	/// </summary>
	public float ShaderChange { get { return m_shaderChange; } set { m_shaderChange = value; SetFloat("_ShaderChange", value); } }

	/// <summary>
	/// Draws with this material instead of the renderer's own and applies every value to it; null
	/// stops forcing one.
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
			ApplyAll();
		}
	}

	void OnEnable() {
		ApplyAll();
	}

	private void ApplyAll() {
		SetFloat("_ClipUp", m_clipUp);
		SetFloat("_ClipDown", m_clipDown);
		SetFloat("_ClipRight", m_clipRight);
		SetFloat("_MinGrad", m_minGrad);
		SetFloat("_MaxGrad", m_maxGrad);
		SetFloat("_MinRightGrad", m_minRightGrad);
		SetFloat("_MaxRightGrad", m_maxRightGrad);
		SetFloat("_ShineSize", m_shineSize);
		SetFloat("_ShinePos", m_shinePos);
		SetFloat("_ShaderChange", m_shaderChange);
	}

	private void SetFloat(string property, float value) {
		Material material = CurrentMaterial();
		if (material != null) {
			material.SetFloat(property, value);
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
