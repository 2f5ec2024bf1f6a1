// Stand-in for the Heyzap ads SDK (Heyzap): a fetched incentivized ad becomes available and plays to its end.
using System;
using UnityEngine;

namespace Heyzap {
    public static class HeyzapAds {
        public const int FLAG_NO_OPTIONS = 0;
        public static void Start(string publisherId, int options) { Debug.Log("[Heyzap] Start " + publisherId + " options " + options); }
    }

    public static class HZIncentivizedAd {
        public delegate void AdDisplayListener(string state, string tag);
        const string Tag = "default";
        static bool available, fetching;
        static int generation;
        static AdDisplayListener listener;

        static HZIncentivizedAd() { Engine.Resetting += () => { available = fetching = false; listener = null; generation++; }; }

        public static void SetDisplayListener(AdDisplayListener displayListener) { listener = displayListener; }
        public static bool IsAvailable() { return available; }

        /// <summary>The ad is available from the next frame on, and the listener hears "available".</summary>
        public static void Fetch() {
            Debug.Log("[Heyzap] Fetch incentivized ad");
            if (available || fetching) return;
            fetching = true;
            NextFrame(() => {
                fetching = false;
                available = true;
                Raise("available");
            });
        }

        /// <summary>Plays the ad to its end, one state a frame: show, incentivized_result_complete, hide. Without an ad: failed.</summary>
        public static void Show() {
            Debug.Log("[Heyzap] Show incentivized ad");
            if (!available) { NextFrame(() => Raise("failed")); return; }
            available = false;
            Later(new[] { "show", "incentivized_result_complete", "hide" }, 0);
        }

        static void Later(string[] states, int i) {
            if (i < states.Length) NextFrame(() => { Raise(states[i]); Later(states, i + 1); });
        }

        // Engine.Post runs an action posted while the posted actions run in that same frame, so the
        // post is made at the end of this frame: the action runs in the next one (dropped after a Reset).
        static void NextFrame(Action action) {
            int gen = generation;
            Action handler = null;
            handler = () => {
                Engine.EndOfFrame -= handler;
                Engine.Post(() => { if (gen == generation) action(); });
            };
            Engine.EndOfFrame += handler;
        }

        static void Raise(string state) {
            Debug.Log("[Heyzap] incentivized ad: " + state);
            if (listener != null) listener(state, Tag);
        }
    }
}
