// Stand-in for the game's building pieces and world objects: pieces, wear, destructibles, containers, smelters, fires, wards, carts.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum DestructibleType
{
    None = 0,
    Default = 1,
    Tree = 2,
    Character = 4,
    All = 7
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, Feasts = 5, Food = 6, Meads = 7, Max = 8, All = 100 }

    [System.Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public bool m_enabled = true;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    public bool m_canBeRemoved = true;
    public bool m_groundPiece;
    public bool m_groundOnly;
    public bool m_waterPiece;
    public bool m_noInWater;
    public bool m_noClipping;
    public bool m_clipGround;
    public bool m_allowedInDungeons;
    public bool m_requireOnlyOneIngredient;
    public string m_dlc = "";
    private ZNetView m_nview;
    private long m_creator;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid()) m_creator = m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_creator, uid);
    }
    public bool IsPlacedByPlayer() => m_creator != 0L;
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_canRemovePieces = true;
    private readonly List<Piece> m_availablePieces = new List<Piece>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        // The player and hideUnavailable arguments are ignored here, while the game also checks
        // the player's resources and hides the pieces they cannot build when asked.
        m_availablePieces.Clear();
        foreach (GameObject go in m_pieces)
        {
            Piece piece = go ? go.GetComponent<Piece>() : null;
            if (piece && piece.m_enabled && (noPlacementCost || knownRecipies == null || knownRecipies.Contains(piece.m_name))) m_availablePieces.Add(piece);
        }
    }
}

// Health of a building piece, kept in its ZDO; a hit takes its total damage off, nothing left removes the piece.
public class WearNTear : MonoBehaviour, IDestructible
{
    public enum MaterialType { Wood, Stone, Iron, HardWood, Marble, Ashstone, Ancient }

    public static readonly List<WearNTear> s_allInstances = new List<WearNTear>();
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public GameObject m_wet;
    public bool m_noRoofWear = true;
    public bool m_noSupportWear = true;
    public bool m_supports = true;
    public bool m_autoCreateFragments = true;
    public GameObject[] m_fragmentRoots;
    public MaterialType m_materialType;
    public float m_health = 100f;
    public HitData.DamageModifiers m_damages;
    public bool m_burnable = true;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    private ZNetView m_nview;

    private void Awake()
    {
        s_allInstances.Add(this);
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Damage", (sender, hit) => RPC_Damage(sender, hit));
            m_nview.Register("RPC_Repair", sender => RPC_Repair(sender));
            m_nview.Register("RPC_Remove", sender => Remove());
            m_nview.Register<float>("RPC_HealthChanged", (sender, health) => { });
        }
    }

    private void OnDestroy() => s_allInstances.Remove(this);

    public static List<WearNTear> GetAllInstances() => s_allInstances;
    public float GetHealth() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) : m_health;
    public float GetHealthPercentage() => Mathf.Clamp01(GetHealth() / m_health);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_nview && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
        else RPC_Damage(0L, hit);
    }

    /// <summary>
    /// The damage modifiers in m_damages are not applied here, unlike the game, which applies them
    /// to the hit first.
    /// </summary>
    private void RPC_Damage(long sender, HitData hit) => ApplyDamage(hit.GetTotalDamage(), hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ApplyDamage(float damage, HitData hitData = null)
    {
        float health = GetHealth();
        if (health <= 0f || damage <= 0f) return false;
        health -= damage;
        if (m_nview && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f) Remove();
        return true;
    }

    public bool Repair()
    {
        if (GetHealth() >= m_health) return false;
        if (m_nview && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Repair");
        else RPC_Repair(0L);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RPC_Repair(long sender)
    {
        if (m_nview && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
    }

    public void Remove(bool blockDrop = false)
    {
        // blockDrop is ignored and no resources drop here, unlike the game, which returns the
        // piece's recoverable resources unless blockDrop is set.
        if (m_nview && ZNetScene.instance) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    public DestructibleType GetDestructibleType() => DestructibleType.Default;
}

public class Destructible : MonoBehaviour, IDestructible
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 1f;
    public HitData.DamageModifiers m_damages;
    public int m_minToolTier;
    public GameObject m_spawnWhenDestroyed;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    private ZNetView m_nview;
    private bool m_destroyed;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    public DestructibleType GetDestructibleType() => m_destructibleType;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_destroyed || hit.m_toolTier < m_minToolTier) return;
        // No damage modifiers, hit effects or drops are applied here, while the game applies
        // m_damages to the hit first.
        float health = (m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) : m_health) - hit.GetTotalDamage();
        if (m_nview && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_health, health);
        else m_health = health;
        if (health <= 0f) Destroy();
    }

    public void Destroy()
    {
        m_destroyed = true;
        if (m_spawnWhenDestroyed) Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        if (ZNetScene.instance && m_nview) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }
}

