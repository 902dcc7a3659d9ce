// Stand-in for the Jotunn mod library's managers: they register prefabs, items, pieces, commands and texts with the game stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Jotunn.Managers;

public class PrefabManager
{
    private static PrefabManager s_instance;
    private readonly Dictionary<string, GameObject> m_prefabs = new();
    private GameObject m_holder;
    private ZNetScene m_lastScene;
    private ObjectDB m_lastDb;

    public static PrefabManager Instance => s_instance ??= new PrefabManager();

    public static event Action OnVanillaPrefabsAvailable;

    public static void Reset()
    {
        s_instance = null;
        OnVanillaPrefabsAvailable = null;
    }

    // Prefabs live under one inactive holder, so neither clones nor new prefabs wake up.
    private Transform Holder
    {
        get
        {
            if (!m_holder)
            {
                m_holder = new GameObject("_JotunnPrefabs");
                m_holder.SetActive(false);
                Object.DontDestroyOnLoad(m_holder);
            }
            return m_holder.transform;
        }
    }

    public GameObject CreateEmptyPrefab(string name, bool addZNetView = true)
    {
        var prefab = new GameObject(name);
        prefab.transform.SetParent(Holder, false);
        if (addZNetView) prefab.AddComponent<ZNetView>();
        return prefab;
    }

    public GameObject CreateClonedPrefab(string name, string baseName)
    {
        GameObject basePrefab = GetPrefab(baseName);
        if (basePrefab) return CreateClonedPrefab(name, basePrefab);
        Main.Log.LogWarning("Cannot clone '" + baseName + "' as '" + name + "': prefab not found.");
        return null;
    }

    public GameObject CreateClonedPrefab(string name, GameObject basePrefab)
    {
        GameObject clone = Object.Instantiate(basePrefab, Holder);
        clone.name = name;
        return clone;
    }

    public void AddPrefab(CustomPrefab customPrefab) => AddPrefab(customPrefab.Prefab);

    public void AddPrefab(GameObject prefab)
    {
        m_prefabs[prefab.name] = prefab;
        if (ZNetScene.instance) Register(ZNetScene.instance, prefab);
    }

    public GameObject GetPrefab(string name)
    {
        if (m_prefabs.TryGetValue(name, out GameObject prefab) && prefab) return prefab;
        prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
        if (!prefab && ObjectDB.instance) prefab = ObjectDB.instance.GetItemPrefab(name);
        return prefab;
    }

    public static void Register(ZNetScene scene, GameObject prefab)
    {
        if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
        scene.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    // Called after ZNetScene.Awake and ObjectDB.Awake: once both are up (again after a new game
    // start), the content registered so far goes into them and the event is raised.
    public void VanillaUp()
    {
        ZNetScene scene = ZNetScene.instance;
        ObjectDB db = ObjectDB.instance;
        if (!scene || !db || (scene == m_lastScene && db == m_lastDb)) return;
        m_lastScene = scene;
        m_lastDb = db;
        foreach (GameObject prefab in m_prefabs.Values.Where(p => p)) Register(scene, prefab);
        ItemManager.Instance.RegisterAll(db);
        PieceManager.Instance.RegisterAll();
        Main.Raise(OnVanillaPrefabsAvailable, nameof(OnVanillaPrefabsAvailable));
        // Requirements naming items that were added later in the event are looked up again.
        ItemManager.Instance.ResolveAll();
        PieceManager.Instance.ResolveAll();
    }

    public static class Cache
    {
        public static T GetPrefab<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return Instance.GetPrefab(name) as T;
            // Besides game objects, only status effects are searched here, so any other type gives
            // null. Jotunn's cache finds loaded objects of any Unity type by name.
            IEnumerable<StatusEffect> effects = ItemManager.Instance.StatusEffects.Select(s => s.StatusEffect);
            if (ObjectDB.instance) effects = effects.Concat(ObjectDB.instance.m_StatusEffects);
            return effects.FirstOrDefault(s => s && s.name == name) as T;
        }
    }
}

public class ItemManager
{
    private static ItemManager s_instance;

    public static ItemManager Instance => s_instance ??= new ItemManager();

    public List<CustomItem> Items { get; } = new();
    public List<CustomRecipe> Recipes { get; } = new();
    public List<CustomStatusEffect> StatusEffects { get; } = new();

    public static void Reset() => s_instance = null;

    public bool AddItem(CustomItem customItem)
    {
        if (customItem == null || !customItem.ItemPrefab) return false;
        Items.Add(customItem);
        PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
        if (ObjectDB.instance) AddOnce(ObjectDB.instance.m_items, customItem.ItemPrefab);
        if (customItem.Recipe != null) AddRecipe(customItem.Recipe);
        customItem.Resolve();
        return true;
    }

    public bool AddRecipe(CustomRecipe customRecipe)
    {
        Recipes.Add(customRecipe);
        if (ObjectDB.instance) AddOnce(ObjectDB.instance.m_recipes, customRecipe.Recipe);
        return true;
    }

    public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
    {
        StatusEffects.Add(customStatusEffect);
        if (ObjectDB.instance) AddOnce(ObjectDB.instance.m_StatusEffects, customStatusEffect.StatusEffect);
        return true;
    }

    public void RegisterAll(ObjectDB db)
    {
        foreach (CustomItem item in Items) AddOnce(db.m_items, item.ItemPrefab);
        foreach (CustomRecipe recipe in Recipes) AddOnce(db.m_recipes, recipe.Recipe);
        foreach (CustomStatusEffect effect in StatusEffects) AddOnce(db.m_StatusEffects, effect.StatusEffect);
    }

