// Stand-in for the game (Valheim): items and their data, inventories, recipes, crafting stations, fish, chairs and ladders.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour, Hoverable
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7, Ammo = 9,
            Customization = 10, Legs = 11, Hands = 12, Trophy = 13, TwoHandedWeapon = 14, Torch = 15, Misc = 16, Shoulder = 17,
            Utility = 18, Tool = 19, Attach_Atgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22, AmmoNonEquipable = 23, Trinket = 24
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_dlc = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public string m_description = "";
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public int m_value;
            public PieceTable m_buildPieces;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public float m_movementModifier;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_consumeStatusEffect;
            public float m_armor;
            public float m_armorPerLevel = 1f;
            public List<HitData.DamageModPair> m_damageModifiers = new List<HitData.DamageModPair>();
            public float m_blockPower = 10f;
            public float m_blockPowerPerLevel;
            public float m_deflectionForce;
            public float m_timedBlockBonus = 1.5f;
            public bool m_blockable;
            public bool m_dodgeable;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_toolTier;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance = 1f;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public string m_ammoType = "";
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_canBeReparied = true;
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public bool m_equipped;
        public long m_crafterID;
        public string m_crafterName = "";
        public Vector2i m_gridPos;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public bool IsWeapon() => m_shared.m_itemType is ItemType.OneHandedWeapon or ItemType.Bow or ItemType.TwoHandedWeapon or ItemType.TwoHandedWeaponLeft or ItemType.Torch;
        public Sprite GetIcon() => m_shared.m_icons != null && m_shared.m_icons.Length > 0 ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)] : null;
        public float GetWeight() => m_shared.m_weight * m_stack;
        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;
        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);

        /// <summary>
        /// worldLevel is ignored in this stub, so only quality scales the result, while the game
        /// also raises the values with the world level.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes damage = m_shared.m_damages.Clone();
            damage.Add(m_shared.m_damagesPerLevel, Mathf.Max(0, quality - 1));
            return damage;
        }

        /// <summary>
        /// worldLevel is ignored in this stub, as in GetDamage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetArmor(int quality, float worldLevel) => m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBaseBlockPower(int quality) => m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;

        /// <summary>
        /// Returns only the description, while the game builds a full tooltip with the item's
        /// stats, durability and weight.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool forceFullInfo = false)
            => item.m_shared.m_description;
    }

    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_itemData.m_dropPrefab == null) m_itemData.m_dropPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject)) : null;
    }

    public static void OnCreateNew(ItemDrop item) => item.m_itemData.m_durability = item.m_itemData.GetMaxDurability();

    // Spawns the item's prefab in the world carrying a copy of the item data.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = item.m_dropPrefab;
        ItemDrop drop = prefab != null ? UnityEngine.Object.Instantiate(prefab, position, rotation).GetComponent<ItemDrop>() : new GameObject(item.m_shared.m_name).AddComponent<ItemDrop>();
        if (prefab == null) drop.transform.position = position;
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        return drop;
    }

    public string GetHoverText() => Localization.instance.Localize(m_itemData.m_shared.m_name);
    public string GetHoverName() => m_itemData.m_shared.m_name;
}

