// Stand-in for the touch library (TouchController, TouchZone): one zone covers the screen and follows the engine's input (a touch is the left mouse button).
using System.Collections.Generic;
using UnityEngine;

public enum TouchCoordSys { Raw }

public class TouchController : MonoBehaviour {
    readonly List<TouchZone> zones = new List<TouchZone>();
    int zonesOwner;   // the instance that made them: an instantiated copy starts its own zones

    public TouchZone GetZone(int id) {
        if (zonesOwner != GetInstanceID()) { zones.Clear(); zonesOwner = GetInstanceID(); }
        while (zones.Count <= id) zones.Add(new TouchZone());
        return zones[id];
    }
}

public class TouchZone {
    int frame = -1;
    bool touching, pressedNow, justPressed, justReleased, dragged;
    Vector2 start, last, delta, velocity, releasedVelocity;

    // Movement beyond this many pixels from the press point makes the touch a drag.
    static float DragThreshold { get { return Screen.dpi * 0.05f; } }

    // Reads the input once a frame, when the zone is first asked in that frame.
    void Poll() {
        if (frame == Time.frameCount) return;
        frame = Time.frameCount;
        bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0), held = Input.GetMouseButton(0);
        Vector2 pos = Input.mousePosition;
        justPressed = justReleased = false;
        delta = Vector2.zero;
        if (down || (held && !touching)) {
            touching = justPressed = true;
            dragged = false;
            start = last = pos;
            velocity = Vector2.zero;
        }
        if (touching) {
            delta = pos - last;
            last = pos;
            if (!dragged && (pos - start).magnitude > DragThreshold) dragged = true;
            // Smoothed over the frames that the touch is held; the release frame adds no move.
            if (held && !up && !justPressed && Time.deltaTime > 0f) {
                Vector2 now = delta / Time.deltaTime;
                velocity = velocity == Vector2.zero ? now : Vector2.Lerp(velocity, now, 0.5f);
            }
            if (up || !held) {
                touching = false;
                justReleased = true;
                releasedVelocity = dragged ? velocity : Vector2.zero;
            }
        }
        pressedNow = touching;
    }

    public bool JustUniPressed() { Poll(); return justPressed; }
    public bool UniPressed() { Poll(); return pressedNow; }
    public bool UniDragged() { Poll(); return pressedNow && dragged; }
    public bool JustUniReleased() { Poll(); return justReleased; }
    // The drag's move since the previous frame, in screen pixels (Raw).
    public Vector2 GetUniDragDelta(TouchCoordSys coordSys) { Poll(); return dragged ? delta : Vector2.zero; }
    // The drag's speed when it was released, in screen pixels a second.
    public Vector2 GetReleasedUniDragVel() { Poll(); return releasedVelocity; }
}
