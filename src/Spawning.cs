/*
 * Runs the pet lifecycle: bosses drop eggs, eggs hatch into pets, pets turn into soul cores, and
 * cores turn back into pets. PetMark reads a pet's identity from its ZDO, tints it and runs its
 * owner-side auras. Holding interact recalls the pet into a live core, and death drops a dead
 * core. A thrown live core spawns the pet where it hits, and a core that never hits is dropped
 * back. The chaos altar, a container, hatches eggs after HatchHours and revives dead cores for
 * trophies. AltarSeeder places that altar near the start temple once per world, guarded by a
 * global key.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public class PetMark : MonoBehaviour
    {
        /// <summary>
        /// Prefab, BossName, Owner and World are copied from the ZDO in Setup and written back into
        /// cores on recall or death.
        /// </summary>
        public string Prefab;
        public string BossName;
        public string Owner;
        public bool World;  // was a world boss

        Character m_character;
        ZNetView m_nview;
        bool m_styled;

        /// <summary>
        /// The first debuff pulse fires 20 seconds after spawn and the first buff pulse after 5;
        /// later pulses use the configured intervals.
        /// </summary>
        float m_debuffTimer = 20f;
        float m_buffTimer = 5f;
        /// <summary>
        /// -1 means no hold is in progress. m_lastHold starts far in the past so the first interact
        /// counts as a new hold.
        /// </summary>
        float m_holdStart = -1f;
        float m_lastHold = -10f;

        public static PetMark Apply(GameObject go, bool fresh)
        {
            // Reuses an existing PetMark, so Setup can run several times on the same object.
            PetMark mark = go.GetComponent<PetMark>() ?? go.AddComponent<PetMark>();
            mark.Setup(fresh);
            return mark;
        }

        void Setup(bool fresh)
        {
            m_character = GetComponent<Character>();
            m_nview = GetComponent<ZNetView>();
            // Without a valid network view or Character, the fields stay unset and the pet is
            // neither tamed nor tinted.
            if (m_nview == null || !m_nview.IsValid() || m_character == null) return;

            ZDO zdo = m_nview.GetZDO();
            Prefab = zdo.GetString("oblefen_pet_prefab", "");
            BossName = zdo.GetString("oblefen_pet_boss", "");
            Owner = zdo.GetString("oblefen_pet_owner", "");
            World = zdo.GetInt("oblefen_pet_world", 0) == 1;

            // Creatures without a Tameable get one here, so hold-interacting them reaches
            // PetRecallPatch through Tameable.Interact.
            if (GetComponent<Tameable>() == null)
            {
                Tameable tame = gameObject.AddComponent<Tameable>();
                tame.m_commandable = true;
                tame.m_fedDuration = 3600f;
                tame.m_tamingTime = 1f;
            }

            // Level, taming and the health boost apply only to a freshly spawned pet and only on
            // its owner. For example, a base max health of 2500 with a multiplier of 2 becomes
            // 5000, and the pet starts at full health.
            if (fresh && m_nview.IsOwner())
            {
                m_character.SetLevel(CorvettePlugin.PetLevel.Value);
                m_character.SetTamed(true);
                GetComponent<MonsterAI>()?.MakeTame();
                if (World)
                {
                    m_character.SetMaxHealth(m_character.GetMaxHealthBase()
                        * CorvettePlugin.PetWorldBossHealth.Value);
                    m_character.SetHealth(m_character.GetMaxHealth());
                }
                zdo.Set("oblefen_max_hp", m_character.GetMaxHealth());
            }
            // Cleared on every Setup so the pet is never treated as a boss again.
            m_character.m_boss = false;
            if (!string.IsNullOrEmpty(BossName)) m_character.m_name = BossName;

            // m_styled keeps repeated Apply calls from tinting again. An unparsable colour string
            // falls back to white.
            if (!m_styled)
            {
                m_styled = true;
                // re-color; particle renderers are skipped.
                Color c = ColorUtility.TryParseHtmlString(
                    "#" + zdo.GetString("oblefen_pet_color", "FFFFFF"), out Color parsed)
                    ? parsed : Color.white;
                foreach (Renderer rend in GetComponentsInChildren<Renderer>(true))
                {
                    if (rend is ParticleSystemRenderer) continue;
                    // Unity's Renderer.materials returns per-renderer material instances, so the
                    // tint does not spread to other creatures that share the material.
                    foreach (Material mat in rend.materials)
                    {
                        if (mat != null && mat.HasProperty("_Color")) mat.SetColor("_Color", c);
                    }
                }
            }
        }

        void Update()
        {
            // Only the owning client runs the auras, so each pulse happens once across the
            // network.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_character == null
                || m_character.IsDead()) return;

            float dt = Time.deltaTime;
            m_debuffTimer -= dt;
            m_buffTimer -= dt;

            if (m_debuffTimer <= 0f)
            {
                m_debuffTimer = CorvettePlugin.PetDebuffInterval.Value;
                // One effect is picked per pulse and applied to every living, untamed non-player
                // within PetAuraRange.
                string effect = CorvettePlugin.WeaponEffects[
                    UnityEngine.Random.Range(0, CorvettePlugin.WeaponEffects.Length)];
                foreach (Character c in Character.GetAllCharacters())
                {
                    if (c == null || c.IsDead() || c.IsPlayer() || c.IsTamed()) continue;
                    if (Vector3.Distance(c.transform.position, transform.position)
                        > CorvettePlugin.PetAuraRange.Value) continue;
                    Enchant.ApplyEffectTo(c, effect, 20f, m_character);
                }
            }

            if (m_buffTimer <= 0f)
            {
                m_buffTimer = CorvettePlugin.PetBuffInterval.Value;
                // Each pulse either heals everyone in range or gives them all the same random
                // buff. A buff is picked even on heal pulses but is not used then.
                bool heal = UnityEngine.Random.value < 0.5f;
                // pick one status effect at random
                string[] candidates = { "Rested", "Potion_stamina_medium", "Potion_health_medium" };
                string buff = candidates[UnityEngine.Random.Range(0, candidates.Length)];
                foreach (Character c in Character.GetAllCharacters())
                {
                    if (c == null || c.IsDead() || c == m_character) continue;
                    if (!c.IsPlayer() && !c.IsTamed()) continue;
                    if (Vector3.Distance(c.transform.position, transform.position)
                        > CorvettePlugin.PetAuraRange.Value) continue;
                    // Heals 15 percent of each target's own maximum, so a target with 200 max
                    // health gains 30.
                    if (heal) c.Heal(c.GetMaxHealth() * 0.15f, true);
                    else c.GetSEMan()?.AddStatusEffect(buff.GetStableHashCode(), true, 0, 0f);
                }
            }
        }

        // Called by the tameable patch: returns true when the recall completed.
        public bool HoldInteract(Player player)
        {
            // Returns false for a null or non-player user, which PetRecallPatch passes in as null.
            if (player == null || !m_nview.IsValid()) return false;

            // is this the owning player?
            if (!string.IsNullOrEmpty(Owner) && Owner != player.GetPlayerName())
            {
                player.Message(MessageHud.MessageType.Center, "$oblefen_pet_not_owner");
                m_holdStart = -1f;
                return false;
            }

            // Interact calls more than 0.5 seconds apart restart the hold. For example, a first
            // call at t=10 starts it, steady calls until t=11.5 complete the recall, and a
            // 0.6-second gap starts over.
            if (Time.time - m_lastHold > 0.5f) m_holdStart = -1f;
            m_lastHold = Time.time;
            if (m_holdStart < 0f)
            {
                m_holdStart = Time.time;
                return false;
            }
            if (Time.time - m_holdStart < 1.5f) return false;

            m_holdStart = -1f;
            Recall(player);
            return true;
        }

        void Recall(Player player)
        {
            // The name the player gave the tamed pet is kept in the core so it can be restored on
            // the next spawn.
            string petName = m_nview.GetZDO().GetString(ZDOVars.s_tamedName, "");
            ItemDrop.ItemData core = Pets.MakeItem("OBLEFEN_SoulCore", new Dictionary<string, string>
            {
                { "oblefen_core_prefab", Prefab },
                { "oblefen_core_name", BossName ?? "" },
                { "oblefen_core_owner", Owner ?? "" },
                { "oblefen_core_world", World ? "1" : "0" },
                { "oblefen_core_dead", "0" },
                { "oblefen_core_petname", petName ?? "" }
            });
            if (core == null) return;
            // If the inventory is full, the core is dropped just above the player instead.
            if (!player.GetInventory().AddItem(core))
            {
                ItemDrop.DropItem(core, 1, player.transform.position + Vector3.up, Quaternion.identity);
            }
            player.Message(MessageHud.MessageType.Center, "$oblefen_pet_recalled");
            // Ownership is claimed when this client is not the owner, then the networked pet is
            // destroyed.
            if (!m_nview.IsOwner()) m_nview.ClaimOwnership();
            m_nview.Destroy();
        }

        // Called on death of any pet (via prefix patch).
        public void OnPetDeath()
        {
            // Only the owner drops the dead core, so one core appears per death.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            string petName = m_nview.GetZDO().GetString(ZDOVars.s_tamedName, "");
            ItemDrop.ItemData core = Pets.MakeItem("OBLEFEN_SoulCore", new Dictionary<string, string>
            {
                { "oblefen_core_prefab", Prefab },
                { "oblefen_core_name", BossName ?? "" },
                { "oblefen_core_owner", Owner ?? "" },
                { "oblefen_core_world", World ? "1" : "0" },
                { "oblefen_core_dead", "1" },
                { "oblefen_core_petname", petName ?? "" }
            });
            if (core != null)
            {
                ItemDrop.DropItem(core, 1, transform.position + Vector3.up, Quaternion.identity);
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Character), "RPC_Damage")]
    public static class PetHitPatch
    {
        // Pets that were world bosses deal modified damage.
        static void Prefix(HitData hit)
        {
            Character attacker = hit?.GetAttacker();
            PetMark pet = attacker != null ? attacker.GetComponent<PetMark>() : null;
            // ApplyModifier scales the hit's damage, so with a multiplier of 1.5 a 40-point hit
            // from a former world boss deals 60.
            if (pet != null && pet.World) hit.ApplyModifier(CorvettePlugin.PetWorldBossDamage.Value);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Character), "OnDeath")]
    public static class PetDeathPatch
    {
        static void Prefix(Character __instance)
        {
            if (__instance == null || __instance.IsPlayer()) return;
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;

            PetMark pet = __instance.GetComponent<PetMark>();
            // Pets return here, so a dying pet never also drops an egg.
            if (pet != null) { pet.OnPetDeath(); return; }

            // A spawned or world boss dies: drop its egg.
            BossMark bossMark = __instance.GetComponent<BossMark>();
            string prefab = Utils.GetPrefabName(__instance.gameObject);
            // A BossMark passes its stored boss name. A plain world boss passes null and is
            // checked only when no BossMark is present.
            if (bossMark != null) { Pets.DropEgg(__instance, bossMark.BossName); return; }
            if (Pets.IsWorldBoss(prefab)) { Pets.DropEgg(__instance, null); return; }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Tameable), "Interact")]
    public static class PetRecallPatch
    {
        static bool Prefix(Tameable __instance, Humanoid user, bool hold, bool alt, ref bool __result)
        {
            // Only hold interactions on PetMark creatures are taken over; taps and other tameables
            // run the original Interact.
            if (!hold) return true;
            PetMark pm = __instance.GetComponent<PetMark>();
            if (pm == null) return true;
            // Skipping the original makes the interaction report whether the recall finished.
            __result = pm.HoldInteract(user as Player);
            return false;
        }
    }

    // Marks a thrown soul core, which turns into a pet where it lands.
    public class SoulCoreProjectile : MonoBehaviour
    {
        public bool Used;
        /// <summary>
        /// Reads the projectile's private m_weapon field to get the thrown item.
        /// </summary>
        static readonly HarmonyLib.AccessTools.FieldRef<Projectile, ItemDrop.ItemData>
            Weapon = HarmonyLib.AccessTools.FieldRefAccess<Projectile, ItemDrop.ItemData>("m_weapon");

        // kept on the ground if it expires without hitting
        void OnDestroy()
        {
            // Used is set by SoulCoreThrowPatch on a hit, so only projectiles that never hit drop
            // their core back.
            if (Used) return;
            Projectile proj = GetComponent<Projectile>();
            ItemDrop.ItemData item = proj != null ? Weapon(proj) : null;
            if (!Pets.IsCore(item)) return;
            ZNetView nview = GetComponent<ZNetView>();
            // A non-owner skips the drop so only one client creates it. Projectiles without a
            // valid view still drop.
            if (nview != null && nview.IsValid() && !nview.IsOwner()) return;
            ItemDrop.ItemData stack = item.Clone();
            // The dropped copy is a single core whatever the stack size recorded on the
            // projectile.
            stack.m_stack = 1;
            ItemDrop.DropItem(stack, 1, transform.position + Vector3.up * 0.3f, Quaternion.identity);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Projectile), "OnHit")]
    public static class SoulCoreThrowPatch
    {
        static readonly HarmonyLib.AccessTools.FieldRef<Projectile, ItemDrop.ItemData>
            Weapon = HarmonyLib.AccessTools.FieldRefAccess<Projectile, ItemDrop.ItemData>("m_weapon");
        static readonly HarmonyLib.AccessTools.FieldRef<Projectile, Character>
            Owner = HarmonyLib.AccessTools.FieldRefAccess<Projectile, Character>("m_owner");

        static void Prefix(Projectile __instance, Vector3 hitPoint)
        {
            SoulCoreProjectile sc = __instance.GetComponent<SoulCoreProjectile>();
            if (sc == null || sc.Used) return;
            ItemDrop.ItemData item = Weapon(__instance);
            if (!Pets.IsCore(item)) return;
            // Used is set before the prefab check, so after any hit OnDestroy no longer drops the
            // core, even if no pet spawns.
            sc.Used = true;

            string prefab = Pets.Get(item, "oblefen_core_prefab");
            if (string.IsNullOrEmpty(prefab)) return;
            // The thrower gets the summon message only when it is a Player.
            Character by = Owner(__instance) as Player;
            string owner = Pets.Get(item, "oblefen_core_owner");
            bool world = Pets.Get(item, "oblefen_core_world") == "1";
            Pets.SpawnPet(prefab, Pets.Get(item, "oblefen_core_name"), owner, world,
                Pets.Get(item, "oblefen_core_petname"), hitPoint + Vector3.up * 0.5f,
                Pets.RandomColor(prefab + owner));
            if (by != null) by.Message(MessageHud.MessageType.Center, "$oblefen_pet_summoned");
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Humanoid), "StartAttack")]
    public static class SoulCoreDeadPatch
    {
        static bool Prefix(Humanoid __instance, ref bool __result)
        {
            ItemDrop.ItemData item = __instance.GetCurrentWeapon();
            // Blocks starting an attack with a dead core as the weapon, which stops dead cores
            // from being thrown. It returns false as the attack result.
            if (!Pets.IsCore(item) || Pets.Get(item, "oblefen_core_dead") != "1") return true;
            __instance.Message(MessageHud.MessageType.Center, "$oblefen_core_dead_msg");
            __result = false;
            return false;
        }
    }

    public class ChaosAltar : MonoBehaviour
    {
        ZNetView m_nview;
        Container m_container;
        float m_timer;

        /// <summary>
        /// Looks up Inventory's non-public Changed method. If it is not found, InventoryChanged
        /// does nothing.
        /// </summary>
        static readonly System.Reflection.MethodInfo s_changed =
            HarmonyLib.AccessTools.Method(typeof(Inventory), "Changed");
        static void InventoryChanged(Inventory inv)
        {
            // Called after editing an item's custom data directly, since that edit alone does not
            // mark the inventory as changed.
            s_changed?.Invoke(inv, new object[] { false, false });
        }

        void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_container = GetComponent<Container>();
        }

        void Update()
        {
            // Only the owner processes the altar, every 5 seconds.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_container == null) return;
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = 5f;

            Inventory inv = m_container.GetInventory();
            double now = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0;
            // Loops over a copy because Hatch and Restore remove items from the inventory.
            foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(inv.GetAllItems()))
            {
                if (Pets.IsEgg(item)) Hatch(inv, item, now);
                else if (Pets.IsCore(item) && Pets.Get(item, "oblefen_core_dead") == "1")
                    Restore(inv, item);
            }
        }

        void Hatch(Inventory inv, ItemDrop.ItemData egg, double now)
        {
            string prefab = Pets.Get(egg, "oblefen_egg_prefab");
            if (string.IsNullOrEmpty(prefab)) return;
            string start = Pets.Get(egg, "oblefen_hatch_start");
            // The first pass only stamps the hatch start in world seconds, using invariant culture
            // so it parses the same on every machine.
            if (string.IsNullOrEmpty(start))
            {
                egg.m_customData["oblefen_hatch_start"] =
                    now.ToString(System.Globalization.CultureInfo.InvariantCulture);
                InventoryChanged(inv);
                return;
            }
            // Hatching waits for HatchHours of world time, so HatchHours 2 means 7200 seconds
            // after the stamp.
            if (now - double.Parse(start, System.Globalization.CultureInfo.InvariantCulture)
                < CorvettePlugin.HatchHours.Value * 3600d) return;

            bool world = Pets.Get(egg, "oblefen_egg_world") == "1";
            // A world egg whose pet already exists, as recorded by the global key, is dropped in
            // front of the altar instead of hatching.
            if (world && ZoneSystem.instance.GetGlobalKey("oblefen_pet_" + prefab))
            {
                inv.RemoveItem(egg);
                ItemDrop.DropItem(egg, 1, transform.position + transform.forward * 1.5f + Vector3.up, Quaternion.identity);
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "$oblefen_egg_duplicate");
                return;
            }

            // The owner is the closest player within 30 units, otherwise the local player; with
            // neither, the pet has no owner.
            Player owner = Player.GetClosestPlayer(transform.position, 30f) ?? Player.m_localPlayer;
            string ownerName = owner != null ? owner.GetPlayerName() : "";
            inv.RemoveItem(egg);
            // The key is set before spawning, so a second world egg of the same prefab is rejected
            // later.
            if (world) ZoneSystem.instance.SetGlobalKey("oblefen_pet_" + prefab);
            Vector3 spot = transform.position + transform.forward * 3f + Vector3.up * 0.5f;
            Pets.SpawnPet(prefab, Pets.Get(egg, "oblefen_egg_name"), ownerName, world, null,
                spot, Pets.RandomColor(prefab + ownerName));
            if (owner != null) owner.Message(MessageHud.MessageType.Center,
                Localization.instance.Localize("$oblefen_egg_hatched") + " " + Pets.Get(egg, "oblefen_egg_name"));
        }

        void Restore(Inventory inv, ItemDrop.ItemData core)
        {
            string trophyPrefab = Pets.TrophyOf(Pets.Get(core, "oblefen_core_prefab"));
            // A prefab with no trophy mapping is revived at no cost.
            if (trophyPrefab == null) { core.m_customData["oblefen_core_dead"] = "0"; InventoryChanged(inv); return; }
            string token = Quests.ItemToken(trophyPrefab);
            string need = Pets.Get(core, "oblefen_core_need");
            if (string.IsNullOrEmpty(need))
            {
                // Lazy migration for cores that died before the per-pet count existed.
                need = UnityEngine.Random.Range(3, 6).ToString();
                core.m_customData["oblefen_core_need"] = need;
                InventoryChanged(inv);
            }
            int needed = int.Parse(need);
            // The core waits until enough trophies are present. For example, with a need of 4,
            // three trophies do nothing and four are all taken.
            if (inv.CountItems(token, -1, true) < needed) return;
            inv.RemoveItem(token, needed, -1, true);
            core.m_customData["oblefen_core_dead"] = "0";
            InventoryChanged(inv);
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "$oblefen_core_restored");
        }

        public string Status()
        {
            if (m_container == null) return "";
            double now = ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0;
            List<string> lines = new List<string>();
            foreach (ItemDrop.ItemData item in m_container.GetInventory().GetAllItems())
            {
                if (Pets.IsEgg(item))
                {
                    string start = Pets.Get(item, "oblefen_hatch_start");
                    double total = CorvettePlugin.HatchHours.Value * 3600d;
                    double left = string.IsNullOrEmpty(start) ? total
                        : Math.Max(0, total - (now - double.Parse(start, System.Globalization.CultureInfo.InvariantCulture)));
                    lines.Add(Pets.Get(item, "oblefen_egg_name") + ": " +
                              ((int)(left / 3600)).ToString("00") + TimeSpan.FromSeconds(left).ToString(@"\:mm\:ss"));
                }
                else if (Pets.IsCore(item) && Pets.Get(item, "oblefen_core_dead") == "1")
                {
                    string trophyPrefab = Pets.TrophyOf(Pets.Get(item, "oblefen_core_prefab"));
                    lines.Add(Pets.Get(item, "oblefen_core_name") + ": " +
                              Localization.instance.Localize("$oblefen_core_needs") + " " +
                              (trophyPrefab != null ? Quests.ItemName(trophyPrefab) : "-") + " ×" + (Pets.Get(item, "oblefen_core_need") ?? "3-5"));
                }
            }
            return string.Join("\n", lines.ToArray());
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Container), "GetHoverText")]
    public static class ChaosAltarHoverPatch
    {
        static void Postfix(Container __instance, ref string __result)
        {
            ChaosAltar alt = __instance.GetComponent<ChaosAltar>();
            if (alt == null) return;
            string s = alt.Status();
            // Status lines are added below the normal container hover text only for altars with
            // something to report.
            if (s.Length > 0) __result = __result + "\n" + s;
        }
    }

    // Drops the chaos altar at the starting temple once. The world global key
    // decides done-ness.
    public class AltarSeeder : MonoBehaviour
    {
        /// <summary>
        /// The first check runs 5 seconds after the component starts, and later checks every 10
        /// seconds until the seeder is done.
        /// </summary>
        float m_timer = 5f;
        bool m_done;

        void Update()
        {
            if (m_done) return;
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = 10f;

            Player player = Player.m_localPlayer;
            // Only the server places the altar, and only when the local player is within 120 units
            // of the start temple.
            if (player == null || ZNet.instance == null || !ZNet.instance.IsServer()
                || ZoneSystem.instance == null || ZDOMan.instance == null) return;
            if (!ZoneSystem.instance.GetLocationIcon("StartTemple", out Vector3 temple)) return;
            if (Vector3.Distance(player.transform.position, temple) > 120f) return;
            if (ZoneSystem.instance.GetGlobalKey("oblefen_altar_seeded"))
            {
                m_done = true;
                return;
            }

            GameObject altar = PrefabManager.Instance.GetPrefab("OBLEFEN_ChaosAltar");
            // A missing prefab ends seeding; other early exits just retry on the next check.
            if (altar == null) { m_done = true; return; }
            Vector3 spot = temple + new Vector3(9f, 0f, 9f);
            // Moves the spot to ground level when a height is found, and turns the altar to face
            // the temple.
            if (ZoneSystem.instance.GetGroundHeight(spot, out float height)) spot.y = height;
            UnityEngine.Object.Instantiate(altar, spot, Quaternion.LookRotation((temple - spot).normalized));
            // The world global key stops any later seeder, on any player or in any session, from
            // placing a second altar.
            ZoneSystem.instance.SetGlobalKey("oblefen_altar_seeded");
            m_done = true;
            CorvettePlugin.Log.LogInfo("Chaos altar placed at the start temple.");
        }
    }
}
