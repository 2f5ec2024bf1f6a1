/*
 * Builds a glow sprite for a GameObject by rendering it alone through a given camera into a
 * quarter-size texture. Create moves the object to the origin and puts it and its direct children
 * on the glow layer with the Unlit/GlowOutlineShader and a mask colour. It then points the camera
 * at that layer with a transparent clear and its Blur enabled, renders, and copies the pixels into
 * a sprite on a new GameObject. Camera, layers, shaders and position are restored afterwards, and
 * the glow is placed at the object's original position, one sorting step behind or in front.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

public static class SpriteGlow
{
    private const string GlowRenderLayerName = "GlowRenderLayer";
    private static Material glowMaterial;
    /// <summary>
    /// Loads the glow material on first use and reuses it afterwards.
    /// </summary>
    private static Material GlowMaterial
    {
        get
        {
            glowMaterial = glowMaterial ?? Resources.Load<Material>("Shaders/glowMaterial");
            return glowMaterial;
        }
    }
    public static GameObject Create(GameObject original, Camera glowCamera, Color maskedColor, bool front=false)
    {
        //camera
        Camera tempGlowCamera = glowCamera;

        //save original positions and prepare for render
		Vector3 oriPosition = original.transform.position;
        // Integer division; a 1920×1080 camera gives a 480×270 texture.
        int tempRenderTextureWidth = tempGlowCamera.pixelWidth / 4;
        int tempRenderTextureHeight = tempGlowCamera.pixelHeight / 4;
        // With the object at the origin, the depth used for the sprite scale below is measured
        // from z = 0.
        original.transform.position = Vector3.zero;

        CheckEnvironment(original, tempGlowCamera);

        //prepare result
	    GameObject go = new GameObject();
	    SpriteRenderer resultSpriteRenderer = go.AddComponent<SpriteRenderer>();

        //prepare needed buffers
        var tempRenderTexture = RenderTexture.GetTemporary(tempRenderTextureWidth, tempRenderTextureHeight);
        Blur blurComponent = tempGlowCamera.GetComponent<Blur>();

        //save original target texture
        var originalTargetTexture = tempGlowCamera.targetTexture;

        //save original layer and switch layer for rendering shadow
        int effectCameraLayerIndex = LayerMask.NameToLayer(GlowRenderLayerName);
        int originalLayerIndex = original.layer;
        var originalMaterial = original.GetComponent<Renderer>().material;

        original.layer = effectCameraLayerIndex;
		// Stores each renderer's shader so it can be put back after rendering; it covers the
		// object and its direct children only, not deeper descendants.
		var dict = new Dictionary<GameObject, Shader> ();
		dict.Add (original, originalMaterial.shader);

        originalMaterial.shader = Shader.Find("Unlit/GlowOutlineShader");
        originalMaterial.SetColor("_MaskedColor", maskedColor);

		foreach (Transform child in original.transform) {
			child.gameObject.layer = effectCameraLayerIndex;
			// Every direct child needs a Renderer, or this line fails.
			var material = child.gameObject.GetComponent<Renderer>().material;
			dict.Add (child.gameObject, material.shader);
			material.shader = Shader.Find ("Unlit/GlowOutlineShader");
			material.SetColor ("_MaskedColor", maskedColor);
		}

        //setup camera to ignore all layers except effect layer + save original
        Color originalBackgroundColor = tempGlowCamera.backgroundColor;
        int originalCullingMask = tempGlowCamera.cullingMask;
        CameraClearFlags originalClearFlags = tempGlowCamera.clearFlags;

        tempGlowCamera.clearFlags = CameraClearFlags.SolidColor;
        tempGlowCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
        // The camera sees only the glow layer, so the texture holds just the outlined object over
        // transparent black.
        tempGlowCamera.cullingMask = 1 << effectCameraLayerIndex;
        blurComponent.enabled = true;

        //render to texture
	    tempGlowCamera.targetTexture = tempRenderTexture;
	    RenderTexture oldRenderTexture = RenderTexture.active;
	    // ReadPixels reads from the active render texture, so it must point at the camera's target
	    // before the copy.
	    RenderTexture.active = tempGlowCamera.targetTexture;

	    tempGlowCamera.Render();

        // Copy the pixels from the RenderTexture to the new Texture
        Texture2D texture2D = new Texture2D(tempRenderTextureWidth, tempRenderTextureHeight);
        texture2D.ReadPixels(new Rect(0, 0, tempRenderTextureWidth, tempRenderTextureHeight), 0, 0);
        texture2D.Apply();

        //clean up
        RenderTexture.active = oldRenderTexture;

        //set up the new Sprite
        Rect r = new Rect(0, 0, tempRenderTextureWidth, tempRenderTextureHeight);
        float depth = original.transform.position.z - tempGlowCamera.transform.position.z;
        // Pixels per unit matches the camera's perspective at the object's depth: visible height
        // is 2·tan(fov/2)·depth, so a 1080-pixel-high camera, 60° field of view and depth 10 give
        // 1080 / 11.55 ≈ 93.5; pivot is centred, extrude 5, tight mesh.
        Sprite resultSprite = Sprite.Create(texture2D, r, Vector2.one / 2f, tempGlowCamera.pixelHeight / (Mathf.Tan(tempGlowCamera.fieldOfView * Mathf.Deg2Rad * 0.5f) * depth * 2f), 5, SpriteMeshType.Tight);
	    resultSpriteRenderer.sprite = resultSprite;
        resultSpriteRenderer.material = GlowMaterial;
	    // One sorting step behind the original by default, or one in front when front is true, in
	    // the same sorting layer.
	    resultSpriteRenderer.sortingOrder = original.GetComponent<Renderer>().sortingOrder + (front ? 1 : -1);
	    resultSpriteRenderer.sortingLayerID = original.GetComponent<Renderer>().sortingLayerID;

        tempGlowCamera.targetTexture = originalTargetTexture;
        tempGlowCamera.backgroundColor = originalBackgroundColor;
        tempGlowCamera.cullingMask = originalCullingMask;
        tempGlowCamera.clearFlags = originalClearFlags;
        blurComponent.enabled = false;

        //switch back to original layer
        original.layer = originalLayerIndex;
        originalMaterial.shader = dict [original];

		foreach (Transform child in original.transform) {
			child.gameObject.layer = originalLayerIndex;
			var material = child.gameObject.GetComponent<Renderer> ().material;
			material.shader = dict [child.gameObject];
		}

        // The temporary texture can go back to the pool because its pixels were already copied
        // into texture2D.
        RenderTexture.ReleaseTemporary(tempRenderTexture);

        original.transform.position = oriPosition;
        go.transform.position = oriPosition;
	    return go;
	}

    private static void CheckEnvironment(GameObject original, Camera glowCamera) {
    }
}
