// Stand-in for the game's networking (ZNet, ZDO, ZNetView, RPCs, ZPackage) as a single-player server: values in dictionaries, RPCs run at once.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface IDestructible
{
    void Damage(HitData hit);
}

public interface IDoodadController
{
    bool IsValid();
    Component GetControlledComponent();
    Vector3 GetPosition();
    void OnUseStop(Player player);
    void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block);
}

public interface IMonoUpdater
{
    void CustomFixedUpdate(float fixedDeltaTime);
}

public struct Vector2i
{
    public int x;
    public int y;
    public static readonly Vector2i zero = new Vector2i(0, 0);
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object o) => o is Vector2i v && v == this;
    public override int GetHashCode() => x * 73856093 ^ y;
    public override string ToString() => "(" + x + ", " + y + ")";
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public static bool operator ==(ZDOID a, ZDOID b) => a.UserID == b.UserID && a.ID == b.ID;
    public static bool operator !=(ZDOID a, ZDOID b) => !(a == b);
    public bool Equals(ZDOID o) => o == this;
    public override bool Equals(object o) => o is ZDOID z && z == this;
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public override string ToString() => UserID + ":" + ID;
}

public static class ZDOVars
{
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_ammo = "ammo".GetStableHashCode();
    public static readonly int s_ammoType = "ammoType".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_inUse = "inUse".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_tamedName = "TamedName".GetStableHashCode();
    public static readonly int s_user = "user".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
}

// One networked object's data: values keyed by the stable hash of their name.
public class ZDO
{
    public enum ObjectType { Default, Prioritized, Solid, Terrain }

    public ZDOID m_uid;
    public float m_tempSortValue;
    public bool Created;
    public ObjectType Type;
    public readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    public ZNetView m_view;
    private int m_prefab;
    private long m_owner;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;

    public ZDO() { }
    public ZDO(ZDOID uid, Vector3 position) { m_uid = uid; m_position = position; m_owner = uid.UserID; }

