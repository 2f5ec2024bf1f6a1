/*
 * Component holding one inspector-set float, BeamOffsetX, with no behaviour of its own.
 */
using UnityEngine;

public class AdditionalParams : MonoBehaviour {
    public float BeamOffsetX;

}
