// Stand-in for the Unity engine: its serialization rules, used to clone objects on Instantiate and to fill a
// ScriptableObject from the JSON of its serialized fields (as JsonUtility does). A field is serialized when it is
// public or [SerializeField], not static, readonly or [NonSerialized], and of a serializable type: primitives,
// enums, strings, engine objects (kept as references), [Serializable] classes and structs, the engine's structs,
// and 1-D arrays and Lists of those.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class SerializedCopy
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] result;
            if (s_fields.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return s_fields[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers such as int[][] or a List of Lists pass this check in the stub,
            // but Unity does not serialize them.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>A new serialized class or struct: by its parameterless constructor, or else uninitialized, as Unity does.</summary>
        static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- clone ----

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneObjects(source, null, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);
            return root;
        }

        static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name, true) { layer = source.layer, tag = source.tag, isStatic = source.isStatic };
            go.m_activeSelf = source.m_activeSelf;
            map[source] = go;
            if (parent != null) { go.m_transform.m_parent = parent; parent.m_children.Add(go.m_transform); }
            foreach (var c in source.m_components)
            {
                if (c.m_destroyed) continue;
                Component copy;
                if (c is Transform)
                {
                    if (c.GetType() != typeof(Transform))
                    {
                        var t = (Transform)Activator.CreateInstance(c.GetType(), true);
                        t.m_gameObject = go;
                        go.ReplaceTransform(t);
                    }
                    copy = go.m_transform;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_gameObject = go;
                    go.m_components.Add(copy);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in source.m_transform.m_children) CloneObjects(child.m_gameObject, go.m_transform, map, pairs);
            if (parent == null)
                foreach (var p in pairs) if (!(p.Value is Transform)) EngineHost.OnComponentAdded(p.Value);
            return go;
        }

        /// <summary>Copies a ScriptableObject or another asset: a new object with its serialized fields copied.</summary>
        internal static Object CloneAsset(Object original)
        {
            var copy = original is ScriptableObject ? ScriptableObject.CreateInstance(original.GetType()) : (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
        }

        static object CopyValue(object v, Type type, Dictionary<object, object> map, int depth)
        {
            if (v == null)
            {
                // The nesting limit here is 7 levels, while Unity's serialization depth limit is
                // 10. Past this limit, a null field stays null and a non-null class value is
                // copied as null.
                if (depth < 7 && !type.IsArray && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) && !type.IsGenericType)
                    return New(type);
                return null;
            }
            if (v is Object o)
            {
                object m;
                return map.TryGetValue(o, out m) ? m : o;
            }
            if (type.IsPrimitive || type.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var et = type.GetElementType();
                var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1), i);
                return na;
            }
            if (v is IList list)
            {
                var et = type.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in list) nl.Add(CopyValue(e, et, map, depth + 1));
                return nl;
            }
            if (depth >= 7) return type.IsValueType ? v : null;
            var copy = type.IsValueType ? v : New(v.GetType());
            foreach (var f in Fields(v.GetType())) f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map, depth + 1));
            return copy;
        }

        // ---- JSON ----

        internal static void FillFromJson(object target, string json)
        {
            using (var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                Fill(target, doc.RootElement);
        }

        static void Fill(object target, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(target.GetType()))
            {
                JsonElement v;
                if (e.TryGetProperty(f.Name, out v)) f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
            }
        }

        static object Read(JsonElement v, Type type, object current)
        {
            if (typeof(Object).IsAssignableFrom(type)) return current;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0;
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive) return Convert.ChangeType(v.GetDouble(), type);
            if (type.IsArray)
            {
                var et = type.GetElementType();
                var items = v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : new JsonElement[0];
                var a = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Read(items[i], et, null), i);
                return a;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var l = (IList)Activator.CreateInstance(type);
                if (v.ValueKind == JsonValueKind.Array) foreach (var item in v.EnumerateArray()) l.Add(Read(item, et, null));
                return l;
            }
            var obj = current ?? New(type);
            if (type.IsValueType)
            {
                foreach (var f in Fields(type)) { JsonElement fv; if (v.TryGetProperty(f.Name, out fv)) f.SetValue(obj, Read(fv, f.FieldType, f.GetValue(obj))); }
                return obj;
            }
            Fill(obj, v);
            return obj;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            var awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            awake?.Invoke(so, null);
            var onEnable = type.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            onEnable?.Invoke(so, null);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            // This stub creates and fills a ScriptableObject type, while Unity's FromJson throws
            // for types derived from MonoBehaviour or ScriptableObject and requires
            // FromJsonOverwrite for them.
            var obj = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
            SerializedCopy.FillFromJson(obj, json);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { SerializedCopy.FillFromJson(objectToOverwrite, json); }
    }
}
