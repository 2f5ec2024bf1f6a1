/*
 * Loads prefabs, sprites, animator controllers and sprite sheets from Resources by path, and keeps
 * a static path-to-prefab cache for the prefabs listed in InitCache. GetGameObject returns a fresh
 * instance every time. The instance comes from the cached prefab when the path was cached,
 * otherwise from a new Resources load. Only InitCache fills the cache, so running it first decides
 * which paths skip the load.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using System;
using TMPro;

public class AssetUtils {

    private static Dictionary<string, GameObject> cachedObjects = new Dictionary<string, GameObject>();

    public static void InitCache () {
        CacheGameObject("Island/Upgrade/Beam");
        CacheGameObject("Island/Upgrade/SwishAnimation");

        CacheGameObject("Wheel/WheelCoinBurst_small");
        CacheGameObject("Wheel/WheelCoinBurst_medium");
        CacheGameObject("Wheel/WheelCoinBurst_large");
        CacheGameObject("Wheel/WheelCoinBurst_huge");
        CacheGameObject("Wheel/RouletteTilePrizePS");
    }

    static void CacheGameObject (string path) {
        cachedObjects[path] = Resources.Load<GameObject>(path);
        // Instantiates each cached prefab once and hands that copy to Utils.Destroy with a 0.2 s
        // delay; the dictionary keeps only the loaded prefab, and a repeated path overwrites its
        // entry.
        var go = UnityEngine.Object.Instantiate(cachedObjects[path]);
        Utils.Destroy(go, 0.2f);
    }

    public static GameObject GetGameObject (string path) {
        // Records the requested path in ErrorHandler's debug info before loading, so it is already
        // set if instantiation fails.
        ErrorHandler.Instance.errorDebugInfo["debug_GetGameObject_path"] = path;
        if(cachedObjects.ContainsKey(path)) {
            var cached = cachedObjects[path];
            var go = UnityEngine.Object.Instantiate(cached) as GameObject;
            // Only the cached path activates the instance, so a prefab saved inactive comes back
            // active here.
            go.SetActive(true);
            return go;
        }

        // Uncached paths are loaded again on every call and never added to the cache.
        return UnityEngine.Object.Instantiate(Resources.Load(path)) as GameObject;
    }

    public static Sprite GetSprite (string path) {
        Sprite car = Resources.Load<Sprite>(path);
        return car;
    }

    public static RuntimeAnimatorController GetAnimatorController (string path) {
        RuntimeAnimatorController animController = Resources.Load<RuntimeAnimatorController>(path);
        return animController;
    }

    public static Sprite[] GetSpritesFromAtlas (string path) {
        Sprite[] car = Resources.LoadAll<Sprite>(path);
        return car;
    }
}
