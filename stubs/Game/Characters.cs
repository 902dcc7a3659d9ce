// Stand-in for the game (Valheim): characters, humanoids, the player, AI, taming, skills and the player profile.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour, IDestructible, Hoverable
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters, Dverger, PlayerSpawned }

    public static readonly List<Character> s_characters = new List<Character>();
    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss;
    public bool m_flying;
    public float m_health = 10f;
    public float m_swimDepth = 2f;
    public float m_staggerDamageFactor;
    public ZNetView m_nview;
    public SEMan m_seman;
    public ZSyncAnimation m_zanim;
    public BaseAI m_baseAI;
    public HitData m_lastHit;
    public Rigidbody m_body;
    public Vector3 m_currentVel;
    public int m_level = 1;
    public bool m_tamed;
    public float m_currentHealth = -1f;
    public float m_maxHealth = -1f;
    public float m_staggerDamage;
    public float m_staggerTimer;
    public float m_liquidLevel = -10000f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_baseAI = GetComponent<BaseAI>();
        m_body = GetComponent<Rigidbody>();
        m_seman = new SEMan(this, m_nview);
        if (m_currentHealth < 0f) m_currentHealth = GetMaxHealth();
        s_characters.Add(this);
    }

    public virtual void OnDestroy() => s_characters.Remove(this);
    public virtual void FixedUpdate()
    {
        m_seman?.Update(Time.fixedDeltaTime);
        if (m_staggerTimer > 0f) m_staggerTimer -= Time.fixedDeltaTime;
        UpdateSwimming(Time.fixedDeltaTime);
    }

    public static List<Character> GetAllCharacters() => s_characters;

    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (Character c in s_characters)
            if (c != null && Vector3.Distance(c.transform.position, point) < radius) characters.Add(c);
    }

    // Single-player server: the hit goes straight to the owner's handler.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead() || hit == null) return;
        Character attacker = hit.GetAttacker();
        if (IsBlocking() && this is Humanoid h) h.BlockAttack(hit, attacker);
        m_seman.OnDamaged(hit, attacker);
        m_lastHit = hit;
        AddStaggerDamage(hit.m_damage.GetTotalStaggerDamage() * hit.m_staggerMultiplier, hit.m_dir);
        SetHealth(GetHealth() - hit.GetTotalDamage());
        if (hit.m_statusEffectHash != 0) m_seman.AddStatusEffect(hit.m_statusEffectHash, true);
        if (GetHealth() <= 0f) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath() => m_currentHealth = 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddStaggerDamage(float damage, Vector3 forceDirection)
    {
        m_staggerDamage += damage;
        if (m_staggerDamageFactor <= 0f || m_staggerDamage < GetMaxHealth() * m_staggerDamageFactor) return false;
        m_staggerDamage = 0f;
        Stagger(forceDirection);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void UpdateSwimming(float dt) { }

    public void Stagger(Vector3 forceDirection) => m_staggerTimer = 1f;
    public bool IsStaggering() => m_staggerTimer > 0f;
    public void ForceJump(Vector3 force, bool effect = true) => m_currentVel += force;
    public Vector3 GetVelocity() => m_body != null ? m_body.linearVelocity : m_currentVel;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;
    public virtual Vector3 GetEyePoint() => transform.position + Vector3.up * 1.6f;
    public virtual Vector3 GetLookDir() => transform.forward;
    public BaseAI GetBaseAI() => m_baseAI;
    public Collider GetCollider() => GetComponent<Collider>();
    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : default(ZDOID);
    public float GetHealth() => m_currentHealth;
    public void SetHealth(float health) => m_currentHealth = Mathf.Clamp(health, 0f, GetMaxHealth());
    public float GetMaxHealth() => m_maxHealth > 0f ? m_maxHealth : GetMaxHealthBase();
    public float GetMaxHealthBase() => m_health * m_level;
    public void SetMaxHealth(float health) => m_maxHealth = health;
    public float GetHealthPercentage() => GetHealth() / GetMaxHealth();
    public void Heal(float hp, bool showText = true) => SetHealth(GetHealth() + hp);
    public int GetLevel() => m_level;
    public void SetLevel(int level) => m_level = Mathf.Max(1, level);
    public bool IsDead() => m_currentHealth == 0f;
    public bool IsBoss() => m_boss;
    public bool IsTamed() => m_tamed;
    public void SetTamed(bool tamed) => m_tamed = tamed;
    public bool IsFlying() => m_flying;
    public virtual bool IsPlayer() => false;
    public virtual bool IsBlocking() => false;
    /// <summary>
    /// IsOnGround always returns true in this stub, while the game's Character reports whether it
    /// is actually touching the ground, so code that waits for a landing or checks for airborne
    /// characters never sees one here.
    /// </summary>
    public virtual bool IsOnGround() => true;
    public float GetLiquidLevel() => m_liquidLevel;
    public bool IsSwimming() => m_liquidLevel - transform.position.y > m_swimDepth;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool showIfHidden = false) { }
    public virtual string GetHoverText() => Localization.instance.Localize(m_name);
    public virtual string GetHoverName() => Localization.instance.Localize(m_name);
}

