// Stand-in for the game's world: zones, a flat world generator, biomes, terrain ops, weather, events and spawn lists.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    public readonly HashSet<string> m_globalKeys = new HashSet<string>();
    public readonly Dictionary<string, Vector3> m_locationIcons = new Dictionary<string, Vector3>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_locationIcons["StartTemple"] = Vector3.zero;
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    public static Vector2i GetZone(Vector3 point) => new Vector2i(Mathf.FloorToInt((point.x + 32f) / 64f), Mathf.FloorToInt((point.z + 32f) / 64f));
    public float GetGroundHeight(Vector3 p) => WorldGenerator.instance.GetHeight(p.x, p.z);
    public bool GetGroundHeight(Vector3 p, out float height) { height = GetGroundHeight(p); return true; }
    /// <summary>
    /// Radius and the ignored transform play no part: every point reports the flat ground height
    /// and success. The game also counts solid objects standing on the ground.
    /// </summary>
    public bool GetSolidHeight(Vector3 p, float radius, out float height, Transform ignore) { height = GetGroundHeight(p); return true; }
    public bool GetSolidHeight(Vector3 p, out float height, int heightMargin = 1000) { height = GetGroundHeight(p); return true; }
    /// <summary>
    /// This is always true here, while the game reports false as long as the area around the player
    /// is still loading.
    /// </summary>
    public bool IsActiveAreaLoaded() => true;
    public bool IsZoneReadyForType(Vector2i zone, ZDO.ObjectType type) => true;
    public bool GetLocationIcon(string name, out Vector3 pos) => m_locationIcons.TryGetValue(name, out pos);
    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name.ToLowerInvariant());
    public bool GetGlobalKey(GlobalKeys key) => GetGlobalKey(key.ToString());
    public void SetGlobalKey(string name) => m_globalKeys.Add(name.ToLowerInvariant());
    public void SetGlobalKey(GlobalKeys key) => SetGlobalKey(key.ToString());
}

// A flat world of one height and one biome; tests set both.
public class WorldGenerator
{
    public static WorldGenerator instance = new WorldGenerator();
    public float m_height;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;

    public float GetHeight(float wx, float wz) => m_height;
    public Heightmap.Biome GetBiome(Vector3 point) => m_biome;
    public Heightmap.Biome GetBiome(float wx, float wy) => m_biome;
}

public class Heightmap : MonoBehaviour
{
    [System.Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
        All = 895
    }

    public static Biome FindBiome(Vector3 point) => WorldGenerator.instance.GetBiome(point);
    public static bool GetHeight(Vector3 p, out float height) { height = WorldGenerator.instance.GetHeight(p.x, p.z); return true; }
}

public class TerrainOp : MonoBehaviour
{
    public Settings m_settings = new Settings();

    public class Settings
    {
        public bool m_level;
        public bool m_square = true;
        public float m_levelRadius = 2f;
        public float m_levelOffset;
        public bool m_raise;
        public bool m_smooth;
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public string m_debugEnv = "";
    public Vector3 m_windDir = Vector3.forward;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetEnvironmentOverride() => string.IsNullOrEmpty(m_debugEnv) ? null : m_debugEnv;

    /// <summary>
    /// The wind stays at whatever m_windDir holds; the game's wind changes over time.
    /// </summary>
    public Vector3 GetWindDir() => m_windDir;
}

public class EnvZone : MonoBehaviour
{
    public string m_environment = "";
    public static EnvZone s_triggered;

    public static string GetEnvironment() => s_triggered ? s_triggered.m_environment : null;
}

[System.Serializable]
public class RandomEvent
{
    public string m_name = "";
    public bool m_enabled = true;
    public Heightmap.Biome m_biome;
}

public class RandEventSystem : MonoBehaviour
{
    public static RandEventSystem instance;
    public List<RandomEvent> m_events = new List<RandomEvent>();
    private RandomEvent m_randomEvent;

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRandomEvent(RandomEvent ev, Vector3 pos) => m_randomEvent = ev;
    public void ResetRandomEvent() => m_randomEvent = null;
}

public class SpawnSystem : MonoBehaviour
{
    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    [System.Serializable]
    public class SpawnData
    {
        public string m_name = "";
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
        public int m_maxSpawned = 1;
        public float m_spawnInterval = 4f;
        public float m_spawnChance = 100f;
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public int m_maxLevel = 1;
    }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class LightLod : MonoBehaviour
{
    public static int m_lightLimit = -1;
    public static int m_shadowLimit = -1;
}

public class DLCMan
{
    public static DLCMan instance = new DLCMan();
    // A store stand-in answers unpaid: no DLC is owned unless a test's own call adds it here.
    public readonly System.Collections.Generic.HashSet<string> m_owned = new();
    public bool IsDLCInstalled(string name) => m_owned.Contains(name);
}
