// Stand-in for the Unity engine's serializer: which fields it keeps (public or [SerializeField], not
// [NonSerialized], of a type it can hold) and how it copies them. Instantiate and JsonUtility use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// The serialized fields of a type, base classes first, up to the engine's own Object.
        /// </summary>
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var found))
            {
                return found;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                var own = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        && IsSerializable(f.FieldType));
                list.InsertRange(0, own);
            }
            return fieldCache[type] = list.ToArray();
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                // An array or List whose element is itself an array or List passes this check,
                // unlike Unity, which does not serialize nested collections.
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            return IsCustom(t);
        }

        /// <summary>
        /// A [Serializable] class or struct of the game or the engine, held by value.
        /// </summary>
        internal static bool IsCustom(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition
                && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
            }
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out var copy) ? copy : o;
            }
            if (type.IsArray)
            {
                var from = (Array)value;
                var to = Array.CreateInstance(type.GetElementType(), from.Length);
                for (var i = 0; i < from.Length; i++)
                {
                    to.SetValue(CopyValue(from.GetValue(i), type.GetElementType(), map), i);
                }
                return to;
            }
            if (value is IList list && type.IsGenericType)
            {
                var to = (IList)Activator.CreateInstance(type);
                foreach (var e in list)
                {
                    to.Add(CopyValue(e, type.GetGenericArguments()[0], map));
                }
                return to;
            }
            if (IsCustom(type) && !type.IsPrimitive && !type.IsEnum)
            {
                var to = Activator.CreateInstance(type, true);
                CopyFields(value, to, map);
                return to;
            }
            return value;
        }
    }
}
