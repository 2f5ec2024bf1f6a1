/*
 * Renders a UI text object into a sprite. The text is temporarily scaled up sixteenfold, moved to
 * the origin with no rotation and put, with its canvas, on a render layer. A camera moved to a
 * given position then draws it alone. The pixels pass through a shared render texture that
 * InitTmpRenderTexture must create before any Create call and ReleaseTempRenderTexture frees.
 * Everything changed is restored, and the returned object sits at the text's original position and
 * rotation, scaled by 1/16.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public static class TextToSprite
{
    private const string RenderLayerName = "GlowRenderLayer";
    /// <summary>
    /// Shared by every Create call, so its size is fixed from the camera given at init time.
    /// </summary>
    private static RenderTexture tmpRenderTexture;

    public static void InitTmpRenderTexture(Camera camera) {
        // A quarter of the camera's size, truncated: 1080 × 0.25 = 270.
        int tempRenderTextureHeight = (int)(camera.pixelHeight * 0.25f);
        int tempRenderTextureWidth = (int)(camera.pixelWidth * 0.25f);
        tmpRenderTexture = RenderTexture.GetTemporary(tempRenderTextureWidth, tempRenderTextureHeight);
    }

    public static void ReleaseTempRenderTexture() {
        RenderTexture.ReleaseTemporary(tmpRenderTexture);
    }

    public static GameObject Create(GameObject original, Canvas canvas, Camera camera, Vector3 cameraPosition)
    {
        //camera
        Camera tempTextCamera = camera;

        //save original positions and prepare for render
		Vector3 oriPosition = original.transform.position;
		Quaternion oriRotation = original.transform.rotation;
		Vector3 oriCameraPosition = camera.transform.position;

		// Renders at 16× scale; both the text and the new sprite object are divided by 16 at the
		// end.
		original.transform.localScale = original.transform.localScale * 16;

        int tempRenderTextureWidth = tmpRenderTexture.width;
        int tempRenderTextureHeight = tmpRenderTexture.height;

		camera.transform.position = cameraPosition;
        original.transform.position = Vector3.zero;
		original.transform.rotation = Quaternion.identity;

        //prepare result
	    GameObject go = new GameObject();
	    SpriteRenderer resultSpriteRenderer = go.AddComponent<SpriteRenderer>();

        //save original target texture
        var originalTargetTexture = tempTextCamera.targetTexture;

        //save original layer and switch layer for rendering shadow
        int effectCameraLayerIndex = LayerMask.NameToLayer(RenderLayerName);
        int originalLayerIndex = original.layer;
        int originalCanvasLayerIndex = canvas.gameObject.layer;
        original.layer = effectCameraLayerIndex;
		// The canvas joins the render layer along with the text, since the camera culls every
		// other layer.
		canvas.gameObject.layer = effectCameraLayerIndex;

		// Only direct children are moved to the render layer; deeper descendants keep their layer
		// and are culled.
		foreach (Transform child in original.transform) {
			child.gameObject.layer = effectCameraLayerIndex;
		}

        //setup camera to ignore all layers except effect layer + save original
        Color originalBackgroundColor = tempTextCamera.backgroundColor;
        int originalCullingMask = tempTextCamera.cullingMask;
        CameraClearFlags originalClearFlags = tempTextCamera.clearFlags;

        tempTextCamera.clearFlags = CameraClearFlags.SolidColor;
        tempTextCamera.backgroundColor = new Color(0f, 0f, 0f, 0f); ;
        tempTextCamera.cullingMask = 1 << effectCameraLayerIndex;

        //render to texture
	    tempTextCamera.targetTexture = tmpRenderTexture;
	    RenderTexture oldRenderTexture = RenderTexture.active;
	    RenderTexture.active = tempTextCamera.targetTexture;

	    tempTextCamera.Render();

        // Copy the pixels from the RenderTexture to the new Texture
        Texture2D texture2D = new Texture2D(tempRenderTextureWidth, tempRenderTextureHeight);
        texture2D.ReadPixels(new Rect(0, 0, tempRenderTextureWidth, tempRenderTextureHeight), 0, 0);
        texture2D.Apply();

        //clean up
        RenderTexture.active = oldRenderTexture;

        //set up the new Sprite
        Rect r = new Rect(0, 0, tempRenderTextureWidth, tempRenderTextureHeight);
        float depth = original.transform.position.z - tempTextCamera.transform.position.z;
		// Same perspective-based pixels per unit as the glow sprite; with the text at the origin,
		// depth is minus the camera's z, so a camera at z = -10 gives depth 10.
		Sprite resultSprite = Sprite.Create(texture2D, r, Vector2.one / 2f, tempTextCamera.pixelHeight / (Mathf.Tan(tempTextCamera.fieldOfView * Mathf.Deg2Rad * 0.5f) * depth * 2f), 5, SpriteMeshType.Tight);
	    resultSpriteRenderer.sprite = resultSprite;
	    // Takes the canvas's sorting order and layer so the sprite draws where the canvas did.
	    resultSpriteRenderer.sortingOrder = canvas.sortingOrder;
	    resultSpriteRenderer.sortingLayerID = canvas.sortingLayerID;

        tempTextCamera.targetTexture = originalTargetTexture;
        tempTextCamera.backgroundColor = originalBackgroundColor;
        tempTextCamera.cullingMask = originalCullingMask;
        tempTextCamera.clearFlags = originalClearFlags;

        //switch back to original layer
        original.layer = originalLayerIndex;
		canvas.gameObject.layer = originalCanvasLayerIndex;

		foreach (Transform child in original.transform) {
			child.gameObject.layer = originalLayerIndex;
		}

		// Restores camera position, then the text's position, rotation and scale.
		camera.transform.position = oriCameraPosition;
		original.transform.position = oriPosition;
		original.transform.rotation = oriRotation;
		original.transform.localScale = original.transform.localScale / 16;
		go.transform.position = oriPosition;
		go.transform.rotation = oriRotation;
		// A new GameObject starts at scale 1, so this leaves it at 1/16 to offset the 16× render.
		go.transform.localScale = go.transform.localScale / 16;

	    return go;
	}
}
