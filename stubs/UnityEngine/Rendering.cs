// Stand-in for Unity's rendering, animation and physics components. Nothing is drawn or simulated:
// they hold the values the scripts set and read; a camera projects points; a 2D collider overlaps
// at its object's world position.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Shader : Object {
        /// <summary>
        /// This stub never gives null and returns a new shader for any name, unlike Unity, which
        /// gives null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        Material() { }   // a material asset loaded from Resources
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; properties = new Dictionary<string, object>(source.properties); name = source.name; }
        public Shader shader { get; set; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { return properties.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
    }

    public class Texture : Object {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture {
        byte[] png;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // Keeps the image's bytes; the size is read from a PNG header.
        public bool LoadImage(byte[] data) {
            png = data;
            if (data != null && data.Length > 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            // Any non-null data counts as loaded here, unlike Unity, which returns false when the
            // data cannot be decoded.
            return data != null;
        }
        /// <summary>
        /// This returns the bytes given to LoadImage, or an empty array, not the texture's current
        /// pixels; ReadPixels below copies nothing, unlike Unity, which reads from the active
        /// render target.
        /// </summary>
        public byte[] EncodeToPNG() { return png ?? new byte[0]; }
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0)); } }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) {
            return Create(texture, rect, pivot, pixelsPerUnit);
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture == null ? "" : texture.name };
        }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public struct Bounds {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
        public bool Contains(Vector3 p) {
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        }
    }

    public class Font : Object { }

    public class Renderer : Component {
        Material own;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Material material {
            // Unity also makes the new copy the renderer's sharedMaterial; here sharedMaterial
            // keeps pointing at the original.
            get { if (own == null) own = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial); return own; }
            set { own = value; sharedMaterial = value; }
        }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        /// <summary>
        /// The bounds come from the object's position and scale here, not from its mesh or sprite
        /// as in Unity.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public class MeshRenderer : Renderer { }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour {
        public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return (float)pixelWidth / pixelHeight; } }
        public Rect pixelRect { get { return new Rect(0, 0, pixelWidth, pixelHeight); } }
        public void Render() { }

        // Half the visible height at a distance in front of the camera.
        float HalfHeight(float distance) {
            return orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }
        public Vector3 WorldToViewportPoint(Vector3 world) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float h = HalfHeight(local.z);
            return new Vector3(0.5f + local.x / (2 * h * aspect), 0.5f + local.y / (2 * h), local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 viewport) {
            float h = HalfHeight(viewport.z);
            var local = new Vector3((viewport.x - 0.5f) * 2 * h * aspect, (viewport.y - 0.5f) * 2 * h, viewport.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 world) {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 screen) {
            return ViewportToWorldPoint(new Vector3(screen.x / pixelWidth, screen.y / pixelHeight, screen.z));
        }
    }

    public class Canvas : Behaviour {
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
    }

    public class CanvasGroup : Behaviour {
        public bool interactable { get; set; } = true;
    }

    public class RuntimeAnimatorController : Object { }

    // The current state: a placeholder clip of one second, played from when the animator was made
    // (past 1 once it has played its length).
    public struct AnimatorStateInfo {
        internal float played;
        public float normalizedTime { get { return played / length; } }
        public float length { get { return 1f; } }
    }

    // Keeps the controller and parameters the scripts set; its state plays a placeholder clip.
    public class Animator : Behaviour {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly float madeAt = Time.time;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetTrigger(string name) { parameters[name] = true; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void Play(string stateName) { }
        public void Rebind() { parameters.Clear(); }
        public void StopPlayback() { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { played = Time.time - madeAt }; }
    }

    // Plays for its duration, and is alive until its last particles' lifetime has passed.
    public class ParticleSystem : Component {
        public struct Burst {
            public float time;
            public short minCount;
            public Burst(float time, short count) { this.time = time; minCount = count; }
        }
        public struct ShapeModule {
            internal ParticleSystem ps;
            public float angle { get { return ps.shapeAngle; } set { ps.shapeAngle = value; } }
            public float radius { get { return ps.shapeRadius; } set { ps.shapeRadius = value; } }
        }
        public struct EmissionModule {
            internal ParticleSystem ps;
            public void SetBursts(Burst[] bursts) { ps.bursts = bursts; }
        }

        internal Burst[] bursts = new Burst[0];
        internal float shapeAngle = 25f, shapeRadius = 1f;
        float emitUntil = -1f, aliveUntil = -1f;
        public ShapeModule shape { get { return new ShapeModule { ps = this }; } }
        public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
        public float duration { get; set; } = 1f;
        public float startSize { get; set; } = 1f;
        public float startLifetime { get; set; } = 1f;
        public void Play() { emitUntil = Time.time + duration; aliveUntil = emitUntil + startLifetime; }
        public void Stop() { emitUntil = Time.time; aliveUntil = Mathf.Min(aliveUntil, Time.time + startLifetime); }
        public bool IsAlive() { return Time.time < aliveUntil; }
    }

    public class Collider2D : Behaviour {
        public Vector2 offset { get; set; }
        public virtual Vector2 Size { get { return Vector2.one; } }
        public Bounds bounds {
            get {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position + (Vector3)offset, new Vector3(Size.x * Mathf.Abs(s.x), Size.y * Mathf.Abs(s.y), float.MaxValue));
            }
        }
        /// <summary>
        /// This tests an axis-aligned box that ignores the object's rotation, unlike Unity, which
        /// tests the collider's actual rotated shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point) { return enabled && bounds.Contains(new Vector3(point.x, point.y, transform.position.z)); }
    }
    public class BoxCollider2D : Collider2D {
        public Vector2 size { get; set; } = Vector2.one;
        public override Vector2 Size { get { return size; } }
    }

    public class HingeJoint2D : Behaviour {
        public bool useLimits { get; set; }
        public bool useMotor { get; set; }
    }
}
