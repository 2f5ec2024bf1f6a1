/*
 * Holds an integer Value and a Format string as component properties, with no behaviour.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class TweenTextHelper : MonoBehaviour {
	public int Value { get; set;}
	public string Format { get; set; }
}
