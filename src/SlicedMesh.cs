using UnityEngine;

/// <summary>
/// A nine-sliced quad, such as the upgrade beam: the width can change at run time while the
/// height and the slices' borders keep their size.
/// </summary>
public class SlicedMesh : MonoBehaviour {
	[SerializeField]
	private float m_width = 1f;

	[SerializeField]
	private float m_height = 1f;

	public float Width {
		get { return m_width; }
		set { m_width = value; }
	}

	public float Height {
		get { return m_height; }
	}
}
