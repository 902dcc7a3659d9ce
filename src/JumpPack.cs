using HarmonyLib;
using UnityEngine;

namespace Corvette;

// Jump Pack: a shoulder-slot backpack.
//   Jump  - a jump from the ground launches to a configured height.
//   Crouch in air - falls faster like a dive-drop.
//   Attack from a jump - slam downward and hit the landing spot.
//   Stored supplies - ammo kept in a pack-owned container refills the inventory.
public class JumpPackUser : MonoBehaviour
{
    private const string StoreKey = "oblefen_jumppack_items";

    private Player m_player;
    private Container m_store;
    /// <summary>
    /// Saves go to this item. It is null while a load is in progress, so the load's own change
    /// events never write half-loaded contents back.
    /// </summary>
    private ItemDrop.ItemData m_loadedFor;   // the pack item m_store is loaded for
    private float m_cooldownUntil;
    private bool m_dropping;
    private bool m_loading;
    private bool m_ejecting;            // guards EjectPacks against recursion
    private bool m_pendingHop;          // ground jump pressed; launch speed is set in FixedUpdate

    /// <summary>
    /// Static and shared by all instances. It is read in JumpPackWaterLaunchPatch, which checks for
    /// the local player before acting.
    /// </summary>
    public static float WaterLaunchUntil;   // near-surface stroke -> brief vertical launch

    private bool m_slamming;
    private float m_slamStart;
    private ItemDrop.ItemData m_slamWeapon;

    private ZNetView m_storeView;
    private Vector3 m_storeZdoPos;
    private float m_storeZdoTime;

    private static readonly AccessTools.FieldRef<Humanoid, ItemDrop.ItemData> ShoulderItem = AccessTools.FieldRefAccess<Humanoid, ItemDrop.ItemData>("m_shoulderItem");

    // --- equip / lookup --------------------------------------------------------

    public static JumpPackUser Get(Player player) =>
        player.GetComponent<JumpPackUser>() ?? player.gameObject.AddComponent<JumpPackUser>();

    // Returns the equipped pack item, or null.
    public static ItemDrop.ItemData Equipped(Humanoid human)
    {
        var item = ShoulderItem(human);
        return item != null && item.m_shared.m_name == "$item_oblefen_jumppack" ? item : null;
    }

    // --- lifecycle -------------------------------------------------------------

    private void Awake()
    {
        m_player = GetComponent<Player>();
    }

    private void OnDestroy()
    {
        DropStore();
    }

    // A pack cannot carry itself: any pack found in the store is returned to
    // the player, or dropped at his feet if his inventory is full.
    private void EjectPacks()
    {
        // Removing items from the store raises m_onChanged, which calls back into EjectPacks. The
        // flag stops that re-entry.
        if (m_store == null || m_ejecting) return;
        m_ejecting = true;
        try
        {
            var inv = m_store.GetInventory();
            // The list is copied first because RemoveItem changes the inventory while it is being
            // walked.
            foreach (var item in inv.GetAllItems().ToArray())
            {
                if (item.m_shared.m_name != "$item_oblefen_jumppack") continue;
                inv.RemoveItem(item);
                if (m_player == null || !m_player.GetInventory().AddItem(item))
                {
                    var pos = (m_player != null ? m_player.transform.position : transform.position) + Vector3.up;
                    ItemDrop.DropItem(item, item.m_stack, pos, Quaternion.identity);
                }
                m_player?.Message(MessageHud.MessageType.Center, "$oblefen_jumppack_noself");
            }
        }
        finally { m_ejecting = false; }
    }

    private void DropStore()
    {
        if (m_store == null) return;
        // Any pack inside the store must be moved out first, or it would be destroyed along with
        // the container.
        EjectPacks();   // pull pack gear out before the container goes away
        // A networked store is destroyed through its ZNetView.
        var view = m_store.GetComponent<ZNetView>();
        if (view != null && view.IsValid()) view.Destroy();
        else Object.Destroy(m_store.gameObject);
        m_store = null;
        m_loadedFor = null;
    }

