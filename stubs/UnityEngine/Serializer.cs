// Stand-in for the Unity engine's field serializer, as Instantiate and AddComponent use it: serialized fields are
// copied (references inside the cloned hierarchy remapped) and null serializable fields get empty values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Serializer
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> coreTypes = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform), typeof(ScriptableObject) };

        /// <summary>The fields the engine serializes: every field of the stand-ins' own types, and for the game's types
        /// the public and [SerializeField] fields that are not static, readonly or [NonSerialized].</summary>
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !coreTypes.Contains(t); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t.Assembly == stubs) { list.Add(fi); continue; }
                    if (fi.IsInitOnly || fi.IsNotSerialized) continue;
                    if (!fi.IsPublic && fi.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!Serializable(fi.FieldType)) continue;
                    list.Add(fi);
                }
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.Assembly == stubs) return t.IsValueType || t.IsSerializable;
            return t.IsSerializable && !t.IsGenericType || t.IsValueType && t.IsSerializable;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var fi in Fields(src.GetType()))
                fi.SetValue(dst, Copy(fi.GetValue(src), map, 0));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 8) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Delegate d)
            {
                var parts = d.GetInvocationList().Select(x =>
                    x.Target is Object to && map.TryGetValue(to, out var nt) ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x);
                return Delegate.Combine(parts.ToArray());
            }
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(Copy(e, map, depth + 1));
                return nl;
            }
            if (v is IDictionary dict && t.IsGenericType)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) nd[Copy(e.Key, map, depth + 1)] = Copy(e.Value, map, depth + 1);
                return nd;
            }
            if (t.IsValueType && t.Assembly == stubs) return v;
            if (t.Assembly == stubs || t.IsSerializable)
            {
                if (t.Assembly != stubs && t.Assembly.GetName().Name.StartsWith("System")) return v;
                object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                // Objects nested inside a copied field get every instance field copied, including
                // private, readonly and [NonSerialized] fields and any dictionaries they hold. The
                // engine's serializer copies only the public and [SerializeField] fields of such
                // nested classes, so fields it would leave out still carry over to the clone here.
                foreach (var fi in AllFields(t)) fi.SetValue(n, Copy(fi.GetValue(v), map, depth + 1));
                return n;
            }
            return v;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return fi;
        }

        /// <summary>Null serializable fields of the game's types get what the engine's serializer gives them:
        /// "" for strings, empty arrays and lists, new instances of serializable classes.</summary>
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 6) return;
            Type type = obj.GetType();
            if (type.Assembly == stubs && obj is Object) return;
            foreach (var fi in Fields(type))
            {
                if (fi.DeclaringType.Assembly == stubs) continue;
                if (fi.GetValue(obj) != null) continue;
                Type ft = fi.FieldType;
                object v = null;
                if (ft == typeof(string)) v = "";
                else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                else if (!typeof(Object).IsAssignableFrom(ft) && ft.IsClass && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    v = Activator.CreateInstance(ft);
                    ApplyDefaults(v, depth + 1);
                }
                if (v != null) fi.SetValue(obj, v);
            }
        }
    }
}
