// Stand-in for the game engine (UnityEngine): objects, game objects, components, behaviours, coroutine yields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

public partial class Object
{
    static int s_ids;
    static readonly Dictionary<(Type, string), MethodInfo> s_methods = new();
    internal static readonly List<(Object obj, float at)> s_pending = new();
    internal int uId = ++s_ids;
    internal bool uDead;
    internal string uName = "";
    public HideFlags hideFlags;

    internal virtual Object uOwner => this;
    public string name { get => uOwner.uName; set => uOwner.uName = value; }
    public int GetInstanceID() => uId;
    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override bool Equals(object other) => other is Object o ? this == o : other is null && uDead;
    public override int GetHashCode() => uId;

    public static bool operator ==(Object x, Object y)
    {
        bool xn = x is null || x.uDead, yn = y is null || y.uDead;
        return xn || yn ? xn && yn : ReferenceEquals(x, y);
    }

    public static bool operator !=(Object x, Object y) => !(x == y);
    public static implicit operator bool(Object exists) => exists is not null && !exists.uDead;

    public static void Destroy(Object obj, float t = 0f)
    {
        if (obj) s_pending.Add((obj, Time.time + t));
    }

    /// <summary>
    /// DestroyImmediate ignores allowDestroyingAssets and destroys any live object it is given,
    /// whereas Unity refuses to destroy assets unless that flag is true.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
    {
        if (obj) obj.uKill();
    }

    /// <summary>
    /// This stub has an empty body, so the call has no effect, whereas Unity keeps the target alive
    /// across scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.s_all.Where(g => !g.uDead && g.activeInHierarchy).SelectMany(g => g.uComps.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

    internal virtual void uKill() => uDead = true;

    internal static void uFlush()
    {
        var due = s_pending.Where(p => p.at <= Time.time).ToList();
        s_pending.RemoveAll(p => p.at <= Time.time);
        foreach (var p in due) DestroyImmediate(p.obj);
    }