public class MineRock : MonoBehaviour, IDestructible
{
    public string m_name = "";
    public float m_health = 2f;
    public int m_minToolTier;
    public DropTable m_dropItems = new DropTable();
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit.m_toolTier < m_minToolTier) return;
        // Health stays on this component rather than in a ZDO, and nothing from m_dropItems drops,
        // unlike the game.
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f) Destroy(gameObject);
    }

    public DestructibleType GetDestructibleType() => DestructibleType.Default;
}

public class MineRock5 : MonoBehaviour, IDestructible
{
    public string m_name = "";
    public float m_health = 2f;
    public int m_minToolTier;
    public DropTable m_dropItems = new DropTable();
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (hit.m_toolTier < m_minToolTier) return;
        // Uses one pool of health here, while the game tracks health for each area of the rock and
        // drops items as each area breaks.
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f) Destroy(gameObject);
    }

    public DestructibleType GetDestructibleType() => DestructibleType.Default;
}

public class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 1f;
    public int m_minToolTier;
    public GameObject m_logPrefab;
    public DropTable m_dropWhenDestroyed = new DropTable();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // As the game's trees and logs: only chop counts.
        if (hit.m_toolTier < m_minToolTier) return;
        m_health -= hit.m_damage.m_chop;
        if (m_health > 0f) return;
        if (m_logPrefab) Instantiate(m_logPrefab, transform.position, transform.rotation);
        Destroy(gameObject);
    }

    public DestructibleType GetDestructibleType() => DestructibleType.Tree;
}

public class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 1f;
    public int m_minToolTier;
    public DropTable m_dropWhenDestroyed = new DropTable();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // As the game's trees and logs: only chop counts.
        if (hit.m_toolTier < m_minToolTier) return;
        m_health -= hit.m_damage.m_chop;
        if (m_health <= 0f) Destroy(gameObject);
    }

    public DestructibleType GetDestructibleType() => DestructibleType.Tree;
}

public class ImpactEffect : MonoBehaviour
{
    public float m_minVelocity;
    public EffectList m_hitEffect = new EffectList();
}

public class Container : MonoBehaviour, Hoverable, Interactable
{
    public string m_name = "Container";
    public Sprite m_bkg;
    public int m_width = 3;
    public int m_height = 2;
    public bool m_checkGuardStone;
    public bool m_autoDestroyEmpty;
    public GameObject m_open;
    public GameObject m_closed;
    public EffectList m_openEffects = new EffectList();
    public EffectList m_closeEffects = new EffectList();
    public ZNetView m_rootObjectOverride;
    [System.NonSerialized] private Inventory m_inventory;
    private bool m_inUse;

    private void Awake() => m_inventory ??= new Inventory(m_name, m_bkg, m_width, m_height);

    public Inventory GetInventory() => m_inventory ??= new Inventory(m_name, m_bkg, m_width, m_height);
    public bool IsInUse() => m_inUse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => Localization.instance.Localize(m_name);
    public string GetHoverName() => m_name;
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        if (m_checkGuardStone && !PrivateArea.CheckAccess(transform.position)) return false;
        InventoryGui.instance?.Show(this);
        return true;
    }
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}

