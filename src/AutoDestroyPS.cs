/*
 * Destroys its GameObject through Utils.Destroy as soon as its ParticleSystem, children included,
 * is no longer alive.
 */
using UnityEngine;

public class AutoDestroyPS : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {
        if(!GetComponent<ParticleSystem>().IsAlive()) {
            Utils.Destroy(gameObject, 0f);
        }
	}
}