public class Humanoid : Character
{
    public ItemDrop m_unarmedWeapon;
    public Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    public VisEquipment m_visEquipment;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_trinketItem;
    public ItemDrop.ItemData m_ammoItem;
    public Attack m_currentAttack;
    public bool m_currentAttackIsSecondary;
    public float m_blockTimer = 9999f;
    public bool m_blocking;

    public override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
    }

    // The game's attack update: a started attack's later bursts.
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        m_currentAttack?.Update(Time.fixedDeltaTime);
    }

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null) return m_rightItem;
        if (m_leftItem != null && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield) return m_leftItem;
        return m_unarmedWeapon != null ? m_unarmedWeapon.m_itemData : null;
    }

    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;
    public override bool IsBlocking() => m_blocking;
    public void SetBlocking(bool blocking) { m_blocking = blocking; m_blockTimer = 0f; }

    // Starts the weapon's attack and triggers it at once (no animation in the stand-in).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack attack = weapon == null ? null : secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (IsDead() || attack == null) return false;
        m_currentAttack = attack.Clone();
        m_currentAttackIsSecondary = secondaryAttack;
        return m_currentAttack.Start(this, weapon);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool BlockAttack(HitData hit, Character attacker)
    {
        ItemDrop.ItemData blocker = m_leftItem ?? GetCurrentWeapon();
        if (blocker == null || !hit.m_blockable) return false;
        hit.ApplyModifier(0f);
        return true;
    }

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Chest: Swap(ref m_chestItem, item); break;
            case ItemDrop.ItemData.ItemType.Legs: Swap(ref m_legItem, item); break;
            case ItemDrop.ItemData.ItemType.Helmet: Swap(ref m_helmetItem, item); break;
            case ItemDrop.ItemData.ItemType.Shoulder: Swap(ref m_shoulderItem, item); break;
            case ItemDrop.ItemData.ItemType.Utility: Swap(ref m_utilityItem, item); break;
            case ItemDrop.ItemData.ItemType.Trinket: Swap(ref m_trinketItem, item); break;
            case ItemDrop.ItemData.ItemType.Ammo: Swap(ref m_ammoItem, item); break;
            case ItemDrop.ItemData.ItemType.Shield: case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: case ItemDrop.ItemData.ItemType.Bow:
                Swap(ref m_leftItem, item); break;
            case ItemDrop.ItemData.ItemType.OneHandedWeapon: case ItemDrop.ItemData.ItemType.TwoHandedWeapon: case ItemDrop.ItemData.ItemType.Tool: case ItemDrop.ItemData.ItemType.Torch:
                Swap(ref m_rightItem, item); break;
            default: return false;
        }
        item.m_equipped = true;
        if (this is Player player && item.m_shared.m_buildPieces != null) player.SetPlaceMode(item.m_shared.m_buildPieces);
        if (m_visEquipment) m_visEquipment.SetWorn(item, true);
        if (triggerEquipEffects && item.m_shared.m_equipStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_equipStatusEffect, true);
        UpdateSetEffect(item.m_shared);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        if (m_rightItem == item) m_rightItem = null;
        if (m_leftItem == item) m_leftItem = null;
        if (m_chestItem == item) m_chestItem = null;
        if (m_legItem == item) m_legItem = null;
        if (m_helmetItem == item) m_helmetItem = null;
        if (m_shoulderItem == item) m_shoulderItem = null;
        if (m_utilityItem == item) m_utilityItem = null;
        if (m_trinketItem == item) m_trinketItem = null;
        if (m_ammoItem == item) m_ammoItem = null;
        item.m_equipped = false;
        if (this is Player player && item.m_shared.m_buildPieces != null) player.SetPlaceMode(null);
        if (m_visEquipment) m_visEquipment.SetWorn(item, false);
        if (item.m_shared.m_equipStatusEffect != null) m_seman.RemoveStatusEffect(item.m_shared.m_equipStatusEffect.NameHash(), true);
        UpdateSetEffect(item.m_shared);
    }


    public void Swap(ref ItemDrop.ItemData slot, ItemDrop.ItemData item)
    {
        if (slot != null && slot != item) UnequipItem(slot);
        slot = item;
    }

    public void UpdateSetEffect(ItemDrop.ItemData.SharedData shared)
    {
        if (string.IsNullOrEmpty(shared.m_setName) || shared.m_setStatusEffect == null) return;
        int count = m_inventory.GetEquippedItems().FindAll(i => i.m_shared.m_setName == shared.m_setName).Count;
        bool has = m_seman.HaveStatusEffect(shared.m_setStatusEffect.NameHash());
        if (count >= shared.m_setSize && !has) m_seman.AddStatusEffect(shared.m_setStatusEffect, true);
        else if (count < shared.m_setSize && has) m_seman.RemoveStatusEffect(shared.m_setStatusEffect.NameHash(), true);
    }
}

