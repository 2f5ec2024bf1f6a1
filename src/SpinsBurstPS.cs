/*
 * Configures a particle burst effect through setters that each return the component, so calls can
 * be chained after instantiation. The particle system is cached in Awake, so setters that use it
 * need Awake to have run. Spin and sparkle counts become schedules of bursts spaced by a delay,
 * and SetDestroy passes the lifetime to Utils.Destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpinsBurstPS : MonoBehaviour {

    private ParticleSystem ps;
    
    void Awake() {
        ps = GetComponent<ParticleSystem>();
    }

    public SpinsBurstPS SetStartPosition(Vector3 pos) {
        transform.position = pos;

        return this;
    }

    public SpinsBurstPS SetRotation(Quaternion rotation) {
        transform.rotation = rotation;

        return this;
    }

    public SpinsBurstPS SetStartLifetime(float startLifetime) {
        ps.startLifetime = startLifetime;

        return this;
    }

    public SpinsBurstPS SetSpinsAmount(int amount, float burstDelay=0.2f) {
        List<ParticleSystem.Burst> bursts = new List<ParticleSystem.Burst>();

        for(int i=0; i<amount; i++) {
            // Burst i fires at burstDelay × i with one particle: amount 3 and delay 0.2 give
            // bursts at 0, 0.2 and 0.4 s; amount 0 sets no bursts.
            bursts.Add(new ParticleSystem.Burst(burstDelay * bursts.Count, 1));
        }

        ps.emission.SetBursts(bursts.ToArray());

        return this;
    }

    public SpinsBurstPS SetAngle(float angle) {
        // The shape module is a handle onto the system, so setting a property on this local copy
        // changes the particle system.
        var shape = ps.shape;
        shape.angle = angle;

        return this;
    }

    public SpinsBurstPS SetRadius(float radius) {
        var shape = ps.shape;
        shape.radius = radius;

        return this;
    }

    public SpinsBurstPS SetSparklesAmount(int amount, float burstDelay = 0.2f) {
        List<ParticleSystem.Burst> bursts = new List<ParticleSystem.Burst>();

        for(int i=0; i<amount; i++) {
            // Same timing as SetSpinsAmount but six particles per burst, applied to the child
            // named SU Sparkle Emit.
            bursts.Add(new ParticleSystem.Burst(burstDelay * bursts.Count, 6));
        }

        transform.Find("SU Sparkle Emit").GetComponent<ParticleSystem>().emission.SetBursts(bursts.ToArray());

        return this;
    }

    public SpinsBurstPS SetSortingOrder(int order) {
        GetComponent<Renderer>().sortingOrder = order;

        return this;
    }

    public SpinsBurstPS SetDestroy(float seconds) {
        Utils.Destroy(gameObject, seconds);

        return this;
    }

}
