// Stand-in for the game engine (UnityEngine): colliders, rigidbodies and physics queries answered from collider bounds (no simulation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

[Flags]
public enum RigidbodyConstraints
{
    None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
    FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
}

public struct LayerMask
{
    /// <summary>
    /// Layer names come from this fixed list, so a layer number is its position in the list rather
    /// than a value read from Unity's per-project layer settings.
    /// </summary>
    static readonly string[] s_names =
    [
        "Default", "TransparentFX", "Ignore Raycast", "Water", "UI", "terrain", "static_solid", "Default_small", "piece", "piece_nonsolid",
        "item", "vehicle", "character", "character_net", "character_ghost", "character_trigger", "character_noenv", "hitbox", "effect",
        "weapon", "blocker", "viewblock", "WaterVolume", "ghost", "smoke", "skybox"
    ];

    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);
    public static string LayerToName(int layer) => layer >= 0 && layer < s_names.Length ? s_names[layer] : "";
    public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
}

public class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

    // World bounds of a local box: its eight corners through the transform.
    protected Bounds Box(Vector3 center, Vector3 size)
    {
        var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
        for (int i = 0; i < 8; i++)
            b.Encapsulate(transform.TransformPoint(center + new Vector3(((i & 1) - 0.5f) * size.x, ((i >> 1 & 1) - 0.5f) * size.y, ((i >> 2) - 0.5f) * size.z)));
        return b;
    }
}

public class BoxCollider : Collider
{
    public Vector3 center;
    public Vector3 size = Vector3.one;
    public override Bounds bounds => Box(center, size);
}

public class SphereCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;

    public override Bounds bounds
    {
        get
        {
            var s = transform.lossyScale;
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)))));
        }
    }
}

public class CapsuleCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f, height = 2f;
    public int direction = 1;

    public override Bounds bounds
    {
        get
        {
            float d = 2f * radius, h = Math.Max(height, d);
            return Box(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
        }
    }
}

public class MeshCollider : Collider
{
    public Mesh sharedMesh;
    public bool convex;
    public override Bounds bounds => sharedMesh is null ? base.bounds : Box(sharedMesh.bounds.center, sharedMesh.bounds.size);
}

public class Rigidbody : Component
{
    public Vector3 linearVelocity, angularVelocity, centerOfMass;
    public float mass = 1f, linearDamping, angularDamping = 0.05f;
    public bool useGravity = true, isKinematic;
    public RigidbodyInterpolation interpolation;
    public CollisionDetectionMode collisionDetectionMode;
    public RigidbodyConstraints constraints;
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
    /// <summary>
    /// Velocity changes at once and regardless of isKinematic, whereas Unity applies forces at the
    /// next physics step and ignores them on kinematic bodies.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => linearVelocity += Change(force, mode);
    public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Change(torque, mode);
    /// <summary>
    /// The transform moves at once, whereas Unity moves the body during the next physics step and
    /// interpolates when interpolation is enabled.
    /// </summary>
    public void MovePosition(Vector3 position) => transform.position = position;
    public void MoveRotation(Quaternion rot) => transform.rotation = rot;

    Vector3 Change(Vector3 f, ForceMode mode) => mode switch
    {
        ForceMode.Force => f * (Time.fixedDeltaTime / mass),
        ForceMode.Acceleration => f * Time.fixedDeltaTime,
        ForceMode.Impulse => f / mass,
        _ => f
    };
}

public struct ContactPoint
{
    public Vector3 point, normal;
}

public class Collision
{
    public Collider collider;
    public ContactPoint[] contacts = [];
    public Rigidbody rigidbody => collider?.attachedRigidbody;
    public Transform transform => collider?.transform;
    public GameObject gameObject => collider?.gameObject;
    public int contactCount => contacts.Length;
    public ContactPoint GetContact(int index) => contacts[index];
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
    public Transform transform => collider?.transform;
    public Rigidbody rigidbody => collider?.attachedRigidbody;
}

public static class Physics
{
    const float Inf = float.PositiveInfinity;
    const QueryTriggerInteraction Global = QueryTriggerInteraction.UseGlobal;
    public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

    /// <summary>
    /// UseGlobal is treated like Collide, which matches Unity only while Physics.queriesHitTriggers
    /// keeps its default of true.
    /// </summary>
    static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q) => GameObject.s_all.ToArray()
        .Where(g => !g.uDead && g.activeInHierarchy && (mask & 1 << g.layer) != 0)
        .SelectMany(g => g.uComps.OfType<Collider>())
        .Where(c => c.enabled && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

    static int Fill<T>(T[] found, T[] results)
    {
        int n = Math.Min(found.Length, results.Length);
        Array.Copy(found, results, n);
        return n;
    }

    /// <summary>
    /// This stub has an empty body, so the call has no effect, whereas Unity stops the two
    /// colliders from colliding with each other.
    /// </summary>
    public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) { }

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Colliders(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();

    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);

    // The capsule is checked at points along its axis, at least nine and no further apart than its radius.
    public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Colliders(layerMask, queryTriggerInteraction).Where(c =>
        {
            var b = c.bounds;
            int n = Math.Max(8, (int)Math.Ceiling((point1 - point0).magnitude / Math.Max(radius, 0.01f)));
            return Enumerable.Range(0, n + 1).Any(i => b.SqrDistance(point0 + (point1 - point0) * (i / (float)n)) <= radius * radius);
        }).ToArray();

    public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Fill(OverlapCapsule(point0, point1, radius, layerMask, queryTriggerInteraction), results);

    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Length > 0;

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        First(RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Fill(RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);

    public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Linecast(start, end, out _, layerMask, queryTriggerInteraction);

    public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

    public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction);

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        First(SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

    public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = Global) =>
        Fill(SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);

    static bool First(RaycastHit[] hits, out RaycastHit hit)
    {
        hit = hits.Length > 0 ? hits[0] : default;
        return hits.Length > 0;
    }

    // Ray (or a sphere swept along it) against each collider's world bounds grown by the radius; nearest first.
    // A ray starting inside a collider misses it; a sphere starting inside hits it at distance 0.
    static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q)
    {
        var d = direction.normalized;
        var hits = new List<RaycastHit>();
        foreach (var c in Colliders(mask, q))
        {
            var b = c.bounds;
            var grow = Vector3.one * radius;
            if (!Slab(origin, d, b.min - grow, b.max + grow, out float t, out int axis, out float sign) || t > maxDistance) continue;
            if (axis < 0 && radius <= 0f) continue;
            var n = axis < 0 ? -d : new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
            hits.Add(new RaycastHit { collider = c, distance = t, point = axis < 0 ? Vector3.zero : origin + d * t, normal = n });
        }
        hits.Sort((x, y) => x.distance.CompareTo(y.distance));
        return hits.ToArray();
    }

    static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tHit, out int axis, out float sign)
    {
        float t0 = 0f, t1 = float.MaxValue;
        (tHit, axis, sign) = (0f, -1, 0f);
        float[] os = [o.x, o.y, o.z], ds = [d.x, d.y, d.z], mins = [min.x, min.y, min.z], maxs = [max.x, max.y, max.z];
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(ds[i]) < 1e-8f)
            {
                if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                continue;
            }
            float a = (mins[i] - os[i]) / ds[i], b = (maxs[i] - os[i]) / ds[i], s = -1f;
            if (a > b) (a, b, s) = (b, a, 1f);
            if (a > t0) (t0, axis, sign) = (a, i, s);
            t1 = Math.Min(t1, b);
            if (t0 > t1) return false;
        }
        tHit = t0;
        return true;
    }
}
