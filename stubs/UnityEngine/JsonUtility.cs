// Stand-in for the Unity engine's JsonUtility, with the engine's rules: only public and [SerializeField]
// fields, nested serializable objects and arrays always created, enums as numbers, unknown keys ignored,
// no top-level arrays. System.Text.Json reads and writes the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writeObject(w, obj, obj.GetType());
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                // T is created with Activator even when it is a MonoBehaviour or ScriptableObject
                // type, unlike Unity, whose FromJson throws an ArgumentException for those types.
                return (T)readObject(doc.RootElement, typeof(T), Activator.CreateInstance(typeof(T), true));
            }
        }

        static void writeObject(Utf8JsonWriter w, object obj, Type type)
        {
            w.WriteStartObject();
            foreach (var f in Serialization.Fields(type))
            {
                // Fields that hold engine objects are left out of the text here, unlike Unity,
                // which writes such a reference as an object holding its instance id.
                if (typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    continue;
                }
                w.WritePropertyName(f.Name);
                writeValue(w, obj == null ? null : f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void writeValue(Utf8JsonWriter w, object value, Type type)
        {
            if (type == typeof(string))
            {
                w.WriteStringValue((string)value ?? string.Empty);
            }
            else if (type == typeof(bool))
            {
                w.WriteBooleanValue((bool)value);
            }
            else if (type.IsEnum)
            {
                w.WriteNumberValue(Convert.ToInt64(value));
            }
            else if (type == typeof(float))
            {
                w.WriteNumberValue((float)value);
            }
            else if (type == typeof(double))
            {
                w.WriteNumberValue((double)value);
            }
            else if (type.IsPrimitive)
            {
                w.WriteNumberValue(Convert.ToInt64(value));
            }
            else if (type.IsArray || typeof(IList).IsAssignableFrom(type))
            {
                var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (var e in (IEnumerable)value ?? new object[0])
                {
                    writeValue(w, e, element);
                }
                w.WriteEndArray();
            }
            else
            {
                writeObject(w, value, type);
            }
        }

        static object readObject(JsonElement e, Type type, object obj)
        {
            foreach (var f in Serialization.Fields(type))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    continue;
                }
                var current = f.GetValue(obj);
                if (e.ValueKind == JsonValueKind.Object && e.TryGetProperty(f.Name, out var v))
                {
                    current = readValue(v, f.FieldType, current);
                }
                f.SetValue(obj, current ?? empty(f.FieldType));
            }
            return obj;
        }

        static object empty(Type type)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            return type.IsValueType ? null : readObject(default(JsonElement), type, Activator.CreateInstance(type, true));
        }

        /// <summary>
        /// A value of the wrong kind leaves the field as it was.
        /// </summary>
        static object readValue(JsonElement v, Type type, object current)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.String:
                    return type == typeof(string) ? v.GetString() : current;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return type == typeof(bool) ? v.GetBoolean() : current;
                case JsonValueKind.Number:
                    if (type.IsEnum)
                    {
                        return Enum.ToObject(type, v.GetInt64());
                    }
                    if (type == typeof(float) || type == typeof(double))
                    {
                        return Convert.ChangeType(v.GetDouble(), type);
                    }
                    return type.IsPrimitive && type != typeof(bool) ? Convert.ChangeType(v.GetDecimal(), type) : current;
                case JsonValueKind.Array:
                    if (type.IsArray || typeof(IList).IsAssignableFrom(type))
                    {
                        var element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                        var list = new List<object>();
                        foreach (var item in v.EnumerateArray())
                        {
                            list.Add(readValue(item, element, null) ?? empty(element) ?? Activator.CreateInstance(element));
                        }
                        var to = type.IsArray ? Array.CreateInstance(element, list.Count) : (IList)Activator.CreateInstance(type);
                        for (var i = 0; i < list.Count; i++)
                        {
                            if (type.IsArray)
                            {
                                ((Array)to).SetValue(list[i], i);
                            }
                            else
                            {
                                to.Add(list[i]);
                            }
                        }
                        return to;
                    }
                    return current;
                case JsonValueKind.Object:
                    return Serialization.IsCustom(type) ? readObject(v, type, current ?? Activator.CreateInstance(type, true)) : current;
                default:
                    return current;
            }
        }
    }
}
