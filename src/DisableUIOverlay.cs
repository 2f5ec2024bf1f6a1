/*
 * Reparents this object under UIRoot without keeping its world position, and points its child
 * canvas at the UI camera.
 */
using UnityEngine;

public class DisableUIOverlay : MonoBehaviour
{
    private void Start()
    {
        transform.SetParent(GameObject.Find("UIRoot").transform, false);
        GetComponentInChildren<Canvas>().worldCamera = GameManager.Instance.uiCamera;
    }
}