    public void ResolveAll()
    {
        foreach (CustomItem item in Items.Where(i => !i.Resolved)) item.Resolve();
    }

    private static void AddOnce<T>(List<T> list, T value) where T : Object
    {
        if (value && !list.Contains(value)) list.Add(value);
    }
}

public class PieceManager
{
    private static PieceManager s_instance;

    public static PieceManager Instance => s_instance ??= new PieceManager();

    public List<CustomPiece> Pieces { get; } = new();

    public static void Reset() => s_instance = null;

    public bool AddPiece(CustomPiece customPiece)
    {
        if (customPiece == null || !customPiece.PiecePrefab) return false;
        Pieces.Add(customPiece);
        PrefabManager.Instance.AddPrefab(customPiece.PiecePrefab);
        Register(customPiece);
        return true;
    }

    // A table is named by its tool item (e.g. "Hammer": the item's build pieces) or by its own prefab.
    public PieceTable GetPieceTable(string name)
    {
        GameObject prefab = string.IsNullOrEmpty(name) ? null : PrefabManager.Instance.GetPrefab(name);
        if (!prefab) return null;
        ItemDrop tool = prefab.GetComponent<ItemDrop>();
        return tool ? tool.m_itemData.m_shared.m_buildPieces : prefab.GetComponent<PieceTable>();
    }

    public void RegisterAll()
    {
        foreach (CustomPiece piece in Pieces.Where(p => p.PiecePrefab)) Register(piece);
    }

    public void ResolveAll()
    {
        foreach (CustomPiece piece in Pieces.Where(p => !p.Resolved)) piece.Resolve();
    }

    private void Register(CustomPiece customPiece)
    {
        customPiece.Resolve();
        PieceTable table = GetPieceTable(customPiece.PieceTable);
        if (table && !table.m_pieces.Contains(customPiece.PiecePrefab)) table.m_pieces.Add(customPiece.PiecePrefab);
    }
}

public class CommandManager
{
    private static CommandManager s_instance;

    public static CommandManager Instance => s_instance ??= new CommandManager();

    public void AddConsoleCommand(ConsoleCommand cmd) => global::Console.Commands[cmd.Name] = cmd.Run;
}

public class LocalizationManager
{
    private static LocalizationManager s_instance;
    private CustomLocalization m_localization;

    public static LocalizationManager Instance => s_instance ??= new LocalizationManager();

    public static void Reset() => s_instance = null;

    public CustomLocalization GetLocalization() => m_localization ??= new CustomLocalization();
}

public class ZoneManager
{
    public static event Action OnVanillaLocationsAvailable;

    public static void Reset() => OnVanillaLocationsAvailable = null;

    public static void Raise() => Main.Raise(OnVanillaLocationsAvailable, nameof(OnVanillaLocationsAvailable));
}

// Builds plain UI objects (rect, text, button) that hold their data; nothing is drawn.
public class GUIManager
{
    private static GUIManager s_instance;
    private static GameObject s_front;

    public static GUIManager Instance => s_instance ??= new GUIManager();

    public static GameObject CustomGUIFront => s_front ? s_front : s_front = new GameObject("CustomGUIFront");

    public static bool IsInputBlocked { get; private set; }

    /// <summary>
    /// This is never assigned in this stub, so it is always null and buttons built here pass no
    /// font; Jotunn provides the game's font.
    /// </summary>
    public Font AveriaSerifBold { get; }
    public Color ValheimOrange { get; } = new(1f, 0.631f, 0.235f, 1f);

    public static void BlockInput(bool state) => IsInputBlocked = state;

    /// <summary>
    /// Draggable is ignored and no panel image is added, while Jotunn adds the wood panel
    /// background and, when asked, dragging.
    /// </summary>
    public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height, bool draggable) =>
        Element("Woodpanel", parent, anchorMin, anchorMax, position, width, height);

    public GameObject CreateText(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, Font font, int fontSize,
        Color color, bool outline, Color outlineColor, float width, float height, bool addContentSizeFitter)
    {
        // The font, outline, outline colour and content size fitter arguments are ignored here;
        // Jotunn applies each of them to the text.
        GameObject element = Element("Text", parent, anchorMin, anchorMax, position, width, height);
        Text label = element.AddComponent<Text>();
        label.text = text;
        label.fontSize = fontSize;
        label.color = color;
        return element;
    }

    public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
    {
        GameObject element = Element("Button", parent, anchorMin, anchorMax, position, width, height);
        element.AddComponent<Button>();
        var middle = new Vector2(0.5f, 0.5f);
        CreateText(text, element.transform, middle, middle, Vector2.zero, AveriaSerifBold, 16, Color.white, false, Color.black, width, height, false);
        return element;
    }

    private static GameObject Element(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width, float height)
    {
        var element = new GameObject(name);
        element.transform.SetParent(parent, false);
        RectTransform rect = element.AddComponent<RectTransform>();
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.anchoredPosition = position;
        rect.sizeDelta = new Vector2(width, height);
        return element;
    }
}

// There is no renderer here: a render gives a blank icon named after its target.
public class RenderManager
{
    private static RenderManager s_instance;

    public static RenderManager Instance => s_instance ??= new RenderManager();

    public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);

    public Sprite Render(RenderRequest renderRequest)
    {
        // The request's rotation, field of view and distance multiplier are ignored.
        var texture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
        Sprite icon = Sprite.Create(texture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        icon.name = renderRequest.Target.name + "_icon";
        return icon;
    }

    public class RenderRequest
    {
        public RenderRequest(GameObject target) { Target = target; }

        public GameObject Target { get; }
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        public float FieldOfView { get; set; }
        public float DistanceMultiplier { get; set; } = 1f;
    }
}