public class Inventory
{
    public readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public string m_name;
    public Sprite m_bkg;
    public int m_width;
    public int m_height;
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public string GetName() => m_name;
    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public void SetSize(int w, int h) { m_width = w; m_height = h; }
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(i => i.m_equipped);
    public float GetTotalWeight() { float w = 0f; foreach (ItemDrop.ItemData i in m_inventory) w += i.GetWeight(); return w; }
    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos.x == x && i.m_gridPos.y == y);
    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false) =>
        m_inventory.Find(i => (isPrefabName ? (i.m_dropPrefab ? i.m_dropPrefab.name : "") : i.m_shared.m_name) == name && (quality < 0 || i.m_quality == quality));
    public ItemDrop.ItemData GetItem(int index) => m_inventory[index];

    public ItemDrop.ItemData GetAmmoItem(string ammoName, string matchPrefabName = null) =>
        m_inventory.Find(i => (i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable
            || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) && i.m_shared.m_ammoType == ammoName
            && (matchPrefabName == null || (i.m_dropPrefab != null && i.m_dropPrefab.name == matchPrefabName)));

    /// <summary>
    /// matchWorldLevel is ignored in this stub, so any item with the name counts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveItem(string name, bool matchWorldLevel = true) => m_inventory.Exists(i => i.m_shared.m_name == name);

    /// <summary>
    /// matchWorldLevel is ignored in this stub, so stacks of every world level are added together.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int n = 0;
        foreach (ItemDrop.ItemData i in m_inventory) if ((name == null || i.m_shared.m_name == name) && (quality < 0 || i.m_quality == quality)) n += i.m_stack;
        return n;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1) => CanAddItem(prefab.GetComponent<ItemDrop>().m_itemData, stack);

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack < 0) stack = item.m_stack;
        if (FindEmptySlot() != null) return true;
        int room = 0;
        foreach (ItemDrop.ItemData i in m_inventory) if (i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality) room += i.m_shared.m_maxStackSize - i.m_stack;
        return room >= stack;
    }

    // Tops up matching stacks, then puts the rest in the first free slot.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        foreach (ItemDrop.ItemData i in m_inventory)
        {
            if (item.m_stack <= 0 || i == item || i.m_shared.m_name != item.m_shared.m_name || i.m_quality != item.m_quality) continue;
            int move = Mathf.Min(item.m_stack, i.m_shared.m_maxStackSize - i.m_stack);
            i.m_stack += move;
            item.m_stack -= move;
        }
        if (item.m_stack > 0)
        {
            item.m_gridPos = FindEmptySlot().Value;
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (pos.x < 0 || pos.y < 0 || pos.x >= m_width || pos.y >= m_height || GetItemAt(pos.x, pos.y) != null) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y)
    {
        ItemDrop.ItemData copy = item.Clone();
        copy.m_stack = amount;
        return AddItem(copy, new Vector2i(x, y));
    }

    public ItemDrop.ItemData AddItem(GameObject prefab, int amount)
    {
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        return AddItem(item) ? item : null;
    }

    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, int worldLevel = 0)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (prefab == null) return null;
        ItemDrop.ItemData item = AddItem(prefab, stack);
        if (item != null) { item.m_quality = quality; item.m_variant = variant; item.m_crafterID = crafterID; item.m_crafterName = crafterName; }
        return item;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Mathf.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemDrop.ItemData i in m_inventory.ToArray())
        {
            if (amount <= 0) break;
            if (i.m_shared.m_name != name || (itemQuality >= 0 && i.m_quality != itemQuality)) continue;
            int take = Mathf.Min(amount, i.m_stack);
            i.m_stack -= take;
            amount -= take;
            if (i.m_stack <= 0) m_inventory.Remove(i);
        }
        Changed();
    }

    public void RemoveAll() { m_inventory.Clear(); Changed(); }

    public Vector2i? FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Changed(bool dropped = false, bool equipped = false) => m_onChanged?.Invoke();

    // Items are saved by their prefab name; Load finds the prefab again in ObjectDB.
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData i in m_inventory)
        {
            pkg.Write(i.m_dropPrefab ? i.m_dropPrefab.name : "");
            pkg.Write(i.m_stack);
            pkg.Write(i.m_durability);
            pkg.Write(i.m_quality);
            pkg.Write(i.m_variant);
            pkg.Write(i.m_gridPos.x);
            pkg.Write(i.m_gridPos.y);
            pkg.Write(i.m_customData.Count);
            foreach (KeyValuePair<string, string> kv in i.m_customData) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        }
    }

    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int count = pkg.ReadInt();
        for (int n = 0; n < count; n++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            int quality = pkg.ReadInt(), variant = pkg.ReadInt(), x = pkg.ReadInt(), y = pkg.ReadInt(), data = pkg.ReadInt();
            Dictionary<string, string> custom = new Dictionary<string, string>();
            for (int d = 0; d < data; d++) custom[pkg.ReadString()] = pkg.ReadString();
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            if (prefab == null) continue;
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = stack; item.m_durability = durability; item.m_quality = quality; item.m_variant = variant;
            item.m_gridPos = new Vector2i(x, y);
            item.m_customData = custom;
            m_inventory.Add(item);
        }
        Changed();
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public bool m_requireOnlyOneIngredient;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];

    public CraftingStation GetRequiredStation(int quality) => m_craftingStation ? m_craftingStation : m_repairStation;
}

public class CraftingStation : MonoBehaviour, Interactable, Hoverable
{
    public static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();
    public string m_name = "";
    public Sprite m_icon;
    public float m_discoverRange = 4f;
    public float m_rangeBuild = 10f;
    public bool m_craftRequireRoof = true;
    public bool m_craftRequireFire = true;
    public bool m_showBasicRecipies;
    public bool m_canRepair = true;
    public float m_useDistance = 2f;
    public int m_useAnimation;

    public void Awake() => m_allStations.Add(this);
    public void OnDestroy() => m_allStations.Remove(this);


    /// <summary>
    /// Always 1 in this stub, while the game's station level rises with each extension built near
    /// it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetLevel(bool checkExtensions = true) => 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetStationBuildRange() => m_rangeBuild;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation s in m_allStations)
            if (s.m_name == name && Vector3.Distance(s.transform.position, point) <= s.GetStationBuildRange()) return s;
        return null;
    }

    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        if (repeat || !(user is Player player)) return false;
        player.SetCraftingStation(this);
        if (InventoryGui.instance != null) InventoryGui.instance.Show(null, 3);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => Localization.instance.Localize(m_name);
    public string GetHoverName() => m_name;
}

public class Fish : MonoBehaviour, IMonoUpdater
{
    public static List<IMonoUpdater> Instances { get; } = new List<IMonoUpdater>();
    public string m_name = "Fish";
    public float m_speed = 10f;
    public ItemDrop m_itemDrop;
    public GameObject m_pickupItem;
    public int m_pickupItemStackSize = 1;

    public void Awake() => m_itemDrop = GetComponent<ItemDrop>();
    public void OnEnable() => Instances.Add(this);
    public void OnDisable() => Instances.Remove(this);
    /// <summary>
    /// Empty in this stub, so fish never swim.
    /// </summary>
    public void CustomFixedUpdate(float fixedDeltaTime) { }
}

public class Chair : MonoBehaviour, Interactable, Hoverable
{
    public string m_name = "Chair";
    public float m_useDistance = 2f;
    public Transform m_attachPoint;
    public Vector3 m_detachOffset = new Vector3(0f, 0.5f, 0f);
    public string m_attachAnimation = "attach_chair";
    public bool m_inShip;
    public float m_hoverOffset;

    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        if (hold || !(human is Player player)) return false;
        player.AttachStart(m_attachPoint, null, false, false, m_inShip, m_attachAnimation, m_detachOffset);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => Localization.instance.Localize(m_name);
    public string GetHoverName() => m_name;
}

public class Ladder : MonoBehaviour, Interactable, Hoverable
{
    public Transform m_targetPos;
    public string m_name = "Ladder";
    public float m_useDistance = 2f;

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || m_targetPos == null) return false;
        character.transform.position = m_targetPos.position;
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => Localization.instance.Localize(m_name);
    public string GetHoverName() => m_name;
}
