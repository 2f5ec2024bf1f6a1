/*
 * Drifts background clouds left to right across this transform on random timers. Spawn reuses a
 * cloud whose move tween has finished, or instantiates a new one. It then gives the cloud a random
 * height, scale and travel time and tweens it linearly from -cloudInitPosX to cloudInitPosX. Start
 * places three clouds part-way along their paths, and Update spawns another each time a random
 * interval elapses.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class CloudsEnvironment : MonoBehaviour {

    public float minSpawnInterval;
    public float maxSpawnInterval;

    public float minCloudScale;
    public float maxCloudScale;

    public float minCloudPosY;
    public float maxCloudPosY;

    public float minCloudTravelDuration;
    public float maxCloudTravelDuration;

    public float cloudInitPosX;

    /// <summary>
    /// Starts at 0, so the first Update spawns a cloud at once.
    /// </summary>
    private float nextSpawnTime;
    private float lastSpawnY;
    
    private List<GameObject> clouds = new List<GameObject>();


    void Start () {
        for(int i=0; i<3; i++) {
            Spawn ();
        }
        foreach (var cloud in clouds) {
            // Jumps each starting cloud's tween to 20–80% of its duration so clouds are already
            // spread out; relies on Spawn having just started one tween per cloud.
            float duration = DOTween.TweensByTarget(cloud.transform, false)[0].Duration(true);
            DOTween.Goto(cloud.transform, UnityEngine.Random.Range(0.2f, 0.8f) * duration, true);
        }
	}
	
	void Update () {
        if(Time.time > nextSpawnTime) {
            nextSpawnTime = Time.time + UnityEngine.Random.Range (minSpawnInterval, maxSpawnInterval);
            Spawn ();
        }
	}

	void Spawn() {
        GameObject cloud = null;
	    // A cloud with no running tween has finished its path and is reused instead of
	    // instantiating another.
	    foreach(var c in clouds){
            if(!DOTween.IsTweening(c.transform)) {
                cloud = c;
                break;
            }
        }
        if(cloud == null) {
            cloud = AssetUtils.GetGameObject("UI/BackgroundCloud");
            cloud.transform.parent = transform;
            clouds.Add(cloud);
        }
        float posY = 0f;
	    // Tries up to ten heights for one more than 10 units from the previous cloud's; if none
	    // qualifies, the tenth pick is kept.
	    for (int i = 0; i < 10; i++) {
            posY = UnityEngine.Random.Range (minCloudPosY, maxCloudPosY);
	        if (Mathf.Abs(posY - lastSpawnY) > 10f) {
	            break;
	        }
        }
        lastSpawnY = posY;
        float scale = UnityEngine.Random.Range (minCloudScale, maxCloudScale);
        // Width gets an extra random 75–100% factor, so clouds vary in aspect as well as size.
        cloud.transform.localScale = new Vector3(UnityEngine.Random.Range(0.75f, 1f) * scale, scale, 1f);
        cloud.transform.localPosition = new Vector3(-cloudInitPosX, posY, 0f);

	    cloud.transform.DOLocalMoveX(cloudInitPosX, UnityEngine.Random.Range (minCloudTravelDuration, maxCloudTravelDuration))
	        .SetEase(Ease.Linear);
	}
}