    private void Update()
    {
        // Only the local player's pack is driven. Other players' copies of this component stay
        // idle.
        if (m_player == null || m_player != Player.m_localPlayer) return;

        var packItem = Equipped(m_player);
        Watchdog.Crumb("jumppack");
        if (packItem == null)
        {
            // Pack removed: close the store window first, then drop the store.
            if (m_store != null)
            {
                // The window is hidden before the store is destroyed, so InventoryGui never keeps
                // a destroyed container open.
                if (InventoryGui.instance != null && InventoryGui.IsVisible())
                    InventoryGui.instance.Hide();
                DropStore();
            }
            m_slamming = false;
            if (m_dropping) { m_dropping = false; SetFallCap(true); }
            m_pendingHop = false;
            return;
        }
        // The store follows the player; its ZDO position is synced after 2 m
        // of movement or once a second.
        if (m_store != null)
        {
            var pos = m_player.transform.position;
            m_store.transform.position = pos;
            // The comparison is against 4, the square of 2 m, so no square root is needed.
            if ((pos - m_storeZdoPos).sqrMagnitude > 4f || Time.time - m_storeZdoTime > 1f)
            {
                if (m_storeView == null || m_storeView.gameObject != m_store)
                    m_storeView = m_store.GetComponent<ZNetView>();
                if (m_storeView != null && m_storeView.IsValid())
                {
                    m_storeView.GetZDO().SetPosition(pos);
                    m_storeZdoPos = pos;
                    m_storeZdoTime = Time.time;
                }
            }
        }
        m_ammoTimer -= Time.deltaTime;
        // Top-ups run every 2 s. The first one comes after 3 s because m_ammoTimer starts at 3.
        if (m_ammoTimer <= 0f) { m_ammoTimer = 2f; TopUpAmmo(); }

        // Don't treat GetButton as settled while a menu owns input.
        bool ui = (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible();
        // A jump from the ground launches to the configured height (see FixedUpdate).
        if (!ui && ZInput.GetButtonDown("Jump") && !m_slamming && !m_player.IsSwimming() && !m_player.IsAttached() && !m_player.InPlaceMode() && m_player.IsOnGround()) m_pendingHop = true;

        // Water stroke: a brief vertical launch out of the water, applied
        // after vanilla UpdateSwimming (see JumpPackWaterLaunchPatch).
        if (!ui && ZInput.GetButtonDown("Jump") && !m_slamming && m_player.IsSwimming() && !m_player.IsAttached())
            WaterLaunchUntil = Time.time + 0.6f;

        // Crouch in mid-air falls faster, like a dive-drop.
        bool dropKey = !ui && !m_slamming && !m_player.IsOnGround() && !m_player.IsSwimming() && ZInput.GetButton("Crouch");
        if (dropKey && !m_dropping)
        {
            m_dropping = true;
            SetFallCap(false);   // lift the status effect's fall-speed cap
        }
        if (m_dropping)
        {
            // Releasing crouch, landing or entering water each end the dive and restore the fall
            // cap, unless a slam has lifted it; the slam's own end restores it then.
            if (!dropKey || m_player.IsOnGround() || m_player.IsSwimming())
            {
                m_dropping = false;
                if (!m_slamming) SetFallCap(true);
            }
        }

        if (m_slamming)
        {
            // A slam also ends after 6 s, so the fall cap cannot stay lifted if the player never
            // lands. Landing in water ends it without an impact.
            if (m_player.IsOnGround() || m_player.IsSwimming() || Time.time - m_slamStart > 6f)
            {
                m_slamming = false;
                SetFallCap(true);
                if (!m_player.IsSwimming()) Impact();
            }
        }
    }

    // Jump, drop and slam velocities are applied here.
    private void FixedUpdate()
    {
        // Skip the physics work unless a hop, dive or slam is actually active.
        if (m_player == null || (!m_pendingHop && !m_dropping && !m_slamming)) return;
        if (Equipped(m_player) == null) return;
        if (m_body == null) m_body = m_player.GetComponent<Rigidbody>();
        var body = m_body;
        if (body == null) return;

        if (m_pendingHop)
        {
            m_pendingHop = false;
            // Only an upward jump is raised to the configured launch speed.
            var v = body.linearVelocity;
            // A jump is raised only once the vanilla jump has given upward speed. If no jump took
            // place, the hop is dropped.
            if (v.y > 0.5f) body.linearVelocity = new Vector3(v.x, JumpSpeed(CorvettePlugin.JumpPackMaxHeight.Value), v.z);
        }

        if (m_dropping && !m_slamming)
        {
            var v = body.linearVelocity;
            // Mathf.Min keeps any faster fall as it is and only ever speeds the descent up.
            body.linearVelocity = new Vector3(v.x, Mathf.Min(v.y, -CorvettePlugin.JumpPackDropSpeed.Value), v.z);
        }
        else if (m_slamming)
        {
            // Straight down and no horizontal velocity.
            body.linearVelocity = new Vector3(0f, -CorvettePlugin.JumpPackSlamSpeed.Value, 0f);
        }
    }

    // Lifts or restores the pack status effect's fall-speed cap.
    private void SetFallCap(bool enabled)
    {
        var sman = m_player.GetSEMan();
        if (sman == null) return;
        var se = sman.GetStatusEffect("OBLEFEN_JumpPackEffect".GetStableHashCode()) as SE_Stats;
        if (se == null) return;
        if (!enabled)
        {
            // The saved cap is only overwritten when it is positive, so lifting the cap twice
            // never saves 0 and makes the lift permanent.
            if (se.m_maxMaxFallSpeed > 0f) m_savedFallCap = se.m_maxMaxFallSpeed;
            se.m_maxMaxFallSpeed = 0f;
        }
        else if (m_savedFallCap > 0f)
        {
            se.m_maxMaxFallSpeed = m_savedFallCap;
        }
    }

    /// <summary>
    /// v = sqrt(2gh). With g = 9.81 and h = 5, this gives about 9.9 m/s. Heights below 0.1 are
    /// clamped to 0.1.
    /// </summary>
    public static float JumpSpeed(float h) => Mathf.Sqrt(2f * Mathf.Abs(Physics.gravity.y) * Mathf.Max(0.1f, h));

    // Starts the slam when an attack is made high in the air with a club.
    // Returns true if the vanilla attack should be swallowed.
    public bool TryStartSlam(ItemDrop.ItemData weapon)
    {
        // A slam already under way returns true without checking the weapon, so every attack
        // during it is swallowed.
        if (m_slamming) return true;     // already committed; swallow further attacks
        if (weapon == null || weapon.m_shared.m_skillType != Skills.SkillType.Clubs) return false;
        if (Equipped(m_player) == null || m_player.IsOnGround() || m_player.IsSwimming()) return false;

        // Height above ground, not world y - terrain can sit above y=0.
        if (ZoneSystem.instance == null || !ZoneSystem.instance.GetGroundHeight(m_player.transform.position, out float groundY)) return false;
        if (m_player.transform.position.y - groundY < CorvettePlugin.JumpPackSlamHeight.Value) return false;

        if (Time.time < m_cooldownUntil)
        {
            m_player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_jumppack_cooldown") + " " + Mathf.CeilToInt(m_cooldownUntil - Time.time));
            // During cooldown the attack goes ahead as normal. Only a message is shown.
            return false;
        }

        m_slamming = true;
        m_slamStart = Time.time;
        m_slamWeapon = weapon;
        // The cooldown starts when the slam begins, not when it lands.
        m_cooldownUntil = Time.time + CorvettePlugin.JumpPackSlamCooldown.Value;
        SetFallCap(false);
        return true;
    }

    // Slam landing: creatures in the radius are hit, terrain is dug where the
    // player has build access, and props around the impact are broken.
    private void Impact()
    {
        var origin = m_player.transform.position;
        float radius = CorvettePlugin.JumpPackSlamRadius.Value;
        float reach = CorvettePlugin.JumpPackSlamTerrain.Value;

        // Hit effects of the iron sledge.
        foreach (string n in new[] {"vfx_sledge_iron_hit", "sfx_sledge_iron_hit"})
        {
            var p = global::Jotunn.Managers.PrefabManager.Instance.GetPrefab(n);
            if (p != null) Object.Instantiate(p, origin, Quaternion.identity);
        }

        // Creatures: knockback plus a configured percentage of the weapon's damage.
        float dmg = (m_slamWeapon != null ? m_slamWeapon.GetDamage().GetTotalDamage() : 0f) * CorvettePlugin.JumpPackSlamDamage.Value / 100f;
        int hit = 0;
        foreach (var c in Character.GetAllCharacters())
        {
            if (c == null || c == m_player || c.IsDead() || c.IsPlayer() || c.IsTamed()) continue;
            // This is a true 3D distance, so a creature well above or below the landing point is
            // missed even inside the horizontal radius.
            if (Vector3.Distance(c.transform.position, origin) > radius) continue;
            var h = new HitData();
            h.m_damage.m_blunt = dmg;
            h.m_pushForce = 80f;
            h.m_staggerMultiplier = 100f;
            h.m_point = c.GetCenterPoint();
            h.m_dir = (c.transform.position - origin).normalized;
            h.m_hitCollider = c.GetCollider();
            h.m_skill = Skills.SkillType.Clubs;
            h.m_hitType = HitData.HitType.PlayerHit;
            h.SetAttacker(m_player);
            c.Damage(h);
            hit++;
        }

        // Ground: one dig at the centre and four around it, only where the
        // player has build access.
        var op = global::Jotunn.Managers.PrefabManager.Instance.GetPrefab("digg_v3");
        // One access check covers the whole dig area because it uses the same reach radius.
        if (op != null && op.GetComponent<TerrainOp>() != null && PrivateArea.CheckAccess(origin, reach, false, false))
        {
            Object.Instantiate(op, origin, Quaternion.identity);
            for (int i = 0; i < 4; i++)
            {
                float a = i * Mathf.PI * 0.5f;
                // The four digs sit at 90° steps, 1.5 m inside the reach radius. If reach is below
                // 1.5, the factor turns negative and the digs land on the opposite side.
                Object.Instantiate(op, origin + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * (reach - 1.5f), Quaternion.identity);
            }
        }

        // Props in reach are broken; protected objects are skipped.
        var destroyed = new System.Collections.Generic.HashSet<GameObject>();
        int props = 0;
        foreach (var col in Physics.OverlapSphere(origin, reach, ~0, QueryTriggerInteraction.Collide))
        {
            var go = Projectile.FindHitObject(col);
            if (go == null) continue;
            if (go.GetComponent<Character>() != null) continue;
            var prop = go.GetComponent<IDestructible>();
            if (prop == null || FriendlyFire.IsProtected(go, m_player)) continue;

            // Mine rocks take a hit on every collider; other props are hit once.
            if (prop is MineRock5 || prop is MineRock || destroyed.Add(go))
            {
                var propHit = new HitData();
                propHit.m_damage.m_blunt = 10000f;
                propHit.m_damage.m_chop = 10000f;
                propHit.m_damage.m_pickaxe = 10000f;
                propHit.m_toolTier = 10;
                propHit.m_point = col.bounds.ClosestPoint(origin);
                propHit.m_dir = Vector3.down;
                propHit.m_hitCollider = col;
                propHit.m_hitType = HitData.HitType.PlayerHit;
                propHit.SetAttacker(m_player);
                prop.Damage(propHit);
                props++;
            }
        }
        CorvettePlugin.Log.LogInfo($"Jump pack slam: {hit} creatures hit for {dmg:F0} blunt, {props} objects broken.");
    }

    // --- backing container -----------------------------------------------------

    public Inventory EnsureStore(ItemDrop.ItemData pack)
    {
        if (pack == null) return null;
        if (m_store == null)
        {
            var prefab = global::Jotunn.Managers.PrefabManager.Instance.GetPrefab("OBLEFEN_JumpPackStore");
            if (prefab == null) return null;
            var store = Object.Instantiate(prefab, m_player.transform.position, Quaternion.identity);
            m_store = store.GetComponent<Container>();
            if (m_store == null) return null;
            m_loadedFor = null;
            // This handler is attached once per store instance and dies with it, because DropStore
            // nulls m_store and the next call creates a fresh container.
            m_store.GetInventory().m_onChanged += () =>
            {
                if (m_loading) return;
                EjectPacks();     // a pack cannot carry itself: return it, or drop it
                SaveStore(m_loadedFor);   // persist the contents on the pack item
            };
        }
        if (m_loadedFor != pack)
        {
            m_loading = true;
            m_loadedFor = null;   // no save target while loading
            try { LoadStore(pack); }
            finally { m_loading = false; }
            // Any pack change reloads the store from that pack's custom data, replacing the
            // contents it held before.
            m_loadedFor = pack;   // last, so a later save lands on the right item
        }
        // Store is static, so it points to the local player's store for
        // JumpPackKeepContainerPatch.
        Store = m_store;
        return m_store.GetInventory();
    }

    public static Container Store;   // the store last prepared, kept open by InventoryGui

    // Moves up to `maxStacks` stacks matching `match` out of the store into the
    // player's inventory, skipping stacks that do not fit.
    public static bool PullFromStore(Player player, System.Func<ItemDrop.ItemData, bool> match, int maxStacks = 1)
    {
        if (player == null || player != Player.m_localPlayer) return false;
        var pack = Equipped(player);
        if (pack == null) return false;

        var store = Get(player).EnsureStore(pack);
        if (store == null) return false;

        var inv = player.GetInventory();
        int pulled = 0;
        foreach (var stored in store.GetAllItems().ToArray())
        {
            if (pulled >= maxStacks) break;
            // A stack is moved only if it fits whole. Partial stacks are never split off.
            if (match(stored) && inv.CanAddItem(stored, stored.m_stack))
            {
                store.RemoveItem(stored);
                inv.AddItem(stored);
                pulled++;
            }
        }
        return pulled > 0;
    }

    private float m_ammoTimer = 3f;
    private Rigidbody m_body;
    private float m_savedFallCap;

    // For each ammo type (and eitr) in the store that the player carries none
    // of, one stack moves into the inventory. Runs every 2s, first after 3s.
    private void TopUpAmmo()
    {
        var pack = Equipped(m_player);
        if (pack == null) return;
        var store = EnsureStore(pack);
        if (store == null) return;
        var inv = m_player.GetInventory();

        var types = new System.Collections.Generic.HashSet<string>();
        foreach (var item in store.GetAllItems().ToArray())
        {
            string name = item.m_shared.m_name;
            // Only items with an ammo type, plus eitr, are topped up. Other stored items stay
            // where they are.
            if (string.IsNullOrEmpty(item.m_shared.m_ammoType) && name != "$item_eitr") continue;
            if (!types.Add(name)) continue;                       // one per type is enough
            // Ammo is topped up only when the player has run completely out of that item, never to
            // refill a partial stack.
            if (inv.CountItems(name) > 0) continue;               // already carrying some
            if (!inv.CanAddItem(item, item.m_stack)) continue;

            store.RemoveItem(item);
            inv.AddItem(item);
            m_player.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_jumppack_ammo") + " " + Localization.instance.Localize(name) + " x" + item.m_stack);
        }
    }

    // Called by JumpPackInventoryPatch when the inventory opens without a
    // container: ensures the store is loaded and shows it as the open container.
    public void OpenStore(ItemDrop.ItemData pack)
    {
        if (InventoryGui.instance == null) return;
        if (EnsureStore(pack) == null) return;
        InventoryGui.instance.Show(m_store, 1);
        Store = m_store;
        CorvettePlugin.Log.LogInfo($"Jump pack store opened ({m_store.GetInventory().GetAllItems().Count} items).");
    }

    // --- persistence -----------------------------------------------------------

    private void LoadStore(ItemDrop.ItemData pack)
    {
        var inv = m_store.GetInventory();
        // The store is cleared even when the pack has no saved data, so the previous pack's items
        // never carry over.
        inv.RemoveAll();
        if (pack.m_customData != null && pack.m_customData.TryGetValue(StoreKey, out string data) && !string.IsNullOrEmpty(data))
        {
            // Bad data is logged and leaves the store empty. If that empty store is then saved, it
            // overwrites the pack's stored string.
            try { inv.Load(new ZPackage(data)); }
            catch (System.Exception ex) { CorvettePlugin.Log.LogWarning("Jump pack: could not load stored items: " + ex.Message); }
        }
    }

    private void SaveStore(ItemDrop.ItemData pack)
    {
        if (m_store == null || pack == null) return;
        var pkg = new ZPackage();
        m_store.GetInventory().Save(pkg);
        pack.m_customData ??= new System.Collections.Generic.Dictionary<string, string>();
        // The contents are kept on the item itself, so they travel with the pack between players
        // and saves.
        pack.m_customData[StoreKey] = pkg.GetBase64();
    }
}

// --- hooks ---------------------------------------------------------------------

// Opening the inventory without a container shows the pack store beside it.
// Runs last, after other backpack and inventory mods.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
[HarmonyPriority(Priority.Last)]
[HarmonyAfter("vapok.mods.adventurebackpacks", "milkyteam.packpanel", "com.valheimmods.expandedplayerinventory")]
public static class JumpPackInventoryPatch
{
    private static bool s_inside;

