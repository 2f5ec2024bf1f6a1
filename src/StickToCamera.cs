/*
 * Keeps the object at a fixed offset from the main camera in play and edit mode; LateUpdate
 * follows camera moves made in Update that frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StickToCamera : MonoBehaviour {

    public Vector3 m_posDelta;

	void LateUpdate () {
        transform.position = Camera.main.transform.position + m_posDelta;
	}
}