public class Player : Humanoid
{
    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }

    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public Transform m_eye;
    public float m_maxPlaceDistance = 5f;
    public float m_stamina = 50f;
    public float m_maxStamina = 50f;
    public float m_maxEitr;
    public Transform m_attachPoint;
    public Transform m_attachPointCamera;
    public bool m_attached;
    public GameObject m_hovering;
    public Piece m_hoveringPiece;
    public int m_removeRayMask;
    public bool m_placeMode;
    public PieceTable m_buildPieces;
    public IDoodadController m_doodadController;
    public CraftingStation m_currentStation;
    public readonly HashSet<string> m_knownRecipes = new HashSet<string>();
    public readonly HashSet<string> m_knownMaterial = new HashSet<string>();
    public long m_playerID = 1L;
    public string m_playerName = "Player";
    public readonly Skills m_skills = new Skills();
    public readonly List<ItemDrop.ItemData> m_foods = new List<ItemDrop.ItemData>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Awake()
    {
        m_faction = Faction.Players;
        m_removeRayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain", "vehicle");
        base.Awake();
        s_players.Add(this);
        if (m_localPlayer == null) m_localPlayer = this;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        // A Use press in a seat or at a helm leaves it.
        if (this == m_localPlayer && m_doodadController != null && ZInput.GetButtonDown("Use")) StopDoodadControl();
        UpdateStations(Time.deltaTime);
        UpdateKnownRecipesList();
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdateFood(Time.fixedDeltaTime, false);
    }

    // The game's food update, as far as the max stats go: they follow the food totals.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateFood(float dt, bool forceUpdate)
    {
        GetTotalFoodValue(out float hp, out float stamina, out float eitr);
        SetMaxHealth(hp, true);
        SetMaxStamina(stamina, true);
        SetMaxEitr(eitr, true);
    }

    public static List<Player> GetAllPlayers() => s_players;

    public static Player GetClosestPlayer(Vector3 point, float maxRange)
    {
        Player best = null;
        float bestDist = maxRange;
        foreach (Player p in s_players)
        {
            float d = Vector3.Distance(p.transform.position, point);
            if (d < bestDist) { bestDist = d; best = p; }
        }
        return best;
    }

    public static bool IsPlayerInRange(Vector3 point, float range) => GetClosestPlayer(point, range) != null;

    public override bool IsPlayer() => true;
    public long GetPlayerID() => m_playerID;
    public void SetPlayerID(long playerID, string name) { m_playerID = playerID; m_playerName = name; }
    public string GetPlayerName() => m_playerName;
    public override Vector3 GetEyePoint() => m_eye != null ? m_eye.position : base.GetEyePoint();

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool showIfHidden = false)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    // The controls the game's input code hands the player each frame; attack and block act on them.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold,
        bool block, bool blockHold, bool jump, bool crouch, bool run, bool autoRun, bool dodge = false)
    {
        if (IsAttached() && m_doodadController != null && m_doodadController.IsValid())
        {
            m_doodadController.ApplyControlls(movedir, Vector3.forward, run, autoRun, blockHold);
            return;
        }
        m_blocking = blockHold;
        if (attack) StartAttack(null, false);
        else if (secondaryAttack) StartAttack(null, true);
        // Letting go ends a held attack that is still firing.
        else if (!attackHold && !secondaryAttackHold && m_currentAttack != null && !m_currentAttack.IsDone()) m_currentAttack.Stop();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseHotbarItem(int index)
    {
        ItemDrop.ItemData item = m_inventory.GetItemAt(index - 1, 0);
        if (item != null) UseItem(m_inventory, item, false);
    }

    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item.m_equipped) UnequipItem(item);
        else if (!EquipItem(item)) ConsumeItem(inventory ?? m_inventory, item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return false;
        if (item.m_shared.m_food > 0f) m_foods.Add(item.Clone());
        if (item.m_shared.m_consumeStatusEffect != null) m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
        inventory.RemoveOneItem(item);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetTotalFoodValue(out float hp, out float stamina, out float eitr)
    {
        hp = 25f; stamina = 50f; eitr = 0f;
        foreach (ItemDrop.ItemData food in m_foods) { hp += food.m_shared.m_food; stamina += food.m_shared.m_foodStamina; eitr += food.m_shared.m_foodEitr; }
    }

    public void StartDoodadControl(IDoodadController shipControl) { m_doodadController = shipControl; m_attached = true; }
    public IDoodadController GetDoodadController() => m_doodadController;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StopDoodadControl()
    {
        m_doodadController?.OnUseStop(this);
        m_doodadController = null;
        m_attached = false;
    }

    public Ship GetControlledShip() => m_doodadController != null && m_doodadController.IsValid() ? m_doodadController.GetControlledComponent() as Ship : null;
    public Ship GetStandingOnShip() => GetComponentInParent<Ship>();

    public void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip,
        string attachAnimation, Vector3 detachOffset, Transform cameraPos = null)
    {
        m_attached = true; m_attachPoint = attachPoint; m_attachPointCamera = cameraPos;
    }

    public void AttachStop() { m_attached = false; m_attachPoint = null; m_attachPointCamera = null; }
    public bool IsAttached() => m_attached;
    /// <summary>
    /// IsTeleporting always returns false in this stub, while the game's Player returns true for as
    /// long as a teleport is in progress.
    /// </summary>
    public bool IsTeleporting() => false;
    /// <summary>
    /// InIntro always returns false here, while the game's Player returns true during the opening
    /// intro sequence.
    /// </summary>
    public bool InIntro() => false;
    /// <summary>
    /// IsEncumbered always returns false here, while the game's Player returns true once the
    /// carried weight exceeds its carry limit.
    /// </summary>
    public bool IsEncumbered() => false;
    public bool InPlaceMode() => m_placeMode;
    public void SetPlaceMode(PieceTable buildPieces) { m_buildPieces = buildPieces; m_placeMode = buildPieces != null; UpdateAvailablePiecesList(); }
    public PieceTable GetBuildTool() => m_buildPieces;
    public Piece GetHoveringPiece() => m_hoveringPiece;
    public void SetHover(GameObject hover) { m_hovering = hover; m_hoveringPiece = hover ? hover.GetComponentInParent<Piece>() : null; }

    public bool HaveStamina(float amount = 0f) => m_stamina >= amount;
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);
    public void AddStamina(float v) => m_stamina = Mathf.Min(m_maxStamina, m_stamina + v);
    public float GetMaxStamina() => m_maxStamina;
    public void SetMaxStamina(float stamina, bool flashBar) => m_maxStamina = stamina;
    public void SetMaxHealth(float health, bool flashBar) => SetMaxHealth(health);
    public void SetMaxEitr(float eitr, bool flashBar) => m_maxEitr = eitr;
    public float GetBuildStamina() => 10f;
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);
    public float GetSkillLevel(Skills.SkillType skill) => m_skills.GetSkillLevel(skill);

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void SetCraftingStation(CraftingStation station) => m_currentStation = station;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateStations(float dt)
    {
        if (m_currentStation != null && Vector3.Distance(m_currentStation.transform.position, transform.position) > m_currentStation.m_useDistance)
            m_currentStation = null;
    }

    public void AddKnownRecipe(Recipe recipe) => m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
    public void AddKnownPiece(Piece piece) => m_knownRecipes.Add(piece.m_name);
    public void UpdateAvailablePiecesList() { if (m_buildPieces) m_buildPieces.UpdateAvailable(m_knownRecipes, this, false, false); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateKnownRecipesList()
    {
        foreach (ItemDrop.ItemData item in m_inventory.GetAllItems()) m_knownMaterial.Add(item.m_shared.m_name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RequiredCraftingStation(Recipe recipe, int qualityLevel, bool checkLevel)
    {
        CraftingStation need = recipe.GetRequiredStation(qualityLevel);
        return need == null || (m_currentStation != null && m_currentStation.m_name == need.m_name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirementItems(Recipe piece, bool discover, int qualityLevel, int amount = 1)
    {
        foreach (Piece.Requirement req in piece.m_resources)
            if (req.m_resItem != null && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(qualityLevel) * amount) return false;
        return true;
    }

    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1) =>
        RequiredCraftingStation(recipe, qualityLevel, true) && HaveRequirementItems(recipe, discover, qualityLevel, amount);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        if (mode == RequirementMode.IsKnown) return true;
        foreach (Piece.Requirement req in piece.m_resources)
            if (req.m_resItem != null && m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(1)) return false;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements)
            if (req.m_resItem != null) m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel) * multiplier, itemQuality);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckCanRemovePiece(Piece piece) => piece != null && piece.m_canBeRemoved;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        WearNTear wear = m_hoveringPiece ? m_hoveringPiece.GetComponent<WearNTear>() : null;
        if (wear != null) wear.Repair();
    }
}