    private static void Postfix(Container container)
    {
        // OpenStore calls InventoryGui.Show, which would fire this postfix again. The flag stops
        // that loop.
        if (s_inside) return;
        if (container != null) return;   // someone else's container: not the player's session
        var player = Player.m_localPlayer;
        if (player == null) return;
        var pack = JumpPackUser.Equipped(player);
        if (pack == null) return;

        s_inside = true;
        try { JumpPackUser.Get(player).OpenStore(pack); }
        finally { s_inside = false; }
    }
}

// While the inventory is visible and no world container is open, the pack
// store stays the current container.
[HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
[HarmonyPriority(Priority.Last)]
public static class JumpPackKeepContainerPatch
{
    private static readonly AccessTools.FieldRef<InventoryGui, Container> Current = AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");
    private static readonly AccessTools.FieldRef<InventoryGui, Animator> Anim = AccessTools.FieldRefAccess<InventoryGui, Animator>("m_animator");

    private static void Prefix(InventoryGui __instance, Player player)
    {
        // The check for a destroyed store is done through Unity's overloaded bool, since a
        // destroyed object compares unequal to null in C#.
        if (player == null || JumpPackUser.Store == null || !JumpPackUser.Store) return;   // no store, or it has been destroyed
        if (Current(__instance) != null) return;   // a world container is open
        // The animator's "visible" flag shows whether the inventory panel is open.
        if (!Anim(__instance).GetBool("visible")) return;   // inventory closed
        if (JumpPackUser.Equipped(player) == null) return;
        Current(__instance) = JumpPackUser.Store;
    }
}

// A ranged weapon without ammo in the inventory pulls one matching stack from
// the pack store.
[HarmonyPatch]
public static class JumpPackAmmoPatch
{
    private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(Attack), "EquipAmmoItem");
        yield return AccessTools.Method(typeof(Attack), "HaveAmmo");
    }