    // Calls a message method (Awake, Start, Update...) of any access by reflection; exceptions are logged like the engine does.
    internal static void uCall(object target, string method)
    {
        var type = target.GetType();
        if (!s_methods.TryGetValue((type, method), out var m))
        {
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_methods[(type, method)] = m;
        }
        if (m == null) return;
        try { m.Invoke(target, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }
}

public class Component : Object
{
    internal GameObject uGo;
    internal bool uAwoken;
    internal override Object uOwner => uGo is null ? this : uGo;
    public GameObject gameObject => uGo;
    public Transform transform => uGo?.transform;
    public string tag { get => uGo.tag; set => uGo.tag = value; }
    public bool CompareTag(string tag) => uGo.tag == tag;
    public T GetComponent<T>() => uGo.GetComponent<T>();
    public Component GetComponent(Type type) => uGo.GetComponent(type);
    public T[] GetComponents<T>() => uGo.GetComponents<T>();
    public void GetComponents<T>(List<T> results) => uGo.GetComponents(results);
    public T GetComponentInChildren<T>(bool includeInactive = false) => uGo.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => uGo.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => uGo.GetComponentInParent<T>(includeInactive);

    internal override void uKill()
    {
        // Destroying a Transform returns silently here, whereas Unity logs an error and keeps the
        // component.
        if (this is Transform || uDead) return;
        uSleep();
        if (uAwoken) uCall(this, "OnDestroy");
        uDead = true;
        uGo?.uComps.Remove(this);
        if (this is MonoBehaviour mb) Frame.s_behaviours.Remove(mb);
    }

    internal void uWake()
    {
        if (!uAwoken)
        {
            uAwoken = true;
            uCall(this, "Awake");
        }
        if (this is Behaviour b && b.uEnabled && !b.uOn && !uDead)
        {
            b.uOn = true;
            uCall(this, "OnEnable");
        }
    }

    internal void uSleep()
    {
        if (this is Behaviour { uOn: true } b)
        {
            b.uOn = false;
            uCall(this, "OnDisable");
        }
    }
}

public class Behaviour : Component
{
    internal bool uEnabled = true, uOn;
    public bool isActiveAndEnabled => uEnabled && uGo is not null && uGo.activeInHierarchy;

    public bool enabled
    {
        get => uEnabled;
        set
        {
            uEnabled = value;
            if (!value) uSleep();
            else if (uAwoken && uGo.activeInHierarchy) uWake();
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool uStarted;

    /// <summary>
    /// The coroutine starts even when the behaviour's game object is inactive, whereas Unity
    /// refuses to start it and logs an error.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var co = new Coroutine { owner = this };
        co.stack.Push(routine);
        Frame.s_coroutines.Add(co);
        Frame.Advance(co);
        return co;
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var so = (T)Activator.CreateInstance(typeof(T), true);
        uCall(so, "Awake");
        uCall(so, "OnEnable");
        return so;
    }
}

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> s_all = new();
    internal readonly List<Component> uComps = new();
    internal bool uActive = true;
    public int layer;
    /// <summary>
    /// This is a plain field that accepts any string, whereas Unity's tag setter throws for a tag
    /// that is not defined in the project.
    /// </summary>
    public string tag = "Untagged";
    public Transform transform { get; private set; }

    public GameObject() : this("New Game Object") { }

    public GameObject(string name, params Type[] components)
    {
        uName = name;
        transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        uAttach(transform);
        s_all.Add(this);
        foreach (var t in components) AddComponent(t);
    }

    public bool activeSelf => uActive;
    public bool activeInHierarchy => uActive && (transform.uParent is null || transform.uParent.uGo.activeInHierarchy);
    public GameObject gameObject => this;
    public bool CompareTag(string tag) => this.tag == tag;

    public void SetActive(bool value)
    {
        if (uActive == value) return;
        bool was = activeInHierarchy;
        uActive = value;
        if (was != activeInHierarchy) uPropagate(!was);
    }

    // Delivers Awake/OnEnable (on) or OnDisable (off) to this object and its active children.
    internal void uPropagate(bool on)
    {
        foreach (var c in uComps.ToArray())
        {
            if (on) c.uWake();
            else c.uSleep();
        }
        foreach (var child in transform.uChildren.ToArray()) if (child.uGo.uActive) child.uGo.uPropagate(on);
    }

    internal void uAttach(Component c)
    {
        c.uGo = this;
        uComps.Add(c);
        if (c is MonoBehaviour mb) Frame.s_behaviours.Add(mb);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        if (componentType == typeof(Transform)) return transform;
        if (componentType == typeof(RectTransform))
        {
            if (transform is not RectTransform) transform = transform.uReplace(new RectTransform());
            return transform;
        }
        // RequireComponent and DisallowMultipleComponent are not honoured here, whereas Unity adds
        // the required components first and refuses a second copy of a disallowed one.
        var c = (Component)Activator.CreateInstance(componentType, true);
        uAttach(c);
        if (activeInHierarchy) c.uWake();
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (var c in uComps) if (c is T t) return t;
        return default;
    }

    public Component GetComponent(Type type) => uComps.FirstOrDefault(type.IsInstanceOfType);

    public T[] GetComponents<T>() => uComps.OfType<T>().ToArray();

    public void GetComponents<T>(List<T> results)
    {
        results.Clear();
        results.AddRange(uComps.OfType<T>());
    }

    // Self first, then children depth-first; inactive children (and their subtrees) only when asked for.
    internal IEnumerable<GameObject> uTree(bool includeInactive)
    {
        yield return this;
        foreach (var child in transform.uChildren.ToArray())
            if (includeInactive || child.uGo.uActive)
                foreach (var g in child.uGo.uTree(includeInactive)) yield return g;
    }

    internal IEnumerable<GameObject> uUp()
    {
        for (var t = transform; t is not null; t = t.uParent) yield return t.uGo;
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) => uTree(includeInactive).SelectMany(g => g.uComps).OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => uTree(includeInactive).SelectMany(g => g.uComps).OfType<T>().ToArray();
    public T GetComponentInParent<T>(bool includeInactive = false) => uUp().SelectMany(g => g.uComps).OfType<T>().FirstOrDefault();

    public static GameObject Find(string name)
    {
        var parts = name.TrimStart('/').Split('/', 2);
        foreach (var g in s_all)
        {
            if (g.uDead || !g.activeInHierarchy || g.uName != parts[0]) continue;
            if (parts.Length == 1) return g;
            var t = g.transform.Find(parts[1]);
            if (t is not null) return t.uGo;
        }
        return null;
    }

    internal override void uKill()
    {
        if (uDead) return;
        if (activeInHierarchy) uPropagate(false);
        foreach (var child in transform.uChildren.ToArray()) child.uGo.uKill();
        foreach (var c in uComps.ToArray())
        {
            if (c.uAwoken) uCall(c, "OnDestroy");
            c.uDead = true;
            if (c is MonoBehaviour mb) Frame.s_behaviours.Remove(mb);
        }
        transform.uParent?.uChildren.Remove(transform);
        uDead = true;
        s_all.Remove(this);
    }
}

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new();
    internal Coroutine wait;
    internal float until;
    internal bool done;
    internal int frame = -1;
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public sealed class WaitForFixedUpdate : YieldInstruction { }
public sealed class WaitForEndOfFrame : YieldInstruction { }
