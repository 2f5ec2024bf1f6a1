// Stand-in for Dark Tonic's MasterAudio: buses with mute state and volumes (fades over engine time); played sounds are logged, nothing is heard.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {
    public class GroupBus {
        public string busName;
        public bool isMuted;
        float from = 1f, to = 1f, fadeStart, fadeTime;

        public GroupBus(string busName) { this.busName = busName; }

        // During a fade the volume moves linearly from its start to its target over engine time.
        public float volume {
            get {
                if (fadeTime <= 0f || Time.time >= fadeStart + fadeTime) return to;
                return Mathf.Lerp(from, to, (Time.time - fadeStart) / fadeTime);
            }
            set { from = to = value; fadeTime = 0f; }
        }
        internal void FadeTo(float target, float seconds) {
            from = volume;
            to = target;
            fadeStart = Time.time;
            fadeTime = seconds;
        }
    }

    public class SoundGroupVariation {
        readonly string soundName;
        public float fadeOutTime;
        internal SoundGroupVariation(string soundName) { this.soundName = soundName; }
        /// <summary>
        /// This only logs; a real variation fades its playing clip out over fadeOutTime.
        /// </summary>
        public void FadeOutNow() { Debug.Log("MasterAudio: fade out " + soundName + " over " + fadeOutTime + " s"); }
    }

    public class PlaySoundResult {
        public SoundGroupVariation ActingVariation { get; internal set; }
    }

    public class MasterAudio : MonoBehaviour {
        static readonly Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();

        static MasterAudio() { Engine.Resetting += () => buses.Clear(); }

        public static GroupBus GrabBusByName(string busName) {
            // A name with no bus yet creates one here, so this never returns null; MasterAudio
            // itself returns null for a bus it does not have.
            if (!buses.TryGetValue(busName, out GroupBus bus)) buses[busName] = bus = new GroupBus(busName);
            return bus;
        }
        public static void MuteBus(string busName) { GrabBusByName(busName).isMuted = true; Debug.Log("MasterAudio: mute bus " + busName); }
        public static void UnmuteBus(string busName) { GrabBusByName(busName).isMuted = false; Debug.Log("MasterAudio: unmute bus " + busName); }
        public static void FadeBusToVolume(string busName, float newVolume, float fadeTime) {
            GroupBus bus = GrabBusByName(busName);
            if (fadeTime <= 0f) bus.volume = newVolume;
            else bus.FadeTo(newVolume, fadeTime);
            Debug.Log("MasterAudio: fade bus " + busName + " to " + newVolume + " over " + fadeTime + " s");
        }
        public static void StartPlaylist(string playlistName) { Debug.Log("MasterAudio: start playlist " + playlistName); }

        public static void PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null) {
            Play(sType, volumePercentage, pitch, delaySoundTime, variationName);
        }
        public static PlaySoundResult PlaySound(string sType) {
            Play(sType, 1f, null, 0f, null);
            return new PlaySoundResult { ActingVariation = new SoundGroupVariation(sType) };
        }

        static void Play(string sType, float volume, float? pitch, float delay, string variation) {
            Debug.Log("MasterAudio: play " + sType + (variation != null ? " variation " + variation : "")
                + (volume != 1f ? " volume " + volume : "") + (pitch.HasValue ? " pitch " + pitch.Value : "")
                + (delay > 0f ? " after " + delay.ToString("0.##") + " s" : ""));
        }
    }
}
