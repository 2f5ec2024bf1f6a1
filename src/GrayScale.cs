using UnityEngine;

/// <summary>
/// Grays out this object's sprite or UI graphic while enabled: _EffectAmount 0 is full color, 1
/// fully gray.
/// </summary>
public class GrayScale : MonoBehaviour {
	public float _EffectAmount = 1f;

	/// <summary>
	/// A material to draw with instead of the graphic's own; null draws with its own.
	/// </summary>
	public Material ForceMaterial { get; set; }
}
