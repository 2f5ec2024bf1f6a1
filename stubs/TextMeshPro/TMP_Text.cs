// Stand-in for TextMesh Pro (TMPro): text components that hold their text, strip rich-text tags and measure it plainly.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
    public class FaceInfo {
        public float PointSize;
    }

    public class TMP_FontAsset : Object {
        public FaceInfo fontInfo { get; internal set; } = new FaceInfo();
        internal static readonly TMP_FontAsset Default = new TMP_FontAsset { name = "Default SDF", fontInfo = new FaceInfo { PointSize = 36 } };
    }

    public class TMP_Text : MaskableGraphic, ILayoutElement {
        static readonly Regex Tag = new Regex("<[^<>]*>");
        string content = "";
        string parsed;

        public string text { get { return content; } set { content = value ?? ""; parsed = null; } }
        public TMP_FontAsset font { get; set; } = TMP_FontAsset.Default;
        public float fontSize { get; set; } = 36;

        // The text as shown: rich-text tags removed (<br> is a line break).
        string Parse() { return Tag.Replace(Regex.Replace(content, "<br>", "\n", RegexOptions.IgnoreCase), ""); }
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { parsed = Parse(); }
        public string GetParsedText() { return parsed ?? (parsed = Parse()); }

        // Plain measure: half an em (fontSize) for each character of the longest line, 1.2 em a line.
        public Vector2 GetPreferredValues() {
            string[] lines = GetParsedText().Split('\n');
            return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }
        public float preferredWidth { get { return GetPreferredValues().x; } }

        // The mesh renderer that draws a world-space text or a sub-mesh, added when missing.
        internal static Renderer RendererOf(GameObject go) {
            return go.GetComponents<Renderer>().FirstOrDefault() ?? go.AddComponent<MeshRenderer>();
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text {
        public int sortingOrder { get { return RendererOf(gameObject).sortingOrder; } set { RendererOf(gameObject).sortingOrder = value; } }
    }

    public class TMP_SubMesh : MonoBehaviour {
        public Renderer renderer { get { return TMP_Text.RendererOf(gameObject); } }
    }
}
