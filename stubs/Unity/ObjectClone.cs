// Stand-in for the game engine (UnityEngine): Object.Instantiate, a deep copy of a hierarchy and its components' fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public partial class Object
{
    static readonly HashSet<Type> s_engineBases = [typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject)];
    static readonly string[] s_sharedNamespaces = ["System", "Microsoft", "BepInEx", "Jotunn", "HarmonyLib", "MonoMod", "Mono."];
    const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static T Instantiate<T>(T original) where T : Object => uClone(original, null, true, null, default);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => uClone(original, parent, false, null, default);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => uClone(original, parent, worldPositionStays, null, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => uClone(original, null, true, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => uClone(original, parent, true, position, rotation);

    static T uClone<T>(T original, Transform parent, bool world, Vector3? position, Quaternion rotation) where T : Object
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        var source = original as GameObject ?? (original as Component)?.uGo;
        if (source is null)
        {
            var copy = (Object)uNew(original.GetType());
            map[original] = copy;
            uCopyFields(original, copy, map);
            copy.uName = original.uName + "(Clone)";
            copy.hideFlags = original.hideFlags;
            return (T)copy;
        }
        var pairs = new List<(Component, Component)>();
        var root = uCopyTree(source, null, map, pairs);
        foreach (var (from, to) in pairs) uCopyFields(from, to, map);
        root.uName = source.uName + "(Clone)";
        var t = root.transform;
        if (parent is not null) t.SetParent(parent, false);
        if (position.HasValue) t.SetPositionAndRotation(position.Value, rotation);
        else if (world) t.SetPositionAndRotation(source.transform.position, source.transform.rotation);
        root.uActive = source.uActive;
        if (root.activeInHierarchy) root.uPropagate(true);
        return (T)map[original];
    }

    static object uNew(Type type) => type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
        ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);

    // Builds the copy's objects and components (fields come later, once every copy is in the map); the root starts inactive.
    static GameObject uCopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
    {
        var g = new GameObject(src.uName) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags, uActive = parent is not null && src.uActive };
        if (src.transform is RectTransform) g.AddComponent(typeof(RectTransform));
        Transform st = src.transform, t = g.transform;
        map[src] = g;
        map[st] = t;
        pairs.Add((st, t));
        if (parent is not null) t.SetParent(parent, false);
        (t.uLp, t.uLr, t.uLs) = (st.uLp, st.uLr, st.uLs);
        foreach (var c in src.uComps)
        {
            if (c is Transform) continue;
            var n = (Component)uNew(c.GetType());
            g.uAttach(n);
            map[c] = n;
            pairs.Add((c, n));
            if (c is Behaviour b) ((Behaviour)n).uEnabled = b.uEnabled;
        }
        foreach (var child in st.uChildren) uCopyTree(child.uGo, t, map, pairs);
        return g;
    }

    /// <summary>
    /// Every instance field below the engine base types is copied except constants and
    /// [NonSerialized] fields, including private fields without [SerializeField]. Unity's
    /// Instantiate copies only serialized fields and leaves the others at their initial values.
    /// </summary>
    static void uCopyFields(object from, object to, Dictionary<object, object> map)
    {
        for (var type = from.GetType(); type != null && !s_engineBases.Contains(type); type = type.BaseType)
            foreach (var f in type.GetFields(AllFields))
                if (!f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(to, uCopyValue(f.GetValue(from), f.GetValue(to), map));
    }

    // Objects in the copied tree map to their copies; arrays, lists and plain data classes are copied;
    // other library objects (dictionaries, delegates...) keep the copy's own initial value, or are shared if it has none.
    static object uCopyValue(object value, object fresh, Dictionary<object, object> map)
    {
        if (value is null) return null;
        if (map.TryGetValue(value, out var done)) return done;
        if (value is Object || value is string || value.GetType().IsValueType) return value;
        var type = value.GetType();
        if (value is Array { Rank: 1 } array)
        {
            var copy = (Array)array.Clone();
            map[value] = copy;
            if (!type.GetElementType().IsValueType)
                for (int i = 0; i < copy.Length; i++) copy.SetValue(uCopyValue(array.GetValue(i), null, map), i);
            return copy;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(type);
            map[value] = list;
            foreach (var item in (IList)value) list.Add(uCopyValue(item, null, map));
            return list;
        }
        var ns = type.Namespace ?? "";
        if (value is Delegate || value is Array || Array.Exists(s_sharedNamespaces, ns.StartsWith)) return fresh ?? value;
        var data = RuntimeHelpers.GetUninitializedObject(type);
        map[value] = data;
        uCopyFields(value, data, map);
        return data;
    }
}
