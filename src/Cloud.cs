/*
 * Empty component; its Start and Update do nothing.
 */
using UnityEngine;

public class Cloud : MonoBehaviour {
	void Start () {
		
	}
	
	void Update () {
		
	}
}
