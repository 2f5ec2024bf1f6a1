using UnityEngine;

/// <summary>
/// While enabled, this object's sprite is drawn in one flat color.
/// </summary>
public class UniformColor : MonoBehaviour {
}