    private static void Prefix(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (!(character is Player player) || weapon == null || string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return;
        // Nothing is pulled while any matching ammo is still carried, so the pack store acts only
        // as a fallback.
        if (player.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType, null) != null) return;
        string type = weapon.m_shared.m_ammoType;
        JumpPackUser.PullFromStore(player, i => i.m_shared.m_ammoType == type, 1);
    }
}

// Jump while swimming: for a moment, vertical speed is raised to the launch speed.
[HarmonyPatch(typeof(Character), "UpdateSwimming")]
public static class JumpPackWaterLaunchPatch
{
    private static void Postfix(Character __instance)
    {
        if (Time.time >= JumpPackUser.WaterLaunchUntil) return;
        if (__instance != Player.m_localPlayer || JumpPackUser.Equipped(Player.m_localPlayer) == null) return;
        // Once out of the water the launch window is cleared, so a jump pressed earlier cannot
        // launch the player again later.
        if (!__instance.IsSwimming())
        {
            JumpPackUser.WaterLaunchUntil = 0f;
            return;
        }
        var body = __instance.GetComponent<Rigidbody>();
        if (body == null) return;
        var v = body.linearVelocity;
        // Mathf.Max only ever raises vertical speed during the 0.6 s window.
        body.linearVelocity = new Vector3(v.x, Mathf.Max(v.y, JumpPackUser.JumpSpeed(CorvettePlugin.JumpPackMaxHeight.Value)), v.z);
    }
}

// An attack in the air with the pack equipped may start a slam instead.
[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
public static class JumpPackSlamPatch
{
    private static bool Prefix(Humanoid __instance, bool secondaryAttack, ref bool __result)
    {
        if (!(__instance is Player player) || player != Player.m_localPlayer) return true;
        if (JumpPackUser.Equipped(player) == null) return true;
        if (JumpPackUser.Get(player).TryStartSlam(player.GetCurrentWeapon()))
        {
            // A swallowed attack reports false, as if the attack did not start.
            __result = false;
            return false;
        }
        return true;
    }
}
