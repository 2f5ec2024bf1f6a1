using UnityEngine;

/// <summary>
/// The clipping and gradient values of this object's sprite shader: clip from the top, bottom and
/// right, gradient bands and a shine band, as fractions of the sprite. The shader reads them
/// under the same names.
/// </summary>
public class ClippingAndGradients : MonoBehaviour {
	public float _ClipUp;
	public float _ClipDown;
	public float _ClipRight;
	public float _MinGrad;
	public float _MaxGrad;
	public float _MinRightGrad;
	public float _MaxRightGrad;
	public float _ShineSize;
	public float _ShinePos;

	/// <summary>
	/// Picks the shader variant (the damaged-building flash sets 1).
	/// </summary>
	public float ShaderChange;

	/// <summary>
	/// A material to draw with instead of the sprite's own; null draws with its own.
	/// </summary>
	public Material ForceMaterial { get; set; }
}