public class BaseAI : MonoBehaviour
{
    public Character m_character;
    public bool m_alerted;

    public virtual void Awake() => m_character = GetComponent<Character>();
    public virtual void FixedUpdate() => UpdateAI(Time.fixedDeltaTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool UpdateAI(float dt) => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Flee(float dt, Vector3 from)
    {
        Vector3 away = transform.position - from;
        away.y = 0f;
        transform.position += away.normalized * dt;
        return true;
    }

    public void Alert() => m_alerted = true;

    public static bool IsEnemy(Character a, Character b)
    {
        if (a == b || a == null || b == null) return false;
        bool aFriendly = a.IsPlayer() || a.IsTamed(), bFriendly = b.IsPlayer() || b.IsTamed();
        return aFriendly != bFriendly || (!aFriendly && a.m_faction != b.m_faction);
    }
}

public class MonsterAI : BaseAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt) => base.UpdateAI(dt);

    public void MakeTame() => m_character?.SetTamed(true);
}

public class AnimalAI : BaseAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt) => base.UpdateAI(dt);
}

public class Tameable : MonoBehaviour, Interactable, Hoverable
{
    public bool m_commandable;
    public float m_fedDuration = 30f;
    public float m_tamingTime = 1800f;
    public Character m_character;

    public void Awake() => m_character = GetComponent<Character>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt) => m_character != null && m_character.IsTamed() && m_commandable;

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => m_character != null ? m_character.m_name : "";
    public string GetHoverName() => GetHoverText();
}

