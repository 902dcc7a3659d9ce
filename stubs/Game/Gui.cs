// Stand-in for the game (Valheim): player UI (inventory window, HUD, messages, chat, console, menus, map), camera, input, text and the game's static helpers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public RectTransform m_player;
    public RectTransform m_container;
    public Button m_stackAllButton;
    public Animator m_animator;
    public Container m_currentContainer;
    public Recipe m_selectedRecipe;
    public bool m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        m_animator = GetComponent<Animator>();
        if (m_animator == null) m_animator = gameObject.AddComponent<Animator>();
    }

    public void OnDestroy() { if (instance == this) instance = null; }
    public void Update() { if (m_visible && Player.m_localPlayer != null) UpdateContainer(Player.m_localPlayer, Time.deltaTime); }

    public static bool IsVisible() => instance != null && instance.m_visible;

    /// <summary>
    /// activeGroup is ignored in this stub, which only sets the visible flag, stores the container
    /// and drives the animator; the game's Show does more setup when the window opens.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
        m_currentContainer = container;
        m_animator.SetBool("visible", true);
    }

    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_animator.SetBool("visible", false);
    }


    /// <summary>
    /// Empty in this stub, so the per-frame call from Update does nothing, while the game refreshes
    /// the open inventory and container grids here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateContainer(Player player, float dt) { }

    // The craft button: the selected recipe is made when the player has what it needs at the current station.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        if (m_selectedRecipe == null || !player.HaveRequirements(m_selectedRecipe, false, 1)) return;
        player.ConsumeResources(m_selectedRecipe.m_resources, 1);
        player.GetInventory().AddItem(m_selectedRecipe.m_item.gameObject, m_selectedRecipe.m_amount);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanRepair(ItemDrop.ItemData item) => item.m_shared.m_canBeReparied && item.m_durability < item.GetMaxDurability();

    /// <summary>
    /// Only checks that the requirement names an item and fills no UI element, unlike the game,
    /// which draws the requirement's icon and amount under elementRoot.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier = 1)
        => req != null && req.m_resItem != null;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public TMPro.TextMeshProUGUI m_hoverName;
    public Image m_crosshair;
    public GameObject m_shipHudRoot;
    public GameObject[] m_requirementItems = new GameObject[0];
    public bool m_userHidden;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        UpdateCrosshair(player, 0f);
        UpdateShipHud(player, Time.deltaTime);
    }

    public static bool IsUserHidden() => instance != null && instance.m_userHidden;

    /// <summary>
    /// Empty in this stub, while the game shows the selected piece's name and requirements on the
    /// build HUD.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPieceInfo(Piece piece) { }

    /// <summary>
    /// Empty in this stub, so the crosshair never changes, while the game updates it from what is
    /// hovered and from the bow draw.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCrosshair(Player player, float bowDrawPercentage) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateShipHud(Player player, float dt)
    {
        if (m_shipHudRoot != null) m_shipHudRoot.SetActive(player.GetControlledShip() != null);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public string m_lastMessage = "";

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    // Messages are written to the log as the player would read them.
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool showBiomeMessage = false)
    {
        m_lastMessage = Localization.instance.Localize(text) + (amount > 0 ? " x" + amount : "");
        System.Console.Out.WriteLine("[" + type + "] " + m_lastMessage);
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_focus;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public bool HasFocus() => m_focus;
}

public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>();

    public void Print(string text) => System.Console.Out.WriteLine(text);

    public void TryRunCommand(string text)
    {
        string[] parts = text.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        if (Commands.TryGetValue(parts[0], out Action<string[]> run)) run(parts[1..]);
        else Print("Unknown command: " + parts[0]);
    }
}

public class Console : Terminal
{
    public static Console s_instance;
    public bool m_visible;

    public static Console instance
    {
        get
        {
            if (s_instance == null) s_instance = new GameObject("Console").AddComponent<Console>();
            return s_instance;
        }
    }

    public void Awake() => s_instance = this;
    public static bool IsVisible() => s_instance != null && s_instance.m_visible;
}

public static class Menu
{
    /// <summary>
    /// Always false in this stub, so the game's menu is never reported as open.
    /// </summary>
    public static bool IsVisible() => false;
}

public static class TextInput
{
    /// <summary>
    /// Always false in this stub, so text entry never counts as open.
    /// </summary>
    public static bool IsVisible() => false;
}

