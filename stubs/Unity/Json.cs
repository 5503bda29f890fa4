// Stand-in for the field walk of Unity's JsonUtility: public and [SerializeField] fields of
// [Serializable] types, lists and arrays; no properties, no dictionaries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
    /// <summary>
    /// Serializes and fills objects field by field through reflection with System.Text.Json. Fields
    /// picks public or [SerializeField] fields that are not NonSerialized and have a supported
    /// type, walking from the root base type down. Write emits those fields as a JSON object, and
    /// Read parses the text and sets each field whose name is present, leaving the others as they
    /// were. A null string is written as an empty string, and a null nested object is written as a
    /// freshly made default one.
    /// </summary>
    internal static class JsonFields {
        static IEnumerable<FieldInfo> Fields(Type t) {
            var chain = new List<Type>();
            for (Type b = t; b != null && b != typeof(object) && b != typeof(Object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            return chain.SelectMany(b => b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType));
        }
        static bool Serializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            return t.IsSerializable || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        public static string Write(object obj, bool pretty) {
            if (obj == null) return "";
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = pretty, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
        static void WriteObject(Utf8JsonWriter w, object obj) {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(obj.GetType())) {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, object v, Type t) {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteRawValue(((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) w.WriteRawValue(((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (t.IsArray || typeof(IList).IsAssignableFrom(t)) {
                Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (object item in (IList)v) WriteValue(w, item, e);
                w.WriteEndArray();
            } else WriteObject(w, v ?? Create(t));
        }

        internal static object Create(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        public static object Read(string json, Type t, object target) {
            if (string.IsNullOrEmpty(json)) return target; // as Unity: nothing to read, nothing changed
            using JsonDocument doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            return ReadObject(doc.RootElement, t, target ?? Create(t));
        }
        static object ReadObject(JsonElement e, Type t, object target) {
            foreach (FieldInfo f in Fields(t))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
            return target;
        }
        static object ReadValue(JsonElement v, Type t, object current) {
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : current;
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || typeof(IList).IsAssignableFrom(t)) {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => ReadValue(x, et, null)).ToList() : new List<object>();
                IList list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++) if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
                return list;
            }
            return v.ValueKind == JsonValueKind.Object ? ReadObject(v, t, current ?? Create(t)) : current;
        }
    }
}