public class CharacterDrop : MonoBehaviour
{
    [System.Serializable]
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class VisEquipment : MonoBehaviour
{
    public GameObject m_rightItemInstance;
    public readonly Dictionary<ItemDrop.ItemData, List<GameObject>> m_worn = new Dictionary<ItemDrop.ItemData, List<GameObject>>();

    // Shows a worn piece as the game does: a helmet's "attach" child on the head, each "attach_<bone>" child on that bone.
    public void SetWorn(ItemDrop.ItemData item, bool worn)
    {
        if (m_worn.TryGetValue(item, out List<GameObject> shown)) foreach (GameObject go in shown) Destroy(go);
        m_worn.Remove(item);
        if (!worn || item.m_dropPrefab == null) return;
        shown = m_worn[item] = new List<GameObject>();
        foreach (Transform child in item.m_dropPrefab.transform)
        {
            string bone = child.name.StartsWith("attach_") ? child.name.Substring(7) : child.name == "attach" && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Helmet ? "Head" : null;
            Transform joint = bone != null ? Utils.FindChild(transform, bone) : null;
            if (joint == null) continue;
            GameObject go = Instantiate(child.gameObject, joint, false);
            go.SetActive(true);
            shown.Add(go);
        }
    }
}

public class ZSyncAnimation : MonoBehaviour
{
    public float m_speed = 1f;
    public readonly HashSet<string> m_triggers = new HashSet<string>();

