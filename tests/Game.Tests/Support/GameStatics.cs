/*
 * The first Reset runs every class constructor of the game's assembly, skipping open generic
 * types, and records a deep copy of each non-const static field. Each Reset then deep-copies those
 * records again and writes them back: assignable fields are replaced, while readonly reference
 * fields get the copy's contents written into the object they already hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// Puts every static field of the game's classes back to the value it had when the class was first
/// initialised, as in a new run: a snapshot taken once, deep-copied back before each test.
/// </summary>
static class GameStatics
{
    static List<KeyValuePair<FieldInfo, object>> s_snapshot;

    public static void Reset()
    {
        if (s_snapshot == null)
        {
            s_snapshot = new List<KeyValuePair<FieldInfo, object>>();
            foreach (var type in typeof(GameMain).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                // Forces the static initialisers to have run, so the fields read below hold their
                // set-up values.
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral) s_snapshot.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null), new Dictionary<object, object>(ReferenceEqualityComparer.Instance))));
            }
        }
        foreach (var kv in s_snapshot)
        {
            // A fresh copy on each call keeps a test's changes out of the snapshot.
            var value = Copy(kv.Value, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            if (!kv.Key.IsInitOnly) kv.Key.SetValue(null, value);
            else if (value != null && !kv.Key.FieldType.IsValueType) CopyInto(value, kv.Key.GetValue(null));
        }
    }

    static object Copy(object v, Dictionary<object, object> map)
    {
        // Values of these kinds are shared, not copied.
        if (v == null || v is string || v is Type || v is Delegate || v is UnityEngine.Object || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
        object done;
        // The map makes an object reached twice, or through a cycle, map to a single copy.
        if (map.TryGetValue(v, out done)) return done;
        if (v is Array a)
        {
            var na = (Array)a.Clone();
            map[v] = na;
            if (!a.GetType().GetElementType().IsPrimitive)
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
            return na;
        }
        var copy = RuntimeHelpers.GetUninitializedObject(v.GetType());
        map[v] = copy;
        foreach (var f in Fields(v.GetType())) f.SetValue(copy, Copy(f.GetValue(v), map));
        return copy;
    }

    static void CopyInto(object from, object to)
    {
        // Only the shorter length is copied: a 3-long snapshot written into a 5-long live array
        // overwrites items 0 to 2 and keeps items 3 and 4.
        if (from is Array a) { Array.Copy(a, (Array)to, Math.Min(a.Length, ((Array)to).Length)); return; }
        foreach (var f in Fields(from.GetType())) f.SetValue(to, f.GetValue(from));
    }

    static IEnumerable<FieldInfo> Fields(Type type)
    {
        // DeclaredOnly lists just one level's fields, so the loop climbs through the base types.
        for (var t = type; t != null; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                yield return f;
    }
}
