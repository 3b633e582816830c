// Stand-in for Unity's JsonUtility: JSON to and from an object's serializable fields, by Unity's rules.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10; // Unity's limit on nested serializable classes
        static readonly ConcurrentDictionary<Type, FieldInfo[]> cache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        static object FromJson(string json, Type type)
        {
            using (JsonDocument doc = Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                object obj = Create(type);
                Fill(obj, doc.RootElement, 0);
                return obj;
            }
        }

        public static string ToJson(object obj)
        {
            var ms = new MemoryStream();
            var opt = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using (var w = new Utf8JsonWriter(ms, opt)) WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static JsonDocument Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            try { return JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        // Public and [SerializeField] fields, base class first, in declaration order; the engine's classes add none.
        static FieldInfo[] Fields(Type type) => cache.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType)
                 && !(typeof(Object).IsAssignableFrom(c) && c.Assembly == typeof(Object).Assembly); c = c.BaseType)
                chain.Insert(0, c);
            return chain.SelectMany(c => c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    .OrderBy(f => f.MetadataToken)).ToArray();
        });

        // string, bool, numbers and enums (an enum's type code is its underlying type's).
        static bool IsLeaf(Type t)
        {
            TypeCode c = Type.GetTypeCode(t);
            return c == TypeCode.String || c == TypeCode.Boolean || (c >= TypeCode.SByte && c <= TypeCode.Double);
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        static bool Supported(Type t, int depth)
        {
            if (IsLeaf(t)) return true;
            if (t.IsArray || IsList(t))
            {
                Type e = ElementType(t);
                return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && Supported(e, depth);
            }
            return depth < MaxDepth && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System");
        }

        static object Create(Type t)
        {
            return Activator.CreateInstance(t, true); // field initializers run
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!Supported(f.FieldType, depth)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.FieldType, f.GetValue(obj), depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, Type t, object v, int depth)
        {
            TypeCode c = Type.GetTypeCode(t);
            if (c == TypeCode.String) w.WriteStringValue((string)v ?? "");
            else if (c == TypeCode.Boolean) w.WriteBooleanValue((bool)v);
            else if (c == TypeCode.Single) w.WriteNumberValue((float)v);
            else if (c == TypeCode.Double) w.WriteNumberValue((double)v);
            else if (IsLeaf(t)) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t.IsArray || IsList(t))
            {
                w.WriteStartArray();
                if (v != null) foreach (object x in (IList)v) WriteValue(w, ElementType(t), x, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Create(t), depth + 1); // Unity has no null for a serializable class
        }

        static void Fill(object obj, JsonElement json, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement v) && Supported(f.FieldType, depth)
                    && TryRead(f.FieldType, v, depth, out object x))
                    f.SetValue(obj, x);
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        // False (a value of the wrong kind) leaves the field as it was.
        static bool TryRead(Type t, JsonElement v, int depth, out object r)
        {
            r = null;
            JsonValueKind k = v.ValueKind;
            TypeCode c = Type.GetTypeCode(t);
            string s = k == JsonValueKind.String ? v.GetString() : null;
            if (k == JsonValueKind.Null) return !t.IsValueType;
            if (c == TypeCode.String)
            {
                r = s ?? v.GetRawText();
                return k != JsonValueKind.Object && k != JsonValueKind.Array;
            }
            if (c == TypeCode.Boolean)
            {
                r = k == JsonValueKind.True;
                return k == JsonValueKind.True || k == JsonValueKind.False;
            }
            if (c == TypeCode.Single || c == TypeCode.Double)
            {
                if (k != JsonValueKind.Number || !v.TryGetDouble(out double d)) return false;
                r = c == TypeCode.Single ? (object)(float)d : d;
                return true;
            }
            if (IsLeaf(t))
            {
                if (k != JsonValueKind.Number || !v.TryGetDecimal(out decimal m)) return false;
                r = Convert.ChangeType(decimal.Truncate(m), c, CultureInfo.InvariantCulture);
                if (t.IsEnum) r = Enum.ToObject(t, r);
                return true;
            }
            if (t.IsArray || IsList(t))
            {
                if (k != JsonValueKind.Array) return false;
                Type e = ElementType(t);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(e));
                foreach (JsonElement x in v.EnumerateArray())
                {
                    // An unreadable element is the type's default, and a class element is never null (as in Unity).
                    if (!TryRead(e, x, depth, out object y) || (y == null && !IsLeaf(e))) y = e == typeof(string) ? null : Create(e);
                    list.Add(y);
                }
                if (!t.IsArray) { r = list; return true; }
                Array a = Array.CreateInstance(e, list.Count);
                list.CopyTo(a, 0);
                r = a;
                return true;
            }
            if (k != JsonValueKind.Object) return false;
            r = Create(t);
            Fill(r, v, depth + 1);
            return true;
        }
    }
}
