// Stand-in for UnityEngine.JsonUtility: JSON of the public and [SerializeField] fields of [Serializable] types, as Unity's
// serializer sees them (lists, arrays, nested classes, enums as numbers; no properties, dictionaries or [NonSerialized]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Set while Resources reads a data file: a string where an engine object is due is its Resources path.
        internal static Func<Type, string, object> AssetPath;

        static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fs)) return fs;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(Declared).OrderBy(f => f.MetadataToken))
                        if (IsEngine(t) && t.IsValueType ? !f.IsStatic : World.Serialized(f))
                            list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || t == typeof(string) || t.IsArray || obj is IList) return "{}";
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(w, obj, 0);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth < 10)
                foreach (var f in Fields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.FieldType, f.GetValue(obj), depth);
                }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type type, object v, int depth)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (type == typeof(float)) { var f = (float)v; if (float.IsNaN(f) || float.IsInfinity(f)) w.WriteNumberValue(0); else w.WriteNumberValue(f); return; }
            if (type == typeof(double)) { var d = (double)v; if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteNumberValue(0); else w.WriteNumberValue(d); return; }
            if (type == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (type == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            var elem = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (elem != null)
            {
                w.WriteStartArray();
                if (v != null) foreach (var x in (IList)v) WriteValue(w, elem, x, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (v == null) v = New(type);
            if (v == null) { w.WriteStartObject(); w.WriteEndObject(); return; }
            WriteObject(w, v, depth + 1);
        }

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.IsAbstract || t.IsInterface) return null;
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            var obj = New(type);
            using (var doc = Parse(json)) obj = Populate(obj, doc.RootElement);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            using (var doc = Parse(json)) Populate(objectToOverwrite, doc.RootElement);
        }

        static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        static object Populate(object obj, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) return obj;
            foreach (var f in Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out var p))
                    f.SetValue(obj, Read(f.FieldType, p, f.GetValue(obj)));
            return obj;
        }

        static object Read(Type type, JsonElement e, object existing)
        {
            try
            {
                if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? existing : e.GetRawText();
                if (type == typeof(bool)) return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False ? e.GetBoolean() : e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : existing;
                if (type.IsEnum)
                {
                    if (e.ValueKind == JsonValueKind.Number) return Enum.ToObject(type, e.GetInt64());
                    if (e.ValueKind == JsonValueKind.String && Enum.TryParse(type, e.GetString(), out var ev)) return ev;
                    return existing;
                }
                if (type.IsPrimitive || type == typeof(decimal))
                {
                    if (e.ValueKind != JsonValueKind.Number) return existing;
                    if (type == typeof(float)) return e.GetSingle();
                    if (type == typeof(double)) return e.GetDouble();
                    if (type == typeof(decimal)) return e.GetDecimal();
                    if (type == typeof(ulong)) return e.GetUInt64();
                    if (type == typeof(char)) return (char)e.GetInt32();
                    return Convert.ChangeType(e.TryGetInt64(out var l) ? l : (long)e.GetDouble(), type, CultureInfo.InvariantCulture);
                }
                if (typeof(Object).IsAssignableFrom(type)) return AssetPath != null && e.ValueKind == JsonValueKind.String ? AssetPath(type, e.GetString()) : existing;
                var elem = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (elem != null)
                {
                    if (e.ValueKind != JsonValueKind.Array) return existing;
                    var items = e.EnumerateArray().Select(x => Read(elem, x, elem.IsValueType ? Activator.CreateInstance(elem) : null)).ToList();
                    if (type.IsArray) { var a = Array.CreateInstance(elem, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var x in items) list.Add(x);
                    return list;
                }
                if (e.ValueKind == JsonValueKind.Null) return type.IsValueType ? existing : null;
                if (e.ValueKind != JsonValueKind.Object) return existing;
                return Populate(existing ?? New(type), e);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException) { return existing; }
        }
    }
}