public class Minimap : MonoBehaviour
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Death, Bed, Icon4, Shout, None, Boss, Player, RandomEvent, Ping, EventArea, Hildir1, Hildir2, Hildir3 }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
    }

    public static Minimap instance;
    public readonly List<PinData> m_pins = new List<PinData>();

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    /// <summary>
    /// Always false in this stub, though the game's large map can be opened.
    /// </summary>
    public static bool IsOpen() => false;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0L)
    {
        PinData pin = new PinData { m_pos = pos, m_type = type, m_name = name, m_save = save, m_checked = isChecked, m_ownerID = ownerID };
        m_pins.Add(pin);
        return pin;
    }

}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_maxDistance = 6f;
    public float m_maxDistanceBoat = 6f;
    public float m_minDistance = 1f;
    public float m_minWaterDistance = 0.3f;
    public LayerMask m_blockCameraMask;
    public float m_distance = 4f;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public void LateUpdate() => UpdateCamera(Time.deltaTime);

    // Keeps the zoom inside its limits and follows the local player.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        float max = player.GetControlledShip() != null ? m_maxDistanceBoat : m_maxDistance;
        m_distance = Mathf.Clamp(m_distance, m_minDistance, max);
        transform.position = player.GetEyePoint() - transform.forward * m_distance;
    }
}

public static class ZInput
{
    public static readonly Dictionary<string, KeyCode> s_buttons = new Dictionary<string, KeyCode>
    {
        ["Forward"] = KeyCode.W, ["Backward"] = KeyCode.S, ["Left"] = KeyCode.A, ["Right"] = KeyCode.D,
        ["Jump"] = KeyCode.Space, ["Crouch"] = KeyCode.LeftControl, ["Run"] = KeyCode.LeftShift, ["Use"] = KeyCode.E,
        ["Inventory"] = KeyCode.Tab, ["Attack"] = KeyCode.Mouse0, ["SecondaryAttack"] = KeyCode.Mouse2, ["Block"] = KeyCode.Mouse1,
    };

    // Joystick buttons have no keys in the stand-in and are never pressed.
    public static bool GetButton(string name) => s_buttons.TryGetValue(name, out KeyCode k) && Input.GetKey(k);
    public static bool GetButtonDown(string name) => s_buttons.TryGetValue(name, out KeyCode k) && Input.GetKeyDown(k);
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) => Input.GetKeyUp(key);
}

public class Localization
{
    public static Localization s_instance;
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    public static readonly Regex s_token = new Regex(@"\$([A-Za-z0-9_]+)");

    private string m_language = "English";

    public static Localization instance => s_instance ??= new Localization();

    public string GetSelectedLanguage() => m_language;
    public void AddWord(string key, string value) => m_translations[key] = value;

    // The game's settings choose the language: its words are loaded anew, and mods add theirs after.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
    }

    // Replaces the $tokens it knows; unknown tokens stay as written.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return s_token.Replace(text, m => m_translations.TryGetValue(m.Groups[1].Value, out string v) ? v : m.Value);
    }

    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        for (int i = 0; i < words.Length; i++) result = result.Replace("$" + (i + 1), Localize(words[i]));
        return result;
    }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public static int m_worldLevel;
    public static float m_moveStaminaRate = 1f;
    public float m_respawnLoadDuration = 8f;
    public PlayerProfile m_playerProfile = new PlayerProfile();
    public float m_respawnWait;
    public bool m_respawnAfterDeath;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;

    // A custom spawn point wins, then the logout point, then the world origin.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool FindSpawnPoint(out Vector3 point, out bool usedLogoutPoint, float dt)
    {
        m_respawnWait += dt;
        usedLogoutPoint = !m_playerProfile.HaveCustomSpawnPoint() && m_playerProfile.HaveLogoutPoint();
        point = m_playerProfile.HaveCustomSpawnPoint() ? m_playerProfile.GetCustomSpawnPoint() : m_playerProfile.GetLogoutPoint();
        return true;
    }
}

public enum GlobalKeys
{
    NoCraftCost, NoBuildCost, NoPortals, NoMap, PlayerDamage, EnemyDamage, WorldLevel, PassiveMobs, DeathKeepEquip, DeathDeleteItems, DeathSkillsReset
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int i = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (i >= 0 ? name.Substring(0, i) : name).Trim();
    }

    public static Transform FindChild(Transform aParent, string aName)
    {
        foreach (Transform child in aParent.GetComponentsInChildren<Transform>(true))
            if (child != aParent && child.name == aName) return child;
        return null;
    }

    public static float DistanceSqr(Vector3 v0, Vector3 v1) => (v1 - v0).sqrMagnitude;
}

public static class StringExtensionMethods
{
    // FNV-1a: a hash that stays the same between runs (string.GetHashCode does not).
    public static int GetStableHashCode(this string str)
    {
        uint hash = 2166136261;
        foreach (char c in str) hash = (hash ^ c) * 16777619;
        return unchecked((int)hash);
    }
}