    public void SetSpeed(float speed) => m_speed = speed;
    public void SetTrigger(string name) => m_triggers.Add(name);
    /// <summary>
    /// SetBool and SetFloat do nothing in this stub, while the game's ZSyncAnimation sets these
    /// animator parameters and syncs them to other clients.
    /// </summary>
    public void SetBool(string name, bool value) { }
    public void SetFloat(string name, float value) { }
}

public class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Ride = 110, All = 999
    }

    public readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();

    public void RaiseSkill(SkillType skill, float factor = 1f) => m_levels[skill] = GetSkillLevel(skill) + factor;
    public float GetSkillLevel(SkillType skill) => m_levels.TryGetValue(skill, out float v) ? v : 0f;
}

public class PlayerProfile
{
    public long m_playerID = 1L;
    public string m_playerName = "Player";
    public Vector3? m_customSpawnPoint;
    public Vector3? m_logoutPoint;

    /// <summary>
    /// The filename argument is ignored in this stub, while the game's PlayerProfile uses it to
    /// name the profile file it loads from and saves to.
    /// </summary>
    public PlayerProfile(string filename = "player") { }
    public long GetPlayerID() => m_playerID;
    public string GetName() => m_playerName;
    public void SetName(string name) => m_playerName = name;
    public bool HaveLogoutPoint() => m_logoutPoint.HasValue;
    public Vector3 GetLogoutPoint() => m_logoutPoint ?? Vector3.zero;
    public bool HaveCustomSpawnPoint() => m_customSpawnPoint.HasValue;
    public Vector3 GetCustomSpawnPoint() => m_customSpawnPoint ?? Vector3.zero;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCustomSpawnPoint(Vector3 point) => m_customSpawnPoint = point;
}
