// Stand-in for the Spine runtime (Spine, Spine.Unity): tracks play named animations of a fixed plain length over engine time and raise Complete; no bones.
using System.Collections.Generic;
using UnityEngine;

namespace Spine {
    public class TrackEntry {
        internal readonly int trackIndex;
        internal readonly string animationName;
        internal readonly bool loop;
        internal float time;
        public event AnimationState.TrackEntryDelegate Complete;

        internal TrackEntry(int trackIndex, string animationName, bool loop) {
            this.trackIndex = trackIndex;
            this.animationName = animationName;
            this.loop = loop;
        }
        internal void RaiseComplete() { Complete?.Invoke(this); }
    }

    public class AnimationState {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        /// <summary>Every animation lasts this long (seconds): there is no animation data.</summary>
        public const float AnimationDuration = 1f;
        readonly Dictionary<int, TrackEntry> tracks = new Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) {
            var entry = new TrackEntry(trackIndex, animationName, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        // Advances every track; a track ends after one duration unless it loops, which completes again each duration.
        internal void Update(float delta, Skeleton skeleton) {
            foreach (TrackEntry entry in new List<TrackEntry>(tracks.Values)) {
                float before = entry.time;
                entry.time += delta;
                skeleton.pose = entry.animationName;
                int completions = (int)(entry.time / AnimationDuration) - (int)(before / AnimationDuration);
                if (!entry.loop && completions > 0) {
                    if (tracks.TryGetValue(entry.trackIndex, out TrackEntry current) && current == entry) tracks.Remove(entry.trackIndex);
                    entry.RaiseComplete();
                }
                else for (int i = 0; i < completions; i++) entry.RaiseComplete();
            }
        }
    }

    public class Skeleton {
        /// <summary>The animation whose pose the skeleton holds; null is the setup pose.</summary>
        internal string pose;
        public void SetToSetupPose() { pose = null; }
    }
}

namespace Spine.Unity {
    public class SkeletonAnimation : MonoBehaviour {
        AnimationState animationState;
        Skeleton skeleton;
        int owner;   // the instance that made them: an instantiated copy starts its own state and skeleton

        void Init() {
            if (owner == GetInstanceID()) return;
            owner = GetInstanceID();
            animationState = new AnimationState();
            skeleton = new Skeleton();
        }
        public AnimationState state { get { Init(); return animationState; } }
        public Skeleton Skeleton { get { Init(); return skeleton; } }

        // It draws through the object's MeshRenderer.
        void Awake() {
            Init();
            if (gameObject.GetComponents<MeshRenderer>().Length == 0) gameObject.AddComponent<MeshRenderer>();
        }
        void Update() { state.Update(Time.deltaTime, Skeleton); }
    }
}
