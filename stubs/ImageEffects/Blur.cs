// Stand-in for the Standard Assets image effect Blur (UnityStandardAssets.ImageEffects): switched on and off with `enabled`; nothing is drawn to blur.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
    public class Blur : MonoBehaviour { }
}
