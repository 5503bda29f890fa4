// Stand-in for GameDevWare.Serialization: MsgPack over the MessagePack package's reader/writer, Json over Newtonsoft.Json.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MessagePack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameDevWare.Serialization {
    /// <summary>
    /// Only SuppressTypeInformation is defined here, unlike GameDevWare's SerializationOptions,
    /// which also has flags such as PrettyPrint.
    /// </summary>
    [Flags]
    public enum SerializationOptions { None = 0, SuppressTypeInformation = 2 }

    /// <summary>A dictionary that keeps its keys in insertion order.</summary>
    public class IndexedDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
        readonly Dictionary<TKey, TValue> map = new Dictionary<TKey, TValue>();
        readonly List<TKey> keys = new List<TKey>();
        public TValue this[TKey key] {
            get => map[key];
            set { if (!map.ContainsKey(key)) keys.Add(key); map[key] = value; }
        }
        public ICollection<TKey> Keys => keys.AsReadOnly();
        public ICollection<TValue> Values => keys.Select(k => map[k]).ToList();
        public int Count => keys.Count;
        public bool IsReadOnly => false;
        public void Add(TKey key, TValue value) { map.Add(key, value); keys.Add(key); }
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public void Clear() { map.Clear(); keys.Clear(); }
        public bool Contains(KeyValuePair<TKey, TValue> item) => map.TryGetValue(item.Key, out TValue v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
        public bool ContainsKey(TKey key) => map.ContainsKey(key);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int index) { foreach (var kv in this) array[index++] = kv; }
        public bool Remove(TKey key) => map.Remove(key) && keys.Remove(key);
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public bool TryGetValue(TKey key, out TValue value) => map.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
            foreach (TKey k in keys.ToList()) yield return new KeyValuePair<TKey, TValue>(k, map[k]);
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class MsgPack {
        public static void Serialize<T>(T value, Stream stream, SerializationOptions options = SerializationOptions.None) {
            var buffer = new ArrayBufferWriter<byte>();
            var writer = new MessagePackWriter(buffer);
            Write(ref writer, value, (options & SerializationOptions.SuppressTypeInformation) == 0);
            writer.Flush();
            stream.Write(buffer.WrittenSpan);
        }

        public static T Deserialize<T>(Stream stream) {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            var reader = new MessagePackReader(bytes.ToArray());
            return (T)Values.ToType(Read(ref reader), typeof(T));
        }

        static void Write(ref MessagePackWriter w, object value, bool typeInfo) {
            switch (value) {
                case null: w.WriteNil(); break;
                case string s: w.Write(s); break;
                case bool b: w.Write(b); break;
                case byte[] bytes: w.Write(bytes); break;
                case Enum e: w.Write(e.ToString()); break;
                case sbyte or short or int or long: w.Write(Convert.ToInt64(value)); break;
                case byte or ushort or uint or ulong: w.Write(Convert.ToUInt64(value)); break;
                case float f: w.Write(f); break;
                case double or decimal: w.Write(Convert.ToDouble(value)); break;
                case IDictionary dict:
                    w.WriteMapHeader(dict.Count);
                    foreach (DictionaryEntry entry in dict) { Write(ref w, entry.Key, typeInfo); Write(ref w, entry.Value, typeInfo); }
                    break;
                case IEnumerable<KeyValuePair<string, object>> pairs:
                    w.WriteMapHeader(pairs.Count());
                    foreach (var kv in pairs) { w.Write(kv.Key); Write(ref w, kv.Value, typeInfo); }
                    break;
                case IEnumerable list:
                    var items = list.Cast<object>().ToList();
                    w.WriteArrayHeader(items.Count);
                    foreach (object item in items) Write(ref w, item, typeInfo);
                    break;
                default:
                    // Any other object is a map of its public fields and readable properties.
                    Type type = value.GetType();
                    var members = Values.Members(type).Where(m => !(m is PropertyInfo p) || p.CanRead).ToList();
                    bool named = typeInfo && !type.Name.Contains("AnonymousType");
                    w.WriteMapHeader(members.Count + (named ? 1 : 0));
                    if (named) { w.Write("_type"); w.Write(type.FullName); }
                    foreach (MemberInfo m in members) {
                        w.Write(m.Name);
                        Write(ref w, m is FieldInfo fi ? fi.GetValue(value) : ((PropertyInfo)m).GetValue(value), typeInfo);
                    }
                    break;
            }
        }

        static object Read(ref MessagePackReader r) {
            switch (r.NextMessagePackType) {
                case MessagePackType.Nil: r.ReadNil(); return null;
                case MessagePackType.Boolean: return r.ReadBoolean();
                case MessagePackType.Integer:
                    if (r.NextCode == MessagePackCode.UInt64) {
                        ulong u = r.ReadUInt64();
                        return u <= long.MaxValue ? Values.Narrow((long)u) : u;
                    }
                    return Values.Narrow(r.ReadInt64());
                case MessagePackType.Float: return r.NextCode == MessagePackCode.Float32 ? r.ReadSingle() : (object)r.ReadDouble();
                case MessagePackType.String: return r.ReadString();
                case MessagePackType.Binary: return r.ReadBytes()?.ToArray();
                case MessagePackType.Array:
                    int count = r.ReadArrayHeader();
                    var list = new List<object>(count);
                    for (int i = 0; i < count; i++) list.Add(Read(ref r));
                    return list;
                case MessagePackType.Map:
                    int n = r.ReadMapHeader();
                    var map = new IndexedDictionary<string, object>();
                    for (int i = 0; i < n; i++) {
                        string key = Convert.ToString(Read(ref r), CultureInfo.InvariantCulture);
                        map[key] = Read(ref r);
                    }
                    return map;
                default:
                    throw new InvalidDataException("Unsupported MessagePack value: " + r.NextMessagePackType);
            }
        }
    }

    public static class Json {
        public static void Serialize(object value, Stream stream) {
            using var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true);
            // Newtonsoft writes no _type member here, and no options are taken. This is unlike
            // GameDevWare's Json, which adds _type to objects unless SuppressTypeInformation is
            // set.
            JsonSerializer.CreateDefault().Serialize(writer, value);
        }

        public static T Deserialize<T>(string json) {
            var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return (T)Values.ToType(Plain(JToken.ReadFrom(reader)), typeof(T));
        }

        static object Plain(JToken token) {
            switch (token) {
                case JObject o:
                    var map = new IndexedDictionary<string, object>();
                    foreach (var p in o.Properties()) map[p.Name] = Plain(p.Value);
                    return map;
                case JArray a: return a.Select(Plain).ToList();
                case JValue v: return v.Value is long l ? Values.Narrow(l) : v.Value;
                default: return null;
            }
        }
    }

    /// <summary>Turns decoded plain values (maps, lists, numbers...) into the type a caller asks for.</summary>
    static class Values {
        internal static object Narrow(long l) => l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;

        internal static IEnumerable<MemberInfo> Members(Type type) =>
            type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0));

        internal static object ToType(object value, Type type) {
            if (value == null || type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (value is IndexedDictionary<string, object> map) {
                object result = Activator.CreateInstance(type);
                Type dictType = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
                if (dictType != null) {
                    Type[] kv = dictType.GetGenericArguments();
                    MethodInfo add = dictType.GetMethod("Add");
                    foreach (var entry in map) add.Invoke(result, new[] { ToType(entry.Key, kv[0]), ToType(entry.Value, kv[1]) });
                    return result;
                }
                foreach (var entry in map) {
                    // A _type entry matches no member and is skipped, so the requested type is
                    // built even when the data names a subclass. This is unlike GameDevWare, which
                    // creates the type that _type names.
                    MemberInfo m = Members(type).FirstOrDefault(x => x.Name == entry.Key);
                    if (m is FieldInfo f) f.SetValue(result, ToType(entry.Value, f.FieldType));
                    else if (m is PropertyInfo p && p.CanWrite) p.SetValue(result, ToType(entry.Value, p.PropertyType));
                }
                return result;
            }
            if (value is List<object> list) {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                Array items = Array.CreateInstance(element, list.Count);
                for (int i = 0; i < list.Count; i++) items.SetValue(ToType(list[i], element), i);
                if (type.IsArray) return items;
                var result = (IList)Activator.CreateInstance(type);
                foreach (object item in items) result.Add(item);
                return result;
            }
            throw new InvalidCastException("Cannot read " + value.GetType().Name + " as " + type.Name);
        }
    }
}
