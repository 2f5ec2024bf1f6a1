// Stand-in for the Boomlagoon JSON library: parses with System.Text.Json and writes compact JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Boomlagoon.JSON
{
    public enum JSONValueType { String, Number, Object, Array, Boolean, Null }

    public class JSONValue
    {
        public JSONValueType Type { get; private set; }
        public string Str { get; private set; }
        public double Number { get; private set; }
        public bool Boolean { get; private set; }
        public JSONObject Obj { get; private set; }
        public JSONArray Array { get; private set; }
        public int Int { get { return (int)Number; } }

        private JSONValue(JSONValueType type) { Type = type; }

        internal static JSONValue NullValue() { return new JSONValue(JSONValueType.Null); }

        public static implicit operator JSONValue(string s) { return s == null ? NullValue() : new JSONValue(JSONValueType.String) { Str = s }; }
        public static implicit operator JSONValue(double d) { return new JSONValue(JSONValueType.Number) { Number = d }; }
        public static implicit operator JSONValue(bool b) { return new JSONValue(JSONValueType.Boolean) { Boolean = b }; }
        public static implicit operator JSONValue(JSONObject o) { return o == null ? NullValue() : new JSONValue(JSONValueType.Object) { Obj = o }; }
        public static implicit operator JSONValue(JSONArray a) { return a == null ? NullValue() : new JSONValue(JSONValueType.Array) { Array = a }; }

        internal static JSONValue FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Object: return JSONObject.FromElement(e);
                case JsonValueKind.Array: return JSONArray.FromElement(e);
                default: return NullValue();
            }
        }

        internal static bool IsParseError(Exception e)
        {
            return e is JsonException || e is ArgumentException;
        }

        internal void Write(StringBuilder sb)
        {
            switch (Type)
            {
                case JSONValueType.String: WriteString(sb, Str); break;
                case JSONValueType.Number:
                    sb.Append(double.IsFinite(Number) ? Number.ToString("R", CultureInfo.InvariantCulture) : "null"); break;
                case JSONValueType.Boolean: sb.Append(Boolean ? "true" : "false"); break;
                case JSONValueType.Object: Obj.Write(sb); break;
                case JSONValueType.Array: Array.Write(sb); break;
                default: sb.Append("null"); break;
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }
    }

    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

        /// <summary>Returns null when the text is not valid JSON or not an object.</summary>
        public static JSONObject Parse(string text)
        {
            try
            {
                using (var doc = JsonDocument.Parse(text))
                {
                    return doc.RootElement.ValueKind == JsonValueKind.Object ? FromElement(doc.RootElement) : null;
                }
            }
            catch (Exception e) when (JSONValue.IsParseError(e))
            {
                return null;
            }
        }

        internal static JSONObject FromElement(JsonElement e)
        {
            var obj = new JSONObject();
            foreach (var p in e.EnumerateObject()) obj.Add(p.Name, JSONValue.FromElement(p.Value));
            return obj;
        }

        /// <summary>Sets the key, replacing an existing value in place.</summary>
        public void Add(string key, JSONValue value)
        {
            if (!values.ContainsKey(key)) keys.Add(key);
            values[key] = value ?? JSONValue.NullValue();
        }

        /// <summary>Null when the key is absent.</summary>
        public JSONValue this[string key]
        {
            get { JSONValue v; return values.TryGetValue(key, out v) ? v : null; }
            set { Add(key, value); }
        }

        public bool ContainsKey(string key) { return values.ContainsKey(key); }

        public void Remove(string key)
        {
            if (values.Remove(key)) keys.Remove(key);
        }

        // Getters give the type's default (null, 0, false) when the key is absent.
        public string GetString(string key) { var v = this[key]; return v == null ? null : v.Str; }
        public double GetNumber(string key) { var v = this[key]; return v == null ? 0 : v.Number; }
        public int GetInt(string key) { return (int)GetNumber(key); }
        public long GetLong(string key) { return (long)GetNumber(key); }
        public float GetFloat(string key) { return (float)GetNumber(key); }
        public bool GetBoolean(string key) { var v = this[key]; return v != null && v.Boolean; }
        public JSONObject GetObject(string key) { var v = this[key]; return v == null ? null : v.Obj; }
        public JSONArray GetArray(string key) { var v = this[key]; return v == null ? null : v.Array; }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
        {
            foreach (var k in keys) yield return new KeyValuePair<string, JSONValue>(k, values[k]);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0) sb.Append(',');
                JSONValue.WriteString(sb, keys[i]);
                sb.Append(':');
                values[keys[i]].Write(sb);
            }
            sb.Append('}');
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }
    }

    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> items = new List<JSONValue>();

        /// <summary>Returns null when the text is not valid JSON or not an array.</summary>
        public static JSONArray Parse(string text)
        {
            try
            {
                using (var doc = JsonDocument.Parse(text))
                {
                    return doc.RootElement.ValueKind == JsonValueKind.Array ? FromElement(doc.RootElement) : null;
                }
            }
            catch (Exception e) when (JSONValue.IsParseError(e))
            {
                return null;
            }
        }

        internal static JSONArray FromElement(JsonElement e)
        {
            var arr = new JSONArray();
            foreach (var item in e.EnumerateArray()) arr.Add(JSONValue.FromElement(item));
            return arr;
        }

        public void Add(JSONValue value) { items.Add(value ?? JSONValue.NullValue()); }

        public int Length { get { return items.Count; } }

        public JSONValue this[int index] { get { return items[index]; } }

        public IEnumerator<JSONValue> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                items[i].Write(sb);
            }
            sb.Append(']');
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }
    }
}
