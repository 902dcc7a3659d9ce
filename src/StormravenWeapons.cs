/*
 * Runs the Stormraven's guns for the local pilot and patches the stock HUD, input, ship physics
 * and attack code around the craft. StormravenInputPatch passes the pilot's attack flags into
 * Input and clears them for the character. Each Update then ticks the cooldowns, checks that the
 * local player steers this craft's ship, reads the mode keys and calls the fire method for each
 * selected weapon whose timer has run out. A fire method takes one round from the craft's cargo or
 * the pilot's inventory, builds the hit data and launches a projectile from a named muzzle point.
 * The HUD line is rebuilt at most every 0.2 s from the same mode, timer and ammo state.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Weapons of the Stormraven: autocannon, rocket pods and heavy bolter, picked with keys 1-3,
    /// or all of them at once with key 4. Shots follow the craft's aim direction.
    /// </summary>
    public class StormravenWeapons : MonoBehaviour
    {
        /// <summary>
        /// In All mode each of the three weapons keeps its own timer and ammo, so they fire at
        /// their own rates rather than in step.
        /// </summary>
        public enum Mode { Autocannon, Rockets, HeavyBolter, All }

        /// <summary>
        /// In the shown code the mode changes only through keys 1-4 in Update; it starts on the
        /// autocannon.
        /// </summary>
        public Mode Current = Mode.Autocannon;

        private Stormraven m_craft;
        private ZNetView m_nview;
        private Player m_pilot;
        private ItemDrop.ItemData m_fireStaff;
        private ItemDrop.ItemData m_bombStaff;
        private GameObject m_boltPrefab;
        private GameObject m_shellPrefab;
        private TextMeshProUGUI m_hud;
        /// <summary>
        /// m_hudTimer counts down to the next HUD refresh; m_lastMessage holds the Time.time of the
        /// last centre message shown by Say.
        /// </summary>
        private float m_hudTimer;
        private float m_lastMessage;

        /// <summary>
        /// The three cooldowns drop by deltaTime every frame and may go below zero; a weapon may
        /// fire once its value is at or below zero.
        /// </summary>
        private float m_acTimer;
        private float m_rocketCooldown;
        private float m_hbCooldown;
        /// <summary>
        /// m_acLeft flips before each autocannon shot. Because it starts false, the first shot
        /// leaves from MuzzleL.
        /// </summary>
        private bool m_acLeft;
        /// <summary>
        /// m_attack holds a press until the end of the next Update, while m_attackHold mirrors the
        /// latest held state.
        /// </summary>
        private bool m_attack;
        private bool m_attackHold;

        /// <summary>
        /// The cache is static, so every instance shares localized strings keyed by token; the
        /// shown code never clears it.
        /// </summary>
        private static readonly Dictionary<string, string> s_loc = new Dictionary<string, string>();

        private static string Loc(string t)
        {
            if (!s_loc.TryGetValue(t, out var s)) { s = Localization.instance.Localize(t); s_loc[t] = s; }
            return s;
        }

        private void Awake()
        {
            m_craft = GetComponent<Stormraven>();
            m_nview = GetComponent<ZNetView>();
        }

        /// <summary>
        /// The press is OR-ed in, so a click reported between two Updates still fires even if later
        /// input calls report false.
        /// </summary>
        public void Input(bool attack, bool attackHold) { m_attack |= attack; m_attackHold = attackHold; }

        /// <summary>
        /// The lookup runs only while m_fireStaff is null, so a missing fireball staff makes it run
        /// again each frame. The custom shells are preferred, and each falls back to its staff's
        /// projectile. The method returns true only when both prefabs are known.
        /// </summary>
        private bool Resolve()
        {
            if (m_fireStaff == null)
            {
                var fb = PrefabManager.Instance.GetPrefab("StaffFireball");
                // Unity's bool conversion on fb turns a missing prefab into null before
                // GetComponent is called.
                var f = fb && fb.GetComponent<ItemDrop>() ? fb.GetComponent<ItemDrop>() : null;
                m_fireStaff = f != null ? f.m_itemData : null;
                var cb = PrefabManager.Instance.GetPrefab("StaffClusterbomb");
                var c = cb && cb.GetComponent<ItemDrop>() ? cb.GetComponent<ItemDrop>() : null;
                m_bombStaff = c != null ? c.m_itemData : null;
                m_boltPrefab = PrefabManager.Instance.GetPrefab("OBLEFEN_BolterShell")
                    ?? (m_fireStaff != null ? m_fireStaff.m_shared.m_attack.m_attackProjectile : null);
                m_shellPrefab = PrefabManager.Instance.GetPrefab("OBLEFEN_CannonShell")
                    ?? (m_bombStaff != null ? m_bombStaff.m_shared.m_attack.m_attackProjectile : null);
            }
            return m_boltPrefab != null && m_shellPrefab != null;
        }

        /// <summary>
        /// Keys 1-4 and firing are ignored while chat, console, text input, menu, inventory or map
        /// is open, so typing a digit does not switch weapons.
        /// </summary>
        private static bool InputBlocked()
        {
            return (Chat.instance != null && Chat.instance.HasFocus()) || Console.IsVisible() || TextInput.IsVisible()
                || Menu.IsVisible() || InventoryGui.IsVisible() || Minimap.IsOpen();
        }

        private void Update()
        {
            if (m_craft == null || m_nview == null || !m_nview.IsValid()) return;
            float dt = Time.deltaTime;
            // The timers tick before the pilot check, so cooldowns keep running while nobody flies
            // the craft.
            m_acTimer -= dt; m_rocketCooldown -= dt; m_hbCooldown -= dt;

            var player = Player.m_localPlayer;
            // Clearing m_pilot also stops a running rocket salvo, which checks for a pilot before
            // each rocket.
            if (!player || player.GetControlledShip() != m_craft.Ship) { m_pilot = null; m_attack = false; HideHud(); return; }
            m_pilot = player;
            Watchdog.Crumb("raven.weapons");
            // Without both projectile prefabs nothing fires and the HUD is not refreshed this
            // frame.
            if (!Resolve()) return;

            if (!InputBlocked())
            {
                // The keys are read separately, so when several are pressed in one frame the
                // highest number wins; Say throttles the announcement.
                if (ZInput.GetKeyDown(KeyCode.Alpha1, true)) { Current = Mode.Autocannon; Say("$oblefen_sr_autocannon"); }
                if (ZInput.GetKeyDown(KeyCode.Alpha2, true)) { Current = Mode.Rockets;     Say("$oblefen_sr_rockets"); }
                if (ZInput.GetKeyDown(KeyCode.Alpha3, true)) { Current = Mode.HeavyBolter; Say("$oblefen_sr_heavybolter"); }
                if (ZInput.GetKeyDown(KeyCode.Alpha4, true)) { Current = Mode.All;         Say("$oblefen_sr_allguns"); }
                if (m_attack || m_attackHold)
                {
                    if (Current == Mode.Autocannon || Current == Mode.All)
                        if (m_acTimer <= 0f && FireAutocannon()) m_acTimer = 60f / Mathf.Max(30f, CorvettePlugin.StormravenAutocannonRpm.Value);
                    if (Current == Mode.Rockets || Current == Mode.All)
                        if (m_rocketCooldown <= 0f && FireRockets()) m_rocketCooldown = CorvettePlugin.StormravenRocketCooldown.Value;
                    if (Current == Mode.HeavyBolter || Current == Mode.All)
                        if (m_hbCooldown <= 0f && FireHeavyBolter()) m_hbCooldown = CorvettePlugin.StormravenHeavyBolterCooldown.Value;
                }
            }
            // The latched press is dropped even when input was blocked, so a click made in a menu
            // does not fire later.
            m_attack = false;
            // The HUD keeps updating while input is blocked.
            UpdateHud(dt);
        }

        // ---- Ammo -------------------------------------------------------------------------------

        private static bool IsGrenade(ItemDrop.ItemData i)
            => i != null && i.m_shared != null && i.m_shared.m_name == "$item_oblefen_thermite_grenade";

        /// <summary>Looks for a matching item in the craft's cargo first, then in the pilot's inventory,
        /// and as a last resort pulls one from storage into the pilot's inventory.</summary>
        private ItemDrop.ItemData FindItem(System.Func<ItemDrop.ItemData, bool> pred, out Inventory owner)
        {
            // The search order is cargo, then the pilot's inventory, then storage. owner reports
            // which inventory holds the found item, so the caller removes the round from there.
            owner = m_craft.Cargo();
            if (owner != null)
                foreach (var i in owner.GetAllItems())
                    if (i.m_stack > 0 && pred(i)) return i;
            owner = m_pilot != null ? m_pilot.GetInventory() : null;
            // When there is no pilot, both the result and owner are null, and no storage pull is
            // tried.
            if (owner == null) return null;
            foreach (var i in owner.GetAllItems())
                if (i.m_stack > 0 && pred(i)) return i;
            // Nothing carried: pull one from storage and look again.
            JumpPackUser.PullFromStore(m_pilot, pred, 1);
            foreach (var i in owner.GetAllItems())
                if (i.m_stack > 0 && pred(i)) return i;
            return null;
        }

        /// <summary>
        /// This sums the stack sizes of every match in cargo and the pilot's inventory for the HUD.
        /// Storage is not counted, so the HUD can show x0 while a shot still succeeds through a
        /// pull.
        /// </summary>
        private int Count(System.Func<ItemDrop.ItemData, bool> pred)
        {
            int n = 0;
            var cargo = m_craft.Cargo();
            if (cargo != null) foreach (var i in cargo.GetAllItems()) if (pred(i)) n += i.m_stack;
            var belt = m_pilot != null ? m_pilot.GetInventory() : null;
            if (belt != null) foreach (var i in belt.GetAllItems()) if (pred(i)) n += i.m_stack;
            return n;
        }

        private void Say(string token)
        {
            // At most one message is shown per 0.7 s, which keeps a dry gun firing every frame
            // from flooding the screen.
            if (Time.time - m_lastMessage < 0.7f || MessageHud.instance == null) return;
            m_lastMessage = Time.time;
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, Localization.instance.Localize(token));
        }

        // ---- Firing -------------------------------------------------------------------------------

        private HitData BaseHit(ItemDrop.ItemData staff)
        {
            // The hit starts with no damage, and callers add their own. The skill comes from the
            // staff, with ElementalMagic when no staff was found.
            return new HitData
            {
                m_toolTier = 10, m_hitType = HitData.HitType.Turret,
                m_itemWorldLevel = (byte)Game.m_worldLevel,
                m_skill = staff != null ? staff.m_shared.m_skillType : Skills.SkillType.ElementalMagic,
                m_blockable = true, m_dodgeable = true
            };
        }

        /// <summary>
        /// The returned object exists even when the prefab has no IProjectile, so callers can still
        /// attach components to it.
        /// </summary>
        private GameObject Launch(GameObject prefab, Vector3 pos, Vector3 dir, float vel, HitData hit, ItemDrop.ItemData staff)
        {
            // The rotation is given at Instantiate so the shell starts out facing its flight direction.
            var go = Object.Instantiate(prefab, pos, Quaternion.LookRotation(dir));
            var shell = go.AddComponent<CorvetteShell>();
            shell.Ship = transform;    // a shell fires from the Raven, never from the character it carries
            shell.Gunner = m_pilot;
            shell.BaseDamage = 0f;     // the damage comes from the hit alone
            shell.Skill = hit.m_skill;
            var proj = go.GetComponent<IProjectile>();
            if (proj == null) return go;
            // The launch velocity is the direction times vel, so vel is in metres per second only
            // when dir has unit length.
            proj.Setup(m_pilot, dir * vel, 10f, hit, staff, null);
            return go;
        }

        /// <summary>
        /// This pitches dir about the axis dir × up, then yaws it about world up. Each angle is
        /// drawn uniformly in [-degrees, degrees], so 1.5 allows up to 1.5° in each direction.
        /// </summary>
        private static Vector3 Spread(Vector3 dir, float degrees)
        {
            var r = Vector3.Cross(dir, Vector3.up);
            dir = Quaternion.AngleAxis(Random.Range(-degrees, degrees), r) * dir;
            return Quaternion.AngleAxis(Random.Range(-degrees, degrees), Vector3.up) * dir;
        }

        /// <summary>
        /// This cache maps muzzle names to transforms. Entries may hold null, and Muzzle searches
        /// again for those.
        /// </summary>
        private readonly Dictionary<string, Transform> m_points = new Dictionary<string, Transform>();

        /// <summary>
        /// This searches every descendant of the "raven" child, inactive ones included. If nothing
        /// matches, it uses a point 8 m ahead of and 3 m above the craft's origin.
        /// </summary>
        private Vector3 Point(string name)
        {
            var mesh = transform.Find("raven");
            if (mesh != null) foreach (var t in mesh.GetComponentsInChildren<Transform>(true)) if (t.name == name) return t.position;
            return transform.position + transform.forward * 8f + Vector3.up * 3f;
        }

        private Vector3 Muzzle(string name)
        {
            // A destroyed transform compares equal to null in Unity, so a stale entry also
            // triggers a fresh search.
            if (!m_points.TryGetValue(name, out var t) || t == null)
            {
                t = null;
                var mesh = transform.Find("raven");
                if (mesh != null) foreach (var c in mesh.GetComponentsInChildren<Transform>(true)) if (c.name == name) { t = c; break; }
                m_points[name] = t;
            }
            // When no point was found, Point searches again before returning its fixed fallback
            // position.
            return t != null ? t.position : Point(name);
        }

        /// <summary>
        /// Damage is the round's own damage plus 40 blunt and 40 fire scaled by the percent
        /// setting. For example, 150 gives k = 1.5 and adds 60 blunt and 60 fire.
        /// </summary>
        private bool FireAutocannon()
        {
            var a = FindItem(Bolter.IsAmmo, out var cargo);
            if (a == null) { Say("$oblefen_dread_noammo"); return false; }
            cargo.RemoveOneItem(a);
            var hit = BaseHit(m_fireStaff);
            hit.m_damage.Add(a.GetDamage());
            float k = CorvettePlugin.StormravenAutocannonDamage.Value / 100f;
            hit.m_damage.m_blunt += 40f * k; hit.m_damage.m_fire += 40f * k;
            hit.m_pushForce = 40f; hit.m_staggerMultiplier = 2f;
            m_acLeft = !m_acLeft;
            Sfx.Play("sfx_arbalest_fire", Muzzle(m_acLeft ? "MuzzleL" : "MuzzleR"));
            Launch(m_boltPrefab, Muzzle(m_acLeft ? "MuzzleL" : "MuzzleR"), Spread(m_craft.AimDirection(), 1.5f),
                CorvettePlugin.BolterVelocity.Value, hit, m_fireStaff);
            return true;
        }

        /// <summary>
        /// One grenade pays for the whole salvo. The salvo runs as a coroutine, so this returns
        /// true at once.
        /// </summary>
        private bool FireRockets()
        {
            var g = FindItem(IsGrenade, out var cargo);
            if (g == null) { Say("$oblefen_dread_nogrenade"); return false; }
            cargo.RemoveOneItem(g);
            StartCoroutine(Salvo());
            return true;
        }

        private System.Collections.IEnumerator Salvo()
        {
            // Rockets go out 0.12 s apart and alternate pods, starting on the left. The aim is
            // read again for each rocket, so the salvo follows a turning craft.
            for (int i = 0; i < Stormraven.RocketsPerSalvo; i++)
            {
                if (m_pilot == null) yield break;
                var hit = BaseHit(m_bombStaff);
                float dmg = CorvettePlugin.StormravenRocketDamage.Value;
                // The configured damage is split evenly, so 100 becomes 50 blunt and 50 fire on
                // the shell, while RocketBlast receives the full 100.
                hit.m_damage.m_blunt = dmg * 0.5f; hit.m_damage.m_fire = dmg * 0.5f;
                hit.m_pushForce = 80f; hit.m_staggerMultiplier = 2f;
                var aim = m_craft.AimDirection();
                Sfx.Play("sfx_catapult_shoot", Muzzle(i % 2 == 0 ? "PodL" : "PodR"));
                var shell = Launch(m_shellPrefab, Muzzle(i % 2 == 0 ? "PodL" : "PodR"), Spread(aim, 1.5f),
                    CorvettePlugin.StormravenRocketVelocity.Value, hit, m_bombStaff);
                if (shell != null)
                {
                    var blast = shell.AddComponent<RocketBlast>();
                    blast.Shooter = m_pilot; blast.Craft = transform; blast.Damage = dmg;
                }
                // WaitForSeconds uses scaled game time.
                yield return new WaitForSeconds(0.12f);
            }
        }

        private static bool IsAnyProjectile(ItemDrop.ItemData i)
            => i != null && i.m_shared != null && (i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo
                || i.m_shared.m_itemType == ItemDrop.ItemData.ItemType.AmmoNonEquipable);

        /// <summary>
        /// One heavy round fires both nose barrels. Each barrel gets the configured damage split
        /// into blunt and pierce plus the round's own damage, so the round's damage lands twice.
        /// The spread is tighter than the other guns, at 0.6°.
        /// </summary>
        private bool FireHeavyBolter()
        {
            var a = FindItem(Bolter.IsHeavyAmmo, out var cargo);
            if (a == null) { Say("$oblefen_sr_noheavyammo"); return false; }
            cargo.RemoveOneItem(a);
            var dt = a.GetDamage();
            for (int barrel = 0; barrel < 2; barrel++)
            {
                var hit = BaseHit(m_bombStaff);
                float dmg = CorvettePlugin.StormravenHeavyBolterDamage.Value;
                hit.m_damage.m_blunt = dmg * 0.5f; hit.m_damage.m_pierce = dmg * 0.5f;
                hit.m_pushForce = 150f; hit.m_staggerMultiplier = 4f;
                hit.m_damage.Add(dt);
                Sfx.Play("sfx_arbalest_fire", Muzzle(barrel == 0 ? "NoseL" : "NoseR"));
                Launch(m_shellPrefab, Muzzle(barrel == 0 ? "NoseL" : "NoseR"), Spread(m_craft.AimDirection(), 0.6f),
                    CorvettePlugin.StormravenHeavyBolterVelocity.Value, hit, m_bombStaff);
            }
            return true;
        }

        // ---- Hud ----------------------------------------------------------------------------------

        private void UpdateHud(float dt)
        {
            // An active weapon entry is drawn in gold and an inactive one in grey; the token is
            // localized through the cache.
            string Pick(bool on, string key, string token)
                => (on ? "<color=#ffd27a>[" : "<color=#8a8a8a>[") + key + "] " + Loc(token) + "</color>";
            m_hudTimer -= dt;
            // The HUD refreshes at most every 0.2 s. A failed build therefore retries only on the
            // next refresh.
            if (m_hudTimer > 0f) return;
            m_hudTimer = 0.2f;
            if (Hud.instance == null || Hud.IsUserHidden()) { HideHud(); return; }
            if (m_hud == null && !BuildHud()) return;

            int ac = Count(Bolter.IsAmmo), hb = Count(Bolter.IsHeavyAmmo);
            // Health 0.456 rounds to 46%; a craft without a wear component shows 100%.
            int hull = m_craft.Wear != null ? Mathf.RoundToInt(m_craft.Wear.GetHealthPercentage() * 100f) : 100;
            // The rocket entry shows its remaining cooldown rounded up, so 2.3 s appears as "3s".
            // Fuel is clamped at zero and rounded up.
            string text =
                Pick(AutocannonOn(), "1", "$oblefen_sr_autocannon") + " x" + ac + "   "
                + Pick(RocketsOn(), "2", "$oblefen_sr_rockets") + (m_rocketCooldown > 0f ? " " + Mathf.CeilToInt(m_rocketCooldown) + "s" : "") + "   "
                + Pick(HeavyBolterOn(), "3", "$oblefen_sr_heavybolter") + " x" + hb + "   "
                + Pick(Current == Mode.All, "4", "$oblefen_sr_allguns")
                + "     <color=#9fd3ff>" + Loc("$oblefen_dread_alt") + " " + Mathf.RoundToInt(m_craft.Altitude) + " m  " + Loc("$oblefen_sr_speed") + " " + Mathf.RoundToInt(m_craft.Speed) + " m/s  " + Loc("$oblefen_dread_fuel") + " " + Mathf.CeilToInt(Mathf.Max(0f, m_craft.FuelSeconds)) + "s</color>     <color=#ffd27a>"
                + Loc("$oblefen_dread_armor") + " " + hull + "%</color>";
            // The text is assigned only when it changed, so the text mesh is not rebuilt on every
            // refresh.
            if (text != m_hud.text) m_hud.text = text;
            if (!m_hud.gameObject.activeSelf) m_hud.gameObject.SetActive(true);

            // These local functions are declared after use, which C# allows; each treats All as
            // enabling the weapon.
            bool AutocannonOn() => Current == Mode.Autocannon || Current == Mode.All;
            bool RocketsOn() => Current == Mode.Rockets || Current == Mode.All;
            bool HeavyBolterOn() => Current == Mode.HeavyBolter || Current == Mode.All;
        }

        /// <summary>
        /// This clones the stock hover-name label so the HUD inherits its font and style. The clone
        /// is anchored at the top centre, 44 px below the edge, in a 1500×40 box. If the clone has
        /// no text component, it is destroyed and false is returned.
        /// </summary>
        private bool BuildHud()
        {
            if (Hud.instance.m_hoverName == null) return false;
            var parent = Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : Hud.instance.m_hoverName.transform.parent;
            var go = Object.Instantiate(Hud.instance.m_hoverName.gameObject, parent);
            go.name = "OBLEFEN_RavenHud";
            m_hud = go.GetComponent<TextMeshProUGUI>();
            if (m_hud == null) { Object.Destroy(go); return false; }
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = new Vector2(0f, -44f);
            rt.sizeDelta = new Vector2(1500f, 40f);
            m_hud.alignment = TextAlignmentOptions.Center;
            m_hud.fontSize = Mathf.Max(20f, m_hud.fontSize);
            m_hud.text = "";
            return true;
        }

        /// <summary>
        /// Hiding only deactivates the label so it can be reused. OnDestroy removes it, since it
        /// lives under the game HUD rather than under the craft.
        /// </summary>
        private void HideHud() { if (m_hud != null && m_hud.gameObject.activeSelf) m_hud.gameObject.SetActive(false); }
        private void OnDestroy() { if (m_hud != null) Object.Destroy(m_hud.gameObject); }
    }

    // ---- Patches --------------------------------------------------------------------------------

    /// <summary>Hides the stock ship HUD while a Stormraven is piloted; the craft draws its own.</summary>
    [HarmonyPatch(typeof(Hud), "UpdateShipHud")]
    public static class StormravenShipHudPatch
    {
        /// <summary>
        /// Returning false skips the stock ship HUD update for a Stormraven only, and hides its
        /// root; other ships update normally.
        /// </summary>
        private static bool Prefix(Hud __instance, Player player)
        {
            var ship = player != null ? player.GetControlledShip() : null;
            if (ship == null || VehicleCache.Get(ship).Stormraven == null) return true;
            if (__instance.m_shipHudRoot != null && __instance.m_shipHudRoot.activeSelf)
                __instance.m_shipHudRoot.SetActive(false);
            return false;
        }
    }

    /// <summary>Keeps the crosshair up while the player steers a ship or pilots a dreadnought.</summary>
    [HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
    public static class VehicleCrosshairPatch
    {
        /// <summary>
        /// This runs after the stock update and forces the crosshair back on while any ship is
        /// steered or a dreadnought is piloted.
        /// </summary>
        private static void Postfix(Hud __instance, Player player)
        {
            if (player == null || __instance.m_crosshair == null || (player.GetControlledShip() == null && !Dreadnought.IsPiloting(player, out _))) return;
            if (!__instance.m_crosshair.gameObject.activeSelf) __instance.m_crosshair.gameObject.SetActive(true);
        }
    }

    /// <summary>A Stormraven with its engine off skips the ship's own fixed update.</summary>
    [HarmonyPatch(typeof(Ship), "CustomFixedUpdate")]
    public static class StormravenLandedPatch
    {
        /// <summary>
        /// Returning false skips the ship's fixed update while a Stormraven's engine is off; other
        /// ships are unaffected.
        /// </summary>
        private static bool Prefix(Ship __instance)
        {
            var craft = VehicleCache.Get(__instance).Stormraven;
            return craft == null || craft.Engine;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    public static class StormravenInputPatch
    {
        /// <summary>
        /// Only the local pilot of a Stormraven is changed. The attack flags go to the weapons
        /// first, then all combat, jump and crouch inputs are cleared so the character does not
        /// swing, block or jump while flying.
        /// </summary>
        private static void Prefix(Player __instance,
            ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool secondaryAttackHold,
            ref bool block, ref bool blockHold, ref bool jump, ref bool crouch)
        {
            if (__instance != Player.m_localPlayer || !Stormraven.IsPiloting(__instance, out var craft)) return;
            var weapons = craft.GetComponent<StormravenWeapons>();
            if (weapons != null) weapons.Input(attack, attackHold);
            attack = attackHold = secondaryAttack = secondaryAttackHold = block = blockHold = jump = crouch = false;
        }
    }

    [HarmonyPatch(typeof(Player), "UseHotbarItem")]
    public static class StormravenHotbarPatch
    {
        /// <summary>
        /// Skipping hotbar use leaves the number keys to the weapon selector while piloting.
        /// </summary>
        private static bool Prefix(Player __instance)
            => !(__instance == Player.m_localPlayer && Stormraven.IsPiloting(__instance, out _));
    }

    /// <summary>Sail force of a Stormraven: none while its engine runs, otherwise a ninth of the
    /// usual force, smoothed like the stock wind change.</summary>
    [HarmonyPatch(typeof(Ship), "GetSailForce")]
    [HarmonyPriority(Priority.High)]
    public static class StormravenThrustPatch
    {
        static readonly AccessTools.FieldRef<Ship, Vector3> SailForce = AccessTools.FieldRefAccess<Ship, Vector3>("m_sailForce");
        static readonly AccessTools.FieldRef<Ship, Vector3> WindChangeVelocity = AccessTools.FieldRefAccess<Ship, Vector3>("m_windChangeVelocity");

        /// <summary>
        /// The factor is 0 with the engine on and 3/9 with it off, and it is squared. With the
        /// engine off and sailSize 1, the target is m_sailForceFactor / 9 along the ship's forward
        /// axis. SmoothDamp works on the ship's own private fields, with 0.5 s smoothing and a
        /// maximum speed of 99, so the smoothing carries over between calls.
        /// </summary>
        private static bool Prefix(Ship __instance, float sailSize, ref Vector3 __result)
        {
            var craft = VehicleCache.Get(__instance).Stormraven;
            if (craft == null) return true;

            float factor = (craft.Engine ? 0f : 3f) / 9f;
            Vector3 target = __instance.transform.forward * (__instance.m_sailForceFactor * sailSize * factor * factor);
            ref Vector3 v = ref WindChangeVelocity(__instance);
            SailForce(__instance) = Vector3.SmoothDamp(SailForce(__instance), target, ref v, 0.5f, 99f);
            __result = SailForce(__instance);
            return false;
        }
    }

    /// <summary>Click-fire weapons: when the attack stops before any projectile burst went out, the
    /// attack is triggered if needed and exactly one burst is fired.</summary>
    [HarmonyPatch(typeof(Attack), nameof(Attack.Stop))]
    public static class SwivelClickPatch
    {
        static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> Weapon = AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
        static readonly AccessTools.FieldRef<Attack, bool> Started = AccessTools.FieldRefAccess<Attack, bool>("m_projectileAttackStarted");
        static readonly AccessTools.FieldRef<Attack, int> Fired = AccessTools.FieldRefAccess<Attack, int>("m_projectileBurstsFired");
        static readonly AccessTools.FieldRef<Attack, bool> Done = AccessTools.FieldRefAccess<Attack, bool>("m_attackDone");
        static readonly AccessTools.FieldRef<Attack, Humanoid> Holder = AccessTools.FieldRefAccess<Attack, Humanoid>("m_character");
        /// <summary>
        /// AccessTools.Method gives null when the method is not found, which is why both calls use
        /// ?.Invoke.
        /// </summary>
        static readonly System.Reflection.MethodInfo Trigger = AccessTools.Method(typeof(Attack), "OnAttackTrigger");
        static readonly System.Reflection.MethodInfo Burst = AccessTools.Method(typeof(Attack), "FireProjectileBurst");

        /// <summary>
        /// This acts before Stop only for configured weapons whose attack is not done and has fired
        /// no burst, and only while the holder is alive and still wields the weapon. It triggers
        /// the attack if the projectile phase has not started, then fires one burst. Any exception
        /// is logged as a warning, and Stop still runs.
        /// </summary>
        private static void Prefix(Attack __instance)
        {
            try
            {
                var weapon = Weapon(__instance);
                if (weapon == null || !CorvettePlugin.ClickFireWeapons.Contains(weapon.m_shared.m_name) ||
                    Done(__instance) || Fired(__instance) > 0) return;
                var holder = Holder(__instance);
                if (holder == null || holder.GetCurrentWeapon() != weapon || holder.IsDead()) return;
                if (!Started(__instance)) Trigger?.Invoke(__instance, null);
                // The count is checked again after the trigger, so a burst the trigger already
                // fired is not doubled. It is then set to 1 to mark the burst as done.
                if (Started(__instance) && Fired(__instance) == 0) { Burst?.Invoke(__instance, null); Fired(__instance) = 1; }
            }
            catch (System.Exception e) { CorvettePlugin.Log.LogWarning($"Swivel click-fire failed: {e.Message}"); }
        }
    }
}
