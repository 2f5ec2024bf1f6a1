/*
 * Makes a cloud follow a planet's rotation. Each frame it eases its z rotation a tenth of the way
 * toward the planet's angle plus an offset that drifts by CloudSpeed degrees per second.
 */
using UnityEngine;

public class CloudRotation : MonoBehaviour {
	public GameObject Planet;
	public float CloudSpeed;
	
	private float angle;
	private float angleOffset;

	void Awake() {
		angleOffset = 0;
		angle = this.transform.rotation.eulerAngles.z;
	}

	void Start () {
		
	}
	
	void Update () {
		
		angleOffset -= Time.deltaTime * CloudSpeed;
		// Keeps the offset between -360 and 0 so it does not grow without bound.
		if (angleOffset < -360) angleOffset += 360;
		
		
		angle = this.transform.rotation.eulerAngles.z;
		var necessaryChange = Planet.transform.rotation.eulerAngles.z - angle + angleOffset;
		var necessaryChange2 = necessaryChange - 360;
		var necessaryChange3 = necessaryChange + 360;
		// Chooses whichever of the raw difference and its ±360 forms is smallest, so the cloud
		// turns the short way. For example, a cloud at 350°, a planet at 10° and offset 0 give
		// -340; adding 360 gives 20, which is chosen.
		if (Mathf.Abs(necessaryChange2) < Mathf.Abs(necessaryChange)) necessaryChange = necessaryChange2;
		if (Mathf.Abs(necessaryChange3) < Mathf.Abs(necessaryChange)) necessaryChange = necessaryChange3;
		
		// Moving a tenth of the gap each frame eases the motion; the 20° gap above gives a 2°
		// step, and the speed depends on frame rate.
		necessaryChange /= 10.0f;
		
		angle += necessaryChange;
		this.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		
	}
}
