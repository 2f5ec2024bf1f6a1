// Stand-in for UnityEngine.Resources and Object.Instantiate's copy. There is no art and no prefab
// data: a load gives a blank placeholder named after the path's last part, carrying the scripts that
// Resources/Prefabs.json lists for it, with the values given there (an entry "-Type" names a script
// that the prefab lacks, which the placeholder must not make up; a sprite atlas is listed there as the
// names of its sprites); text assets are read from the Resources folder of the build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    /// <summary>
    /// Loads assets by path. Text assets come from files in the build's Resources folder. Prefabs
    /// and components are placeholder objects built once per path from Prefabs.json and cached, so
    /// later loads of that path give the same object. Placeholders fills a component's empty
    /// object-valued serialized fields with children named after them. Cloner copies a GameObject
    /// tree first, then copies the components' field values, remapping references that point inside
    /// the copied tree.
    /// </summary>
    public static class Resources {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static Dictionary<string, JsonElement> prefabs;
        internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(GameObject)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type) {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(TextAsset)) {
                string folder = Path.GetDirectoryName(Path.Combine(Folder, path));
                string file = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*").FirstOrDefault() : null;
                return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = name };
            }
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type)) {
                // Any path gives an object here, even one with no Prefabs.json entry, whereas
                // Unity's Resources.Load returns null when no asset is at the path.
                if (!loaded.TryGetValue(path, out Object prefab)) loaded[path] = prefab = MakePrefab(path, name);
                return type == typeof(GameObject) || type == typeof(Object) ? prefab : ((GameObject)prefab).GetComponent(type);
            }
            // Any other asset type gets a blank instance for any path; Unity returns null when
            // nothing is at the path.
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object {
            // Only names listed as an array in Prefabs.json come back, as blank objects; Unity
            // loads the assets actually found under the path.
            if (!Prefabs.TryGetValue(path, out JsonElement names) || names.ValueKind != JsonValueKind.Array) return new T[0];
            return names.EnumerateArray().Select(n => { var t = (T)Activator.CreateInstance(typeof(T), true); t.name = n.GetString(); return t; }).ToArray();
        }

        static Dictionary<string, JsonElement> Prefabs {
            get {
                if (prefabs == null) {
                    string file = Path.Combine(Folder, "Prefabs.json");
                    prefabs = File.Exists(file)
                        ? JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone())
                        : new Dictionary<string, JsonElement>();
                }
                return prefabs;
            }
        }

        static GameObject MakePrefab(string path, string name) {
            var root = new GameObject(name, true, true);
            if (Prefabs.TryGetValue(path, out JsonElement children) && children.ValueKind == JsonValueKind.Object)
                foreach (JsonProperty child in children.EnumerateObject()) {
                    Transform t = child.Name == "" ? root.transform : root.transform.Find(child.Name);
                    foreach (JsonElement script in child.Value.EnumerateArray()) AddScript(t.gameObject, script);
                }
            return root;
        }

        // A script is "TypeName" or { "type": "TypeName", "member": value, ... } (a prefab's serialized field or
        // property values; UnityEngine.Transform sets the object's own, a vector is { "x": .., "y": .., "z": .. }).
        static void AddScript(GameObject go, JsonElement script) {
            bool values = script.ValueKind == JsonValueKind.Object;
            string typeName = values ? script.GetProperty("type").GetString() : script.GetString();
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName.TrimStart('-'))).First(t => t != null);
            if (typeName[0] == '-') { (go.absent ??= new HashSet<Type>()).Add(type); return; }
            Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
            var options = new JsonSerializerOptions { IncludeFields = true };
            if (values)
                foreach (JsonProperty value in script.EnumerateObject().Where(p => p.Name != "type")) {
                    FieldInfo f = type.GetField(value.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (f != null) f.SetValue(c, value.Value.Deserialize(f.FieldType, options));
                    else {
                        PropertyInfo p = type.GetProperty(value.Name);
                        p.SetValue(c, value.Value.Deserialize(p.PropertyType, options));
                    }
                }
        }
    }

    public class TextAsset : Object {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
    }

    // What a placeholder does for the code that asks things of it (see Resources).
    internal static class Placeholders {
        static int depth;

        internal static bool CanAdd(Type type) {
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface && !typeof(Transform).IsAssignableFrom(type);
        }

        internal static Transform NewChild(Transform parent, string name) {
            var go = new GameObject(name, parent.gameObject.isAsset, true);
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        // Each null serialized field that holds a GameObject or a component gets a child named after it;
        // a sprite renderer gets its art, a blank sprite named after its object.
        internal static void FillFields(Component c) {
            if (c is SpriteRenderer r && r.sprite == null) r.sprite = new Sprite { name = c.name };
            if (depth > 6) return;
            depth++;
            try {
                foreach (FieldInfo f in Cloner.SerializedFields(c.GetType()))
                    if (f.GetValue(c) == null && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))) {
                        if (f.FieldType != typeof(GameObject) && !CanAdd(f.FieldType) && !typeof(Transform).IsAssignableFrom(f.FieldType)) continue;
                        Transform child = c.transform.FindExisting(f.Name) ?? NewChild(c.transform, f.Name);
                        object value = f.FieldType == typeof(GameObject) ? child.gameObject
                            : typeof(Transform).IsAssignableFrom(f.FieldType) ? child : (object)child.gameObject.GetComponent(f.FieldType);
                        f.SetValue(c, value);
                    }
            }
            finally { depth--; }
        }
    }

    // Object.Instantiate: a deep copy of the object with its components' field values.
    internal static class Cloner {
        static readonly Dictionary<Type, FieldInfo[]> serialized = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> allFields = new Dictionary<Type, FieldInfo[]>();

        // Fields that Unity serializes: public or [SerializeField], not static, not [NonSerialized].
        internal static FieldInfo[] SerializedFields(Type type) {
            if (!serialized.TryGetValue(type, out FieldInfo[] fields))
                serialized[type] = fields = Fields(type).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly).ToArray();
            return fields;
        }

        // The stand-ins' own components keep all their state in fields, so all of them are copied.
        static FieldInfo[] CopiedFields(Type type) {
            if (type.Assembly != typeof(Object).Assembly) return SerializedFields(type);
            if (!allFields.TryGetValue(type, out FieldInfo[] fields)) allFields[type] = fields = Fields(type).ToArray();
            return fields;
        }

        static IEnumerable<FieldInfo> Fields(Type type) {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace) {
            if (original is Component comp) {
                var go = (GameObject)Clone(comp.gameObject, parent, worldSpace);
                return go.components[comp.gameObject.components.IndexOf(comp)];
            }
            if (!(original is GameObject source)) {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            Engine.suppress++;
            try {
                clone = CopyTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform))
                        foreach (FieldInfo f in CopiedFields(from.GetType())) f.SetValue(pair.Value, CopyValue(f.GetValue(from), map));
                if (parent != null) clone.transform.SetParent(parent, worldSpace);
            }
            finally { Engine.suppress--; }
            foreach (Object o in map.Values.ToList())
                if (o is MonoBehaviour mb && mb.gameObject.activeInHierarchy) Engine.ComponentAdded(mb);
            return clone;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map) {
            var go = new GameObject(source.name, false, source.isPlaceholder) { layer = source.layer, tag = source.tag, absent = source.absent };
            go.SetActive(source.activeSelf);
            map[source] = go;
            Transform from = source.transform, to = go.transform;
            map[from] = to;
            to.localPosition = from.localPosition; to.localRotation = from.localRotation; to.localScale = from.localScale;
            if (from is RectTransform rf && to is RectTransform rt) {
                rt.sizeDelta = rf.sizeDelta; rt.pivot = rf.pivot; rt.anchorMin = rf.anchorMin; rt.anchorMax = rf.anchorMax;
            }
            foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed)) {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in from.children.Where(c => !c.destroyed))
                CopyTree(child.gameObject, map).transform.SetParent(to, false);
            return go;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map) {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            // Each UnityEvent field gets a new, empty event, so inspector-set listeners are not
            // carried into the copy, unlike Unity's Instantiate, which copies persistent
            // listeners.
            if (value is Events.UnityEventBase ev) return Activator.CreateInstance(ev.GetType(), true);
            if (value is Array array) {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType) {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            return value;
        }
    }
}