    public bool IsValid() => true;
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID() || m_owner == 0L;
    /// <summary>
    /// The position follows the attached view's transform here, while the game's ZDO keeps its own
    /// stored position, which ZSyncTransform updates.
    /// </summary>
    public Vector3 GetPosition() => m_view ? m_view.transform.position : m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public Quaternion GetRotation() => m_view ? m_view.transform.rotation : m_rotation;
    public Vector2i GetSector() => ZoneSystem.GetZone(GetPosition());

    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) && v is T t ? t : defaultValue;
    private static int H(string name) => name.GetStableHashCode();

    public void Set(int hash, int value, bool okForNotOwner = false) => m_values[hash] = value;
    public void Set(int hash, float value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(int hash, bool value) => m_values[hash] = value ? 1 : 0;
    public void Set(int hash, string value) => m_values[hash] = value;
    public void Set(int hash, ZDOID value) => m_values[hash] = value;
    public void Set(string name, int value) => Set(H(name), value);
    public void Set(string name, float value) => Set(H(name), value);
    public void Set(string name, long value) => Set(H(name), value);
    public void Set(string name, bool value) => Set(H(name), value);
    public void Set(string name, string value) => Set(H(name), value);
    public void Set(string name, ZDOID value) => Set(H(name), value);

    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(H(name), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(H(name), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => Get(H(name), defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue ? 1 : 0) != 0;
    public bool GetBool(string name, bool defaultValue = false) => GetBool(H(name), defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(H(name), defaultValue);
    public ZDOID GetZDOID(int hash) => Get(hash, ZDOID.None);
    public ZDOID GetZDOID(string name) => Get(H(name), ZDOID.None);
}

public class ZDOMan
{
    public static ZDOMan instance;
    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private uint m_nextUid = 1;

    public static long GetSessionID() => ZNet.instance ? ZNet.instance.GetUID() : 1L;
    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDO zdo = new ZDO(new ZDOID(GetSessionID(), m_nextUid++), position);
        zdo.SetPrefab(prefabHash);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }
    public ZDO GetZDO(ZDOID id) => id != ZDOID.None && m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    public void DestroyZDO(ZDO zdo) => m_objectsByID.Remove(zdo.m_uid);

    // Adds every ZDO of the prefab at once and reports the search done.
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        // The index argument is never moved here, unlike the game, which searches over several
        // calls, advancing index, and returns false until the search is finished.
        int hash = prefab.GetStableHashCode();
        foreach (ZDO zdo in m_objectsByID.Values) if (zdo.GetPrefab() == hash) zdos.Add(zdo);
        return true;
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public string m_worldName = "World";
    private long m_uid = 1L;
    private Vector3 m_referencePosition;

    private void Awake()
    {
        instance = this;
        ZDOMan.instance = new ZDOMan();
        ZRoutedRpc.instance = new ZRoutedRpc();
    }

    private void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        ZDOMan.instance = null;
        ZRoutedRpc.instance = null;
    }

    public long GetUID() => m_uid;
    /// <summary>
    /// Always true in this stub, while the game returns true only on the server.
    /// </summary>
    public bool IsServer() => true;
    public string GetWorldName() => m_worldName;
    /// <summary>
    /// Returns local game time here, unlike the game, which returns network time synced from the
    /// server.
    /// </summary>
    public double GetTimeSeconds() => Time.time;
    public Vector3 GetReferencePosition() => m_referencePosition;
    public void SetReferencePosition(Vector3 pos) => m_referencePosition = pos;

    public List<ZDO> GetAllCharacterZDOS()
    {
        List<ZDO> list = new List<ZDO>();
        foreach (Player p in Player.GetAllPlayers())
        {
            ZNetView view = p.GetComponent<ZNetView>();
            if (view && view.IsValid()) list.Add(view.GetZDO());
        }
        return list;
    }
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    // A ZDO handed to the next view that wakes (ZNetScene.CreateObject).
    public static ZDO m_initZDO;
    private static uint s_looseIds = 1000000u;

    public bool m_persistent;
    public ZDO.ObjectType m_type;
    [NonSerialized] private ZDO m_zdo;
    [NonSerialized] private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake() => EnsureZDO();

    private void OnDestroy()
    {
        if (m_zdo != null && ZNetScene.instance) ZNetScene.instance.m_instances.Remove(m_zdo);
    }

    private void EnsureZDO()
    {
        if (m_zdo != null) return;
        int prefab = Utils.GetPrefabName(gameObject.name).GetStableHashCode();
        if (m_initZDO != null) { m_zdo = m_initZDO; m_initZDO = null; }
        else m_zdo = ZDOMan.instance != null ? ZDOMan.instance.CreateNewZDO(transform.position, prefab) : new ZDO(new ZDOID(ZDOMan.GetSessionID(), ++s_looseIds), transform.position);
        m_zdo.SetPrefab(prefab);
        m_zdo.Type = m_type;
        m_zdo.m_view = this;
        m_zdo.Created = true;
        if (ZNetScene.instance) ZNetScene.instance.m_instances[m_zdo] = this;
    }

    public ZDO GetZDO()
    {
        if (m_zdo == null && gameObject.activeInHierarchy) EnsureZDO();
        return m_zdo;
    }
    public bool IsValid() => GetZDO() != null;
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public void ClaimOwnership() { if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID()); }
    public string GetPrefabName() => Utils.GetPrefabName(gameObject.name);
    public void Destroy() { if (ZNetScene.instance) ZNetScene.instance.Destroy(gameObject); else UnityEngine.Object.Destroy(gameObject); }

    public void Register(string name, Action<long> f) => m_functions[name] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name] = f;
    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(Everybody, method, parameters);
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        // The target peer is ignored and only a handler registered on this view runs, while the
        // game sends the call to the target peer.
        if (m_functions.TryGetValue(method, out Delegate f)) ZRoutedRpc.Call(f, parameters);
    }
}

public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public void Register(string name, Action<long> f) => m_functions[name] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name] = f;
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name] = f;
    public void InvokeRoutedRPC(string methodName, params object[] parameters) => InvokeRoutedRPC(Everybody, methodName, parameters);
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out Delegate f)) Call(f, parameters);
    }
    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        ZDO zdo = ZDOMan.instance?.GetZDO(targetZDO);
        if (zdo?.m_view) zdo.m_view.InvokeRPC(targetPeerID, methodName, parameters);
        else InvokeRoutedRPC(targetPeerID, methodName, parameters);
    }

    // Runs a handler at once, the local peer as sender.
    public static void Call(Delegate f, object[] parameters)
    {
        object[] args = new object[parameters.Length + 1];
        args[0] = ZDOMan.GetSessionID();
        Array.Copy(parameters, 0, args, 1, parameters.Length);
        f.DynamicInvoke(args);
    }
}

// Data written and read back in order, kept as bytes.
public class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }
    public ZPackage(string base64) : this() { m_writer.Write(Convert.FromBase64String(base64)); m_stream.Position = 0; }

    public void Write(int v) => m_writer.Write(v);
    public void Write(float v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v ?? "");

    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public string ReadString() => m_reader.ReadString();

    public byte[] GetArray() => m_stream.ToArray();
    public string GetBase64() => Convert.ToBase64String(GetArray());
}

public class ZSyncTransform : MonoBehaviour
{
    public bool m_syncPosition = true;
    public bool m_syncRotation = true;
    public bool m_syncBodyVelocity;
}

public static class ZLog
{
    /// <summary>
    /// Writes to the console here, unlike the game, which logs through Unity's Debug.Log.
    /// </summary>
    public static void Log(object o) => System.Console.Out.WriteLine(o);
}
