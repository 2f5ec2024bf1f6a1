/*
 * Declares an empty MonoBehaviour inside the UnityToolbag namespace.
 */
using UnityEngine;

namespace UnityToolbag
{
    public class SortingLayerExposed : MonoBehaviour {
    }

}
