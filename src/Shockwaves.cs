/*
 * Adds combat effects and engine patches around the local player: a shockwave visual chosen once
 * from sledge prefabs, a fear pulse that replaces creature AI ticks, storm shield block rules and
 * status layers, a stacking bleed, chain axe and power fist bonuses, and melee specials hooked
 * into Character.Damage. StormShieldState.Update drives fear pulses and ChainswordState.Update
 * drives bleed ticks, and both do this only for the local player. The static flags Rend.Ticking
 * and PowerFist.Splashing mark damage this code deals itself, so the melee prefix skips it instead
 * of re-triggering. Creature Awake restores saved marks and max health, and zone object creation
 * can be capped by a per-frame time budget.
 */
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Shared shockwave visual, borrowed from the sledge's AOE effects, with the
    /// sledge's terrain hit effect and a few known prefabs as fallbacks.
    /// </summary>
    public static class ShockFx
    {
        /// <summary>
        /// The effect list picked by Create. While it is null, Play does nothing.
        /// </summary>
        private static EffectList s_fx;
        /// <summary>
        /// Radius the chosen effect is drawn at scale 1; Play divides the requested radius by it.
        /// Only the two AOE sources set it, so the terrain-hit and named-prefab paths keep the 4 m
        /// default.
        /// </summary>
        private static float s_baseRadius = 4f;

        /// <summary>
        /// Must run before Play for shockwaves to show. Sources are tried in order: AOE hit
        /// effects, AOE initiate effect, the attack's terrain hit effect, then the first of three
        /// named prefabs that PrefabManager finds.
        /// </summary>
        public static void Create(BepInEx.Logging.ManualLogSource log)
        {
            GameObject sledge = PrefabManager.Instance.GetPrefab("SledgeIron")
                ?? PrefabManager.Instance.GetPrefab("SledgeStagbreaker");
            // A Unity object converts to false when it is null or destroyed, so a missing sledge
            // leaves id and at null and falls through to the named prefabs.
            ItemDrop id = sledge ? sledge.GetComponent<ItemDrop>() : null;
            Attack at = id ? id.m_itemData.m_shared.m_attack : null;
            // The AOE is read from the object the sledge attack spawns on trigger; without one
            // only the terrain-hit and named-prefab paths remain.
            Aoe aoe = at != null && at.m_spawnOnTrigger
                ? at.m_spawnOnTrigger.GetComponent<Aoe>() : null;
            string from = null;
            if (aoe != null && aoe.m_hitEffects != null && aoe.m_hitEffects.HasEffects())
            {
                s_fx = aoe.m_hitEffects;
                // A radius of zero or less would make Play's scale divide by zero or flip sign, so
                // 4 is used instead.
                s_baseRadius = aoe.m_radius > 0 ? aoe.m_radius : 4f;
                from = "sledge aoe hit effects";
            }
            else if (aoe != null && aoe.m_initiateEffect != null && aoe.m_initiateEffect.HasEffects())
            {
                s_fx = aoe.m_initiateEffect;
                s_baseRadius = aoe.m_radius > 0 ? aoe.m_radius : 4f;
                from = "sledge aoe initiate effect";
            }
            else if (at != null && at.m_hitTerrainEffect != null && at.m_hitTerrainEffect.HasEffects())
            {
                s_fx = at.m_hitTerrainEffect;
                from = "sledge terrain hit effect";
            }
            else
            {
                GameObject fx = PrefabManager.Instance.GetPrefab("fx_sledge_hit")
                    ?? PrefabManager.Instance.GetPrefab("vfx_sledge_iron_hit")
                    ?? PrefabManager.Instance.GetPrefab("vfx_sledge_hit");
                if (fx != null)
                {
                    // Wraps the bare prefab in a one-entry EffectList, so Play calls Create the
                    // same way for every source.
                    EffectList el = new EffectList();
                    el.m_effectPrefabs = new EffectList.EffectData[] { new EffectList.EffectData() { m_prefab = fx } };
                    s_fx = el;
                    from = fx.name;
                }
            }
            if (s_fx == null)
            {
                log.LogWarning("Shockwave visual: sledge hit effect not found; shockwaves have no visual.");
                return;
            }
            log.LogInfo("Shockwave visual: using " + from + ".");
        }

        public static void Play(Vector3 pos, float radius)
        {
            if (s_fx == null) return;
            try
            {
                // Scale example with base 4: radius 3 gives 0.75, radius 1 gives 0.25 raised to
                // 0.5, radius 20 gives 5 lowered to 3. A failure is logged and swallowed, so a
                // caller such as PowerFist.Splash still goes on to deal its damage.
                s_fx.Create(pos, Quaternion.identity, null, Mathf.Clamp(radius / s_baseRadius, 0.5f, 3f), -1, default(ZDOID));
            }
            catch (System.Exception e)
            {
                CorvettePlugin.Log.LogWarning("Shockwave visual failed: " + e.Message);
            }
        }
    }

    /// <summary>
    /// Fear pulse. Feared creatures skip their normal AI step and flee from the
    /// pulse origin until the fear runs out. MonsterAI and AnimalAI each get a prefix.
    /// </summary>
    public static class Fear
    {
        /// <summary>
        /// Until is the Time.time when fear ends; From is the pulse origin the creature runs from.
        /// </summary>
        private class State { public float Until; public Vector3 From; }
        /// <summary>
        /// A later pulse overwrites a creature's entry with a new end time and origin. Entries are
        /// removed only in TryFlee, on the creature's first AI tick after expiry or death.
        /// </summary>
        private static readonly Dictionary<Character, State> s_feared =
            new Dictionary<Character, State>();

        /// <summary>
        /// Builds an open-instance delegate to BaseAI.Flee(float, Vector3) through Harmony
        /// reflection. On failure it returns null, which makes TryFlee let every AI tick run
        /// normally.
        /// </summary>
        private static System.Func<BaseAI, float, Vector3, bool> MakeFlee()
        {
            try
            {
                System.Reflection.MethodInfo mi = AccessTools.Method(
                    typeof(BaseAI), "Flee", new[] { typeof(float), typeof(Vector3) });
                return AccessTools.MethodDelegate<System.Func<BaseAI, float, Vector3, bool>>(mi);
            }
            catch (System.Exception e)
            {
                CorvettePlugin.Log.LogWarning("Fear: BaseAI.Flee delegate failed: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Set once when the class initializes, so the reflection lookup runs only the first time
        /// Fear is used.
        /// </summary>
        private static readonly System.Func<BaseAI, float, Vector3, bool> FleeMethod = MakeFlee();

        /// <summary>
        /// Counts and marks each character in range that is not a player, tamed, a boss or dead,
        /// and has an AI. Example: range 10, seconds 5 at Time.time 100: a wolf 8 m away gets Until
        /// 105; one 12 m away is skipped.
        /// </summary>
        public static int Pulse(Vector3 from, float range, float seconds)
        {
            int n = 0;
            Watchdog.Crumb("fear.pulse");
            foreach (Character c in Character.GetAllCharacters())
            {
                if (c == null || c.IsPlayer() || c.IsTamed() || c.IsBoss() || c.IsDead()) continue;
                if (c.GetBaseAI() == null) continue;
                // Full 3D distance, so height difference counts toward the range.
                if (Vector3.Distance(c.transform.position, from) > range) continue;
                s_feared[c] = new State { Until = Time.time + seconds, From = from };
                n++;
            }
            return n;
        }

        /// <summary>True when a fear state consumed the tick.</summary>
        public static bool TryFlee(BaseAI ai, float dt)
        {
            // Keeps the cost of every creature's AI tick down to a count check when nothing is
            // feared.
            if (s_feared.Count == 0) return false;
            Character c = ai.GetComponent<Character>();
            if (c == null || !s_feared.TryGetValue(c, out State st)) return false;
            // Expired or dead entries are dropped here, and the normal AI resumes on this same
            // tick.
            if (Time.time > st.Until || c.IsDead()) { s_feared.Remove(c); return false; }
            // Without the delegate the entry stays until it expires, but the normal AI still runs.
            if (FleeMethod == null) return false;
            // Flee's return value is ignored; the tick counts as consumed either way.
            FleeMethod(ai, dt, st.From);
            return true;
        }
    }

    [HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
    public static class FearMonsterPatch
    {
        /// <summary>
        /// Returning false skips MonsterAI.UpdateAI and hands true back as its result; creatures
        /// that are not feared run their AI unchanged.
        /// </summary>
        private static bool Prefix(MonsterAI __instance, float dt, ref bool __result)
        {
            if (!Fear.TryFlee(__instance, dt)) return true;
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(AnimalAI), "UpdateAI")]
    public static class FearAnimalPatch
    {
        /// <summary>
        /// Same override as the monster patch, for animals.
        /// </summary>
        private static bool Prefix(AnimalAI __instance, float dt, ref bool __result)
        {
            if (!Fear.TryFlee(__instance, dt)) return true;
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Character), "AddStaggerDamage")]
    public static class StormShieldStaggerPatch
    {
        // A raised storm shield takes no stagger damage.
        private static bool Prefix(Character __instance, ref bool __result)
        {
            // The relic flag is discarded, so plain and relic storm shields both ignore stagger
            // when raised.
            if (!Wh40kArms.RaisedStormShield(__instance, out _)) return true;
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
    public static class StormShieldBlockPatch
    {
        /// <summary>
        /// Direct reference to the private block timer, so it can be both read and overwritten.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, float> BlockTimer =
            AccessTools.FieldRefAccess<Humanoid, float>("m_blockTimer");

        /// <summary>
        /// Carries data from Prefix to Postfix through Harmony's __state: total damage before
        /// blocking, the saved timer, the parry flag, the relic flag and a copy of the incoming
        /// damage types.
        /// </summary>
        public class State
        {
            public float Before, Timer;
            public bool Parry, Relic;
            public HitData.DamageTypes Orig;
        }

        private static void Prefix(Humanoid __instance, HitData hit, Character attacker, out State __state)
        {
            __state = null;
            // Only a hit against a blocking humanoid holding a storm shield gets a state;
            // otherwise __state stays null and Postfix does nothing.
            if (hit == null || !__instance.IsBlocking()) return;
            ItemDrop.ItemData shield = Wh40kArms.Blocker(__instance);
            if (!Wh40kArms.IsStormShield(shield)) return;
            // The damage is cloned before BlockAttack reduces hit.m_damage, so the reflection in
            // Postfix works from the incoming elemental amounts.
            State s = new State
            {
                Before = hit.GetTotalDamage(),
                Relic = Wh40kArms.IsRelic(shield),
                Orig = hit.m_damage.Clone()
            };
            // Example: a block raised 0.3 s ago reads 0.3, which is saved and zeroed; a reading of
            // 0.5 is left alone, and -1 is excluded explicitly.
            float timer = BlockTimer(__instance);
            // Widened parry window: a block raised within 0.4 s counts as a timed block
            if (timer != -1f && timer < 0.4f)
            {
                // Resetting the timer to 0 lets the game's own check inside BlockAttack treat this
                // block as a parry; the postfix puts it back, so the window still closes 0.4 s
                // after the block was raised.
                s.Timer = timer;
                BlockTimer(__instance) = 0f;
                s.Parry = true;
            }
            // Guard holds the ground: no knockback on a storm shield block.
            hit.m_pushForce = 0f;
            __state = s;
        }

        /// <summary>A parried ranged hit sends 30 percent of its elemental damage back at the shooter.</summary>
        private static void Postfix(Humanoid __instance, HitData hit, Character attacker, bool __result, State __state)
        {
            // Restored before the result check, so the timer is put back even when the block
            // fails.
            if (__state != null && __state.Parry) BlockTimer(__instance) = __state.Timer;
            if (__state == null || !__result) return;
            // Damage the block removed, never negative. Example: 100 in and 40 left after the
            // block gives 60, and a relic shield then asks Heal for 15.
            float blocked = Mathf.Max(0f, __state.Before - hit.GetTotalDamage());
            if (__state.Relic && blocked > 0f)
            {
                StormShieldState st = __instance.GetComponent<StormShieldState>();
                if (st != null) st.Heal(blocked * 0.25f); // capped per second
            }
            // Reflection needs a parried ranged hit and an attacker that exists and is not the
            // blocker itself.
            if (!(__state.Parry && hit.m_ranged) || attacker == null || attacker == __instance) return;
            HitData.DamageTypes o = __state.Orig;
            // Only fire, frost, lightning, poison and spirit count, so a purely physical arrow
            // reflects nothing. Example: 50 fire and 20 poison send back 15 fire and 6 poison.
            if (o.m_fire + o.m_frost + o.m_lightning + o.m_poison + o.m_spirit <= 0f) return;
            HitData h = new HitData();
            h.m_damage = new HitData.DamageTypes
            {
                m_fire = o.m_fire * 0.3f, m_frost = o.m_frost * 0.3f, m_lightning = o.m_lightning * 0.3f,
                m_poison = o.m_poison * 0.3f, m_spirit = o.m_spirit * 0.3f
            };
            h.m_point = attacker.GetCenterPoint();
            // Points from the blocker toward the attacker.
            h.m_dir = (attacker.transform.position - __instance.transform.position).normalized;
            h.m_hitType = HitData.HitType.PlayerHit;
            h.SetAttacker(__instance);
            attacker.Damage(h);
        }
    }

    /// <summary>
    /// Per-player component that acts only on the local player, every 0.2 s. It keeps the storm and
    /// relic status layers in step with the raised shield and fires relic fear pulses.
    /// </summary>
    public class StormShieldState : MonoBehaviour
    {
        private Player m_player;
        private float m_check;
        /// <summary>
        /// Earliest Time.time the next fear pulse may fire.
        /// </summary>
        private float m_nextFear;
        /// <summary>
        /// Whether each layer was active at the previous check; a drop from true to false while
        /// still wanted starts the recovery delay.
        /// </summary>
        private bool m_hadStorm, m_hadRelic;
        /// <summary>
        /// Time.time from which a lost layer may be added again; -1 means there is no wait.
        /// </summary>
        private float m_stormRecoverAt = -1f, m_relicRecoverAt = -1f;

        // Relic block healing: capped at 50 hp per second, excess dropped.
        public float HealWindow, HealBudget;

        private void Awake() => m_player = GetComponent<Player>();

        private void Update()
        {
            m_check -= Time.deltaTime;
            // Remote players' copies return here every frame.
            if (m_check > 0f || m_player == null || m_player != Player.m_localPlayer) return;
            m_check = 0.2f;
            SEMan seman = m_player.GetSEMan();
            if (seman == null) return;
            bool raised = Wh40kArms.RaisedStormShield(m_player, out bool relic);
            // The storm layer is wanted only for a raised plain storm shield, the relic layer only
            // for a raised relic one, so swapping shields swaps layers at the next check.
            Layer(seman, Wh40kArms.StormLayerHash, raised && !relic, ref m_hadStorm, ref m_stormRecoverAt, CorvettePlugin.StormShieldLayerRecover.Value);
            Layer(seman, Wh40kArms.RelicLayerHash, raised && relic, ref m_hadRelic, ref m_relicRecoverAt, CorvettePlugin.RelicShieldLayerRecover.Value);
            // While the relic shield is raised, pulses repeat every RelicFearInterval seconds.
            // When it is lowered, the next pulse is pulled to at most 2 s ahead. Example: with a
            // 30 s interval, lowering and raising again right after a pulse allows the next one 2
            // s later instead of 30.
            if (raised && relic && Time.time >= m_nextFear)
            {
                m_nextFear = Time.time + CorvettePlugin.RelicFearInterval.Value;
                int n = Fear.Pulse(m_player.transform.position, CorvettePlugin.RelicFearRange.Value,
                    CorvettePlugin.RelicFearSeconds.Value);
                // The message appears only when at least one creature was affected, and it shows
                // the count.
                if (n > 0) m_player.Message(MessageHud.MessageType.TopLeft,
                    Localization.instance.Localize("$oblefen_fear_pulse") + " " + n);
            }
            else if (!raised)
                m_nextFear = Mathf.Min(m_nextFear, Time.time + 2f); // pulse comes back fast on re-raise
        }

        /// <summary>Keeps a status layer in step with the raised shield. A layer that
        /// went away while still wanted comes back after the recover delay, counted
        /// from when it went away.</summary>
        private static void Layer(SEMan seman, int hash, bool want, ref bool had, ref float recoverAt, float recover)
        {
            // A hash of 0 means no layer, so nothing is done.
            if (hash == 0) return;
            bool active = seman.HaveStatusEffect(hash);
            // Example: with recover 10, a layer found missing at t=50 is added again at the first
            // check at or after t=60.
            if (had && !active && want) recoverAt = Time.time + recover;
            // When not wanted, the layer is removed and had is cleared, so that removal does not
            // start a recovery delay. recoverAt is left as is, so a pending delay still applies if
            // the shield is raised again before it ends.
            if (!want)
            {
                if (active) seman.RemoveStatusEffect(hash, true);
                had = false;
                return;
            }
            if (!active && Time.time >= recoverAt)
            {
                seman.AddStatusEffect(hash, true, 1, 0f, -1);
                active = true;
            }
            // had records whether the layer is actually present after this pass.
            had = active;
        }

        /// <summary>
        /// Allows at most 50 hp per 1 s window, which opens at the first heal after the last window
        /// closed. Example: two heals of 30 in the same second give 30 and then 20; the rest is
        /// dropped.
        /// </summary>
        public void Heal(float amount)
        {
            if (Time.time > HealWindow)
            {
                HealWindow = Time.time + 1f;
                HealBudget = 50f;
            }
            float h = Mathf.Min(amount, HealBudget);
            if (h <= 0f) return;
            HealBudget -= h;
            m_player.Heal(h, true);
        }
    }

    /// <summary>
    /// Rend: a stacking bleed (up to 5 stacks) that lasts 6 s after the last stack
    /// and deals 8 damage per stack once a second, ticked by the local player.
    /// </summary>
    public static class Rend
    {
        /// <summary>
        /// Stacks runs from 1 to 5, Until is when the bleed ends, and Next is when the next tick is
        /// due.
        /// </summary>
        private class State { public int Stacks; public float Until; public float Next; }
        private static readonly Dictionary<Character, State> s_victims = new Dictionary<Character, State>();
        /// <summary>
        /// Reused buffer of keys to remove after the loop, because removing from the dictionary
        /// while iterating it would throw.
        /// </summary>
        private static readonly List<Character> s_dead = new List<Character>();

        /// <summary>
        /// True only during a bleed Damage call, so Wh40kMeleePatch does not treat the bleed as a
        /// melee hit and stack more Rend.
        /// </summary>
        public static bool Ticking;

        /// <summary>
        /// Each call adds one stack, capped at 5, and renews the 6 s duration; Next is set only for
        /// a fresh state. Example: three calls at t=10 give 3 stacks until t=16, with the first
        /// tick at t=11 dealing 24.
        /// </summary>
        public static void Add(Character victim)
        {
            if (!s_victims.TryGetValue(victim, out State st))
            {
                st = new State();
                s_victims[victim] = st;
            }
            st.Stacks = Mathf.Min(5, st.Stacks + 1);
            st.Until = Time.time + 6f;
            if (st.Next <= 0f) st.Next = Time.time + 1f;
        }

        /// <summary>
        /// Called every frame by the local player's ChainswordState. Damage is credited to that
        /// player, and victims that are destroyed, dead or expired are dropped.
        /// </summary>
        public static void Tick(Player local)
        {
            if (s_victims.Count == 0) return;
            s_dead.Clear();
            foreach (KeyValuePair<Character, State> kv in s_victims)
            {
                Character c = kv.Key;
                State st = kv.Value;
                if (c == null || c.IsDead() || Time.time > st.Until)
                {
                    s_dead.Add(c);
                    continue;
                }
                if (Time.time < st.Next) continue;
                // Scheduled from now rather than from the last due time, so a slow frame pushes
                // later ticks back.
                st.Next = Time.time + 1f;
                HitData hit = new HitData();
                // Example: 5 stacks deal 40 per tick, and the hit can be neither dodged nor
                // blocked.
                hit.m_damage.m_damage = 8f * st.Stacks;
                hit.m_point = c.GetCenterPoint();
                hit.m_dir = (c.transform.position - local.transform.position).normalized;
                hit.m_hitType = HitData.HitType.PlayerHit;
                hit.m_dodgeable = false;
                hit.m_blockable = false;
                hit.SetAttacker(local);
                Ticking = true;
                // The finally clears the flag even if Damage throws.
                try { c.Damage(hit); }
                finally { Ticking = false; }
            }
            foreach (Character c in s_dead) s_victims.Remove(c);
        }
    }

    [HarmonyPatch(typeof(TreeBase), "Damage")]
    public static class ChainAxeTreePatch
    {
        // The chain axe fells a tree in one chop.
        private static void Prefix(HitData hit)
        {
            // Applies only to local-player hits that carry chop damage while Wh40kArms.LocalHolds
            // reports the chain axe. Setting chop to 99999 fells any tree in one hit.
            if (hit == null || hit.m_damage.m_chop <= 0f || hit.GetAttacker() != Player.m_localPlayer
                || !Wh40kArms.LocalHolds("$item_oblefen_chainaxe")) return;
            hit.m_damage.m_chop = 99999f;
        }
    }

    [HarmonyPatch(typeof(TreeLog), "Damage")]
    public static class ChainAxeLogPatch
    {
        private static void Prefix(HitData hit)
        {
            // Same one-chop rule for logs.
            if (hit == null || hit.m_damage.m_chop <= 0f || hit.GetAttacker() != Player.m_localPlayer
                || !Wh40kArms.LocalHolds("$item_oblefen_chainaxe")) return;
            hit.m_damage.m_chop = 99999f;
        }
    }

    public static class PowerFist
    {
        /// <summary>
        /// Counts plain power fist hits; Wh40kMeleePatch smashes on every multiple of 3. It is
        /// never reset.
        /// </summary>
        public static int Hits;
        /// <summary>
        /// True while Splash deals its hits, so those hits skip the melee prefix and cannot start
        /// another splash.
        /// </summary>
        public static bool Splashing;

        /// <summary>Half the blow's damage to every other creature within 3 m, with a hard shove.</summary>
        public static void Splash(Player local, Character center, HitData.DamageTypes dmg)
        {
            // Targets are gathered around the struck creature, not the player; the shockwave is
            // drawn at a 3 m radius.
            List<Character> near = new List<Character>();
            Character.GetCharactersInRange(center.transform.position, 3f, near);
            ShockFx.Play(center.transform.position, 3f);
            Splashing = true;
            try
            {
                foreach (Character c in near)
                {
                    // The struck creature, the local player, other players, tamed and dead
                    // characters are all left out.
                    if (c == null || c == center || c == local || c.IsPlayer() || c.IsTamed() || c.IsDead()) continue;
                    HitData hit = new HitData();
                    // Each target gets its own halved copy, so the caller's damage is not changed.
                    // Example: a smash of 100 deals 50 to each neighbour.
                    hit.m_damage = dmg.Clone();
                    hit.m_damage.Modify(0.5f);
                    hit.m_point = c.GetCenterPoint();
                    hit.m_dir = (c.transform.position - local.transform.position).normalized;
                    hit.m_pushForce = 60f;
                    hit.m_hitType = HitData.HitType.PlayerHit;
                    hit.m_skill = Skills.SkillType.Unarmed;
                    hit.SetAttacker(local);
                    c.Damage(hit);
                }
            }
            finally
            {
                Splashing = false;
            }
        }
    }

    [HarmonyPatch(typeof(WearNTear), "Damage")]
    public static class PowerFistBuildingPatch
    {
        private static void Prefix(HitData hit)
        {
            // Triples every damage type of the local player's hits on building pieces while
            // holding the power fist. Example: 40 becomes 120.
            if (hit != null && hit.GetAttacker() == Player.m_localPlayer && Wh40kArms.LocalHolds("$item_oblefen_powerfist"))
                hit.m_damage.Modify(3f);
        }
    }

    [HarmonyPatch(typeof(MineRock5), "Damage")]
    public static class PowerFistRock5Patch
    {
        private static void Prefix(HitData hit)
        {
            // Same tripling for rocks of this type.
            if (hit != null && hit.GetAttacker() == Player.m_localPlayer && Wh40kArms.LocalHolds("$item_oblefen_powerfist"))
                hit.m_damage.Modify(3f);
        }
    }

    [HarmonyPatch(typeof(MineRock), "Damage")]
    public static class PowerFistRockPatch
    {
        private static void Prefix(HitData hit)
        {
            // Same tripling for single rocks.
            if (hit != null && hit.GetAttacker() == Player.m_localPlayer && Wh40kArms.LocalHolds("$item_oblefen_powerfist"))
                hit.m_damage.Modify(3f);
        }
    }

    [HarmonyPatch(typeof(Destructible), "Damage")]
    public static class PowerFistDestructiblePatch
    {
        private static void Prefix(HitData hit)
        {
            // Same tripling for destructibles.
            if (hit != null && hit.GetAttacker() == Player.m_localPlayer && Wh40kArms.LocalHolds("$item_oblefen_powerfist"))
                hit.m_damage.Modify(3f);
        }
    }

    /// <summary>
    /// Melee specials of the local player's chain axe, chainsword and power fist.
    /// </summary>
    [HarmonyPatch(typeof(Character), "Damage")]
    public static class Wh40kMeleePatch
    {
        /// <summary>
        /// Private flag on the humanoid telling whether the current attack is the secondary one.
        /// </summary>
        private static readonly AccessTools.FieldRef<Humanoid, bool> SecondaryFlag =
            AccessTools.FieldRefAccess<Humanoid, bool>("m_currentAttackIsSecondary");

        /// <summary>
        /// If reading the flag throws, the attack is treated as primary.
        /// </summary>
        private static bool IsSecondary(Humanoid h)
        {
            try { return SecondaryFlag(h); }
            catch { return false; }
        }

        /// <summary>
        /// Runs before every Character.Damage. It exits for bleed and splash damage, ranged hits,
        /// attackers other than the local player, and player or tamed targets. The weapon's shared
        /// name picks the branch, and each branch needs positive total damage.
        /// </summary>
        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || Rend.Ticking || PowerFist.Splashing || hit.m_ranged) return;
            Player local = Player.m_localPlayer;
            if (local == null || hit.GetAttacker() != local || __instance == local
                || __instance.IsPlayer() || __instance.IsTamed()) return;
            ItemDrop.ItemData weapon = local.GetCurrentWeapon();
            if (weapon == null) return;
            string name = weapon.m_shared.m_name;

            if (name == "$item_oblefen_chainaxe" && hit.GetTotalDamage() > 0f)
            {
                // Every chain axe hit adds one stack. A charged primary also multiplies damage by
                // 1.8 and adds two more, giving three stacks from one hit.
                Rend.Add(__instance);
                if (!IsSecondary(local) && HoldCombat.PrimaryCharged(name))
                {
                    HoldCombat.ConsumePrimary();
                    hit.m_damage.Modify(1.8f);
                    Rend.Add(__instance);
                    Rend.Add(__instance);
                    local.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_chainaxe_heavy"));
                }
            }
            else if (name == "$item_oblefen_chainsword" && hit.GetTotalDamage() > 0f && !IsSecondary(local))
            {
                // Primary chainsword hits made while the saw is active are scaled by the
                // ChainsawSawFraction setting.
                ChainswordState st = local.GetComponent<ChainswordState>();
                if (st != null && st.SawActive)
                    hit.m_damage.Modify(CorvettePlugin.ChainsawSawFraction.Value);
            }
            else if (name == "$item_oblefen_chainsword" && hit.GetTotalDamage() > 0f && IsSecondary(local))
            {
                // Charged secondary: triple damage, double push and five stacks, which fill the
                // cap. The return skips the plain case. Example: a 40 hit becomes 120, and each
                // neighbour takes 60 from the splash. The plain secondary doubles damage and push
                // and adds three stacks.
                if (HoldCombat.SecondaryCharged(name))
                {
                    HoldCombat.ConsumeSecondary();
                    hit.m_damage.Modify(3f);
                    hit.m_pushForce *= 2f;
                    for (int i = 0; i < 5; i++) Rend.Add(__instance);
                    local.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_chainsword_overload3"));
                    PowerFist.Splash(local, __instance, hit.m_damage);
                    return;
                }
                hit.m_damage.Modify(2f);
                hit.m_pushForce *= 2f;
                for (int i = 0; i < 3; i++) Rend.Add(__instance);
                local.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_chainsword_overload"));
            }
            else if (name == "$item_oblefen_powerfist" && hit.GetTotalDamage() > 0f)
            {
                // A charged primary uses up the charge and does not count toward Hits. Plain hits
                // advance Hits, and every third one smashes. A smash multiplies by 2.5, so
                // neighbours take 1.25 times the base, and the target is staggered along the hit
                // direction.
                bool charged = !IsSecondary(local) && HoldCombat.PrimaryCharged(name);
                if (charged) HoldCombat.ConsumePrimary();
                else PowerFist.Hits++;
                // Every third plain hit, or any charged hit, smashes.
                if (charged || PowerFist.Hits % 3 == 0)
                {
                    hit.m_damage.Modify(2.5f);
                    local.Message(MessageHud.MessageType.TopLeft,
                        Localization.instance.Localize(charged ? "$oblefen_powerfist_charge" : "$oblefen_powerfist_smash"));
                    PowerFist.Splash(local, __instance, hit.m_damage);
                    __instance.Stagger(hit.m_dir);
                }
            }
        }
    }

    /// <summary>
    /// Per-player component; its Update ticks every bleed while it sits on the local player.
    /// </summary>
    public class ChainswordState : MonoBehaviour
    {
        private Player m_player;
        public float HoldTime;
        public bool Sawing;
        public float NextSaw;
        public bool SawActive;
        private float m_nextSawFx;

        private void Awake() => m_player = GetComponent<Player>();

        private void Update()
        {
            if (m_player == null || m_player != Player.m_localPlayer) return;
            Rend.Tick(m_player);
        }

        /// <summary>
        /// Marks the saw as active and sets the animation speed to 1.5. At most every 0.4 s it
        /// spawns the weapon's trigger effect 1.2 m up and 0.8 m ahead, facing forward, at scale
        /// 1.2.
        /// </summary>
        public void SawTick(ItemDrop.ItemData w)
        {
            SawActive = true;
            HoldCombat.SetAnimSpeed(m_player, 1.5f);
            if (Time.time < m_nextSawFx) return;
            m_nextSawFx = Time.time + 0.4f;
            Vector3 fwd = m_player.transform.forward;
            Attack at = w.m_shared.m_attack;
            if (at != null && at.m_triggerEffect != null)
                at.m_triggerEffect.Create(m_player.transform.position + Vector3.up * 1.2f + fwd * 0.8f,
                    Quaternion.LookRotation(fwd), null, 1.2f, -1, m_player.GetZDOID());
        }

        /// <summary>
        /// Acts only while the saw is active, so repeated calls restore the animation speed just
        /// once.
        /// </summary>
        public void SawEnd()
        {
            if (!SawActive) return;
            SawActive = false;
            HoldCombat.SetAnimSpeed(m_player, 1f);
        }
    }

    /// <summary>Debug log for hold attacks; repeats of the same line within 0.5 s are dropped.</summary>
    public static class HoldDebug
    {
        private static float s_last;
        private static string s_lastMsg;

        public static void Log(string msg)
        {
            // Nothing is logged unless the setting exists and is on.
            if (CorvettePlugin.AstartesDebugLog == null || !CorvettePlugin.AstartesDebugLog.Value) return;
            // Example: the same line at t=1.0 and t=1.3 logs once. A different line always logs
            // and restarts the 0.5 s window.
            if (msg == s_lastMsg && Time.time - s_last < 0.5f) return;
            s_last = Time.time;
            s_lastMsg = msg;
            CorvettePlugin.Log.LogInfo("Hold: " + msg);
        }
    }

    /// <summary>Restores boss marks, pet marks and a stored max health on creatures as they load.</summary>
    [HarmonyPatch(typeof(Character), "Awake")]
    public static class CharacterAwakePatch
    {
        /// <summary>
        /// Stable hashes of the ZDO keys, so every client reads the same entries.
        /// </summary>
        private static readonly int BossNameHash = "oblefen_boss_name".GetStableHashCode();
        private static readonly int BossQuestHash = "oblefen_boss_quest".GetStableHashCode();
        private static readonly int MaxHealthHash = "oblefen_max_hp".GetStableHashCode();
        private static readonly int PetHash = "oblefen_pet".GetStableHashCode();

        private static void Postfix(Character __instance)
        {
            // Players are skipped; only creatures are restored.
            if (__instance is Player) return;
            Watchdog.Crumb("char.awake");
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // Objects without a valid network view have no ZDO to read.
            if (nview == null || !nview.IsValid()) return;
            ZDO zdo = nview.GetZDO();
            string boss = zdo.GetString(BossNameHash, "");
            // Boss and pet marks are applied on every client that loads the creature, not just its
            // owner.
            if (!string.IsNullOrEmpty(boss))
                BossMark.Apply(__instance.gameObject, boss, zdo.GetString(BossQuestHash, ""));
            if (zdo.GetInt(PetHash, 0) == 1)
                PetMark.Apply(__instance.gameObject, false);
            // Only the owner rewrites health, so a single client changes it.
            if (!nview.IsOwner()) return;
            float maxHp = zdo.GetFloat(MaxHealthHash, 0f);
            // Health is capped at the stored max. Example: stored 500 and current max 200 with 150
            // health gives max 500 and 150 health; 800 health of 1000 becomes 500 of 500.
            if (maxHp > 0f && !Mathf.Approximately(__instance.GetMaxHealth(), maxHp))
            {
                float health = Mathf.Min(__instance.GetHealth(), maxHp);
                __instance.SetMaxHealth(maxHp);
                __instance.SetHealth(health);
            }
        }
    }

    /// <summary>
    /// Replaces the nearby object creation pass with one that also stops after a
    /// time budget per frame (outside the loading screen, after at least 3 objects).
    /// A budget of 0 keeps the game's own pass.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "CreateObjectsSorted")]
    public static class ZoneLoadBudgetPatch
    {
        /// <summary>
        /// The scene's own reusable list, cleared and refilled on each call.
        /// </summary>
        private static readonly AccessTools.FieldRef<ZNetScene, List<ZDO>> TempObjects =
            AccessTools.FieldRefAccess<ZNetScene, List<ZDO>>("m_tempCurrentObjects2");
        private static readonly System.Func<ZNetScene, ZDO, GameObject> CreateObject =
            AccessTools.MethodDelegate<System.Func<ZNetScene, ZDO, GameObject>>(AccessTools.Method(typeof(ZNetScene), "CreateObject"));
        private static readonly System.Func<ZNetScene, bool> InLoading =
            AccessTools.MethodDelegate<System.Func<ZNetScene, bool>>(AccessTools.Method(typeof(ZNetScene), "InLoadingScreen"));
        private static readonly System.Comparison<ZDO> Compare = (System.Comparison<ZDO>)System.Delegate.CreateDelegate(
            typeof(System.Comparison<ZDO>), AccessTools.Method(typeof(ZNetScene), "ZDOCompare"));
        private static readonly System.Diagnostics.Stopwatch s_watch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Returns true to run the game's pass only when the budget is 0 or less or a delegate is
        /// missing. Otherwise it does the work itself and returns false.
        /// </summary>
        private static bool Prefix(ZNetScene __instance, List<ZDO> currentNearObjects, int maxCreatedPerFrame, ref int created)
        {
            float budget = CorvettePlugin.ZoneLoadBudgetMs != null ? CorvettePlugin.ZoneLoadBudgetMs.Value : 0f;
            if (budget <= 0f || CreateObject == null || Compare == null || InLoading == null) return true;
            // Nothing is created until the active area has loaded.
            if (!ZoneSystem.instance.IsActiveAreaLoaded()) return false;
            Watchdog.Crumb("zone.create");
            List<ZDO> pending = TempObjects(__instance);
            pending.Clear();
            Vector3 refPos = ZNet.instance.GetReferencePosition();
            foreach (ZDO zdo in currentNearObjects)
            {
                if (zdo.Created) continue;
                // The sort key is the squared distance to the reference position, ordered by the
                // scene's own ZDOCompare.
                zdo.m_tempSortValue = Utils.DistanceSqr(refPos, zdo.GetPosition());
                pending.Add(zdo);
            }
            if (pending.Count == 0) return false;
            bool loading = InLoading(__instance);
            // Example: 500 pending with a per-frame max of 10 allows 10; 5000 pending allows 50.
            int maxCreate = Mathf.Max(pending.Count / 100, maxCreatedPerFrame);
            pending.Sort(Compare);
            // The stopwatch starts after sorting, so only creation time counts against the budget.
            s_watch.Restart();
            foreach (ZDO zdo in pending)
            {
                // ZDOs in zones that are not ready are skipped and stay pending for a later pass.
                if (!ZoneSystem.instance.IsZoneReadyForType(zdo.GetSector(), zdo.Type)) continue;
                if (CreateObject(__instance, zdo) != null)
                {
                    created++;
                    if (created >= maxCreate) break;
                    // The budget is not checked during the loading screen or before 3 objects
                    // exist. Example: with 2 ms, creation stops at the first object after the
                    // third that finishes past 2 ms.
                    if (loading || created < 3) continue;
                    if (s_watch.Elapsed.TotalMilliseconds > budget) break;
                }
                else if (ZNet.instance.IsServer())
                {
                    // On the server, a ZDO whose object could not be created is taken over and
                    // destroyed.
                    zdo.SetOwner(ZDOMan.GetSessionID());
                    ZLog.Log("Destroyed invalid prefab ZDO:" + zdo.m_uid.ToString());
                    ZDOMan.instance.DestroyZDO(zdo);
                }
            }
            return false;
        }
    }
}