// Holds its ore and fuel counts in the ZDO; produces nothing by itself.
public class Smelter : MonoBehaviour
{
    [System.Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public string m_name = "Smelter";
    public string m_addOreTooltip = "";
    public ItemDrop m_fuelItem;
    public int m_maxFuel = 10;
    public int m_fuelPerProduct = 4;
    public float m_secPerProduct = 10f;
    public Transform m_outputPoint;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public EffectList m_fuelAddedEffects = new EffectList();
    public EffectList m_produceEffects = new EffectList();
    private ZNetView m_nview;
    /// <summary>
    /// Queued ore is kept only in this list, not saved in the ZDO as the game does, so it is lost
    /// when the object is unloaded.
    /// </summary>
    private readonly List<string> m_queue = new List<string>();
    private float m_timer;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    // The cycle: with ore queued and fuel left, every m_secPerProduct seconds one ore and m_fuelPerProduct fuel make a product.
    private void Update()
    {
        if (m_queue.Count == 0 || !m_nview || !m_nview.IsValid()) return;
        float fuel = m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);
        if (fuel < m_fuelPerProduct || (m_timer += Time.deltaTime) < m_secPerProduct) return;
        m_timer -= m_secPerProduct;
        m_nview.GetZDO().Set(ZDOVars.s_fuel, fuel - m_fuelPerProduct);
        string ore = m_queue[0];
        m_queue.RemoveAt(0);
        Spawn(ore, 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsItemAllowed(ItemDrop.ItemData item) => IsItemAllowed(item.m_dropPrefab ? item.m_dropPrefab.name : "");

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsItemAllowed(string itemName) => GetItemConversion(itemName) != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ItemDrop.ItemData FindCookableItem(Inventory inventory)
    {
        foreach (ItemConversion c in m_conversion)
        {
            ItemDrop.ItemData item = c.m_from ? inventory.GetItem(c.m_from.m_itemData.m_shared.m_name) : null;
            if (item != null) return item;
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion c in m_conversion) if (c.m_from && c.m_from.gameObject.name == itemName) return c;
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        item ??= FindCookableItem(user.GetInventory());
        string ore = item != null && item.m_dropPrefab ? item.m_dropPrefab.name : "";
        if (item == null || !IsItemAllowed(ore)) return false;
        user.GetInventory().RemoveItem(item, 1);
        m_queue.Add(ore);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        // As the game: the fuel is checked and taken by its name.
        string fuel = m_fuelItem ? m_fuelItem.m_itemData.m_shared.m_name : "";
        // m_maxFuel is not checked here, unlike the game, which refuses fuel once the smelter is
        // full.
        if ((item != null && item.m_shared.m_name != fuel) || !user.GetInventory().HaveItem(fuel)) return false;
        user.GetInventory().RemoveItem(fuel, 1);
        if (m_nview && m_nview.IsValid()) m_nview.GetZDO().Set(ZDOVars.s_fuel, m_nview.GetZDO().GetFloat(ZDOVars.s_fuel) + 1f);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Spawn(string ore, int stack)
    {
        ItemConversion c = GetItemConversion(ore);
        if (c != null && c.m_to) Instantiate(c.m_to.gameObject, m_outputPoint ? m_outputPoint.position : transform.position, Quaternion.identity).GetComponent<ItemDrop>().m_itemData.m_stack = stack;
    }
}

// The switch a smelter's ore and fuel slots are used through.
public class Switch : MonoBehaviour
{
    public string m_name = "";
}

public class Fireplace : MonoBehaviour
{
    public string m_name = "Fire";
    public float m_startFuel = 3f;
    public float m_maxFuel = 10f;
    public bool m_infiniteFuel;
    public ItemDrop m_fuelItem;
    public EffectList m_fuelAddedEffects = new EffectList();
    private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        // Only the start fuel is set here, and nothing burns fuel over time or takes fuel items,
        // as the game's fire does.
        m_nview = GetComponent<ZNetView>();
        if (m_nview && m_nview.IsValid() && m_nview.IsOwner() && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, -1f) < 0f) m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
    }

}

public class Incinerator : MonoBehaviour
{
    public EffectList m_leverEffects = new EffectList();
    public Container m_container;
}

public class PrivateArea : MonoBehaviour
{
    public static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public string m_name = "Guard stone";
    public float m_radius = 10f;
    public bool m_enabled = true;
    public readonly List<long> m_permitted = new List<long>();

    private void Awake() => m_allAreas.Add(this);
    private void OnDestroy() => m_allAreas.Remove(this);

    public bool IsInside(Vector3 point, float radius) => Vector3.Distance(transform.position, point) < m_radius + radius;

    // Access is refused only inside an enabled ward whose permitted list lacks the local player.
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        // flash and wardCheck are ignored here, while the game flashes the ward that refuses
        // access and always lets the ward's creator through.
        long me = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0L;
        foreach (PrivateArea area in m_allAreas)
            if (area.m_enabled && area.IsInside(point, radius) && !area.m_permitted.Contains(me)) return false;
        return true;
    }
}

// The dashed ring a ward draws on the ground.
public class CircleProjector : MonoBehaviour
{
    public float m_radius = 5f;
    public GameObject m_prefab;
}

public class Vagon : MonoBehaviour
{
    public static readonly List<Vagon> m_instances = new List<Vagon>();
    public string m_name = "Cart";
    public Transform m_attachPoint;
    private GameObject m_attachedTo;

    private void Awake() => m_instances.Add(this);
    private void OnDestroy() => m_instances.Remove(this);

    public bool InUse() => m_attachedTo != null;
}
