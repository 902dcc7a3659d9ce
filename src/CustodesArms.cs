using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Corvette;

// ---- Custodes shield ----------------------------------------------------
// Cloned from the Staff of Protection's shield effect, with no duration and
// a configured absorb amount.

public class CustodesShield : MonoBehaviour
{
    public const string EffectName = "OBLEFEN_CustodesShield";

    public static int Hash;
    private float m_check;
    private bool m_had;
    private float m_brokenAt = -1f;
    private float m_nextWard;

    public static void Create(BepInEx.Logging.ManualLogSource log)
    {
        GameObject src = PrefabManager.Instance.GetPrefab("StaffShield");
        ItemDrop di = src ? src.GetComponent<ItemDrop>() : null;
        SE_Shield orig = di ? di.m_itemData.m_shared.m_attackStatusEffect as SE_Shield : null;
        if (orig == null)
        {
            log.LogWarning("Staff of Protection shield effect not found; Custodes set gives no shield.");
            return;
        }
        // A copy is made so the Staff of Protection's own effect keeps its duration and absorb
        // values.
        SE_Shield se = UnityEngine.Object.Instantiate(orig);
        se.name = EffectName;
        se.m_name = "$oblefen_custodes_shield";
        se.m_tooltip = "$oblefen_custodes_shield_desc";
        // Zero ttl and zero per-level ttl keep the shield up until its absorb pool is spent.
        se.m_ttl = 0f;
        se.m_ttlPerItemLevel = 0;
        se.m_absorbDamage = CorvettePlugin.CustodesShieldAbsorb.Value;
        se.m_absorbDamagePerSkillLevel = 0f;
        se.m_absorbDamageWorldLevel = 0f;
        se.m_levelUpSkillOnBreak = Skills.SkillType.None;
        ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
        // Hash stays 0 when the staff prefab is missing; Update and the shield patch both treat 0
        // as no shield.
        Hash = se.NameHash();
        log.LogInfo("Custodes shield registered.");
    }

    private void Update()
    {
        m_check -= Time.deltaTime;
        if (m_check > 0f) return;
        // Checks run twice a second, not every frame; the ward and shield timings are therefore
        // only accurate to about 0.5 s.
        m_check = 0.5f;

        Player p = GetComponent<Player>();
        if (p == null || p != Player.m_localPlayer) return;
        var sem = p.GetSEMan();

        var nview = GetComponent<ZNetView>();
        bool worn = Custodes.HasSet(p);
        // The worn flag is written to the ZDO only by its owner and only when it differs, so other
        // clients can read it without a write every half second.
        if (nview != null && nview.IsValid() && nview.IsOwner() &&
            nview.GetZDO().GetInt("oblefen_custodes", 0) != (worn ? 1 : 0))
            nview.GetZDO().Set("oblefen_custodes", worn ? 1 : 0);

        if (sem == null || Hash == 0) return;
        if (!worn)
        {
            if (sem.HaveStatusEffect(Hash)) sem.RemoveStatusEffect(Hash, true);
            m_had = false;
            m_brokenAt = -1f;
            return;
        }
        // Ward: drop below 30% and the set gives you a 20% heal first.
        if (p.GetHealthPercentage() < 0.3f && Time.time >= m_nextWard)
        {
            // The cooldown is set before the heal, so at most one ward heal fires per cooldown
            // even while health stays below 30%.
            m_nextWard = Time.time + CorvettePlugin.CustodesWardCooldown.Value;
            // The heal is 20% of max health: at 200 max health it restores 40.
            p.Heal(p.GetMaxHealth() * 0.2f);
            p.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$oblefen_custodes_ward"));
        }
        bool has = sem.HaveStatusEffect(Hash);
        // A shield present at the last check and gone now has been broken by damage, since removal
        // for an unworn set returns earlier; the break time is stamped here.
        if (m_had && !has) m_brokenAt = Time.time;
        if (!has)
        {
            // m_brokenAt below zero means the shield was never broken or was put back, so it goes
            // up again at once; only a break seen at runtime starts the recover wait.
            if (m_brokenAt < 0f || Time.time - m_brokenAt >= CorvettePlugin.CustodesShieldRecover.Value)
            {
                sem.AddStatusEffect(Hash, true, 1);
                has = true;
                m_brokenAt = -1f;
            }
        }
        m_had = has;
    }
}

// Custodes aura and bane of the large: set wearers hit large creatures harder,
// and every wearer near an attacker adds flat damage to its hits.

[HarmonyPatch(typeof(Character), "Damage")]
public static class CustodesOffensePatch
{
    private static void Prefix(Character __instance, HitData hit)
    {
        if (hit == null || __instance == null) return;
        Character attacker = hit.GetAttacker();
        if (attacker == null || attacker == __instance) return;
        Player local = Player.m_localPlayer;
        if (local == null) return;
        // Only hits from the local player or from a tamed non-player creature pass; hits from
        // other players are handled on their own clients.
        if (attacker != local && !(attacker.IsTamed() && !attacker.IsPlayer())) return;

        if (attacker == local && Custodes.HasSet(local) && Custodes.IsLarge(__instance))
            hit.m_damage.Modify(CorvettePlugin.CustodesLargeMult.Value);

        // Charged-swing bonus applies to the local player's hits while it lasts.
        if (attacker == local && Custodes.ChargeMult > 1f && Time.time < Custodes.ChargeUntil)
            hit.m_damage.Modify(Custodes.ChargeMult);

        // Allies are never boosted by the aura, but the large-creature and charge multipliers
        // above still apply.
        if (Custodes.IsFriendly(__instance)) return;
        int n = Custodes.WearersNear(attacker.transform.position, CorvettePlugin.CustodesAuraRange.Value);
        if (n <= 0) return;
        // Checked after the multipliers, so a hit that still deals nothing gets no flat aura
        // damage.
        if (hit.GetTotalDamage() <= 0f) return; // whiffs don't proc it
        // Each wearer in range adds the configured amount: 3 wearers at 5 each add 15 generic
        // damage.
        hit.m_damage.m_damage += CorvettePlugin.CustodesAuraDamage.Value * n;
    }
}

[HarmonyPatch(typeof(Character), "RPC_Damage")]
public static class CustodesDefensePatch
{
    private static void Prefix(Character __instance, HitData hit)
    {
        if (hit == null || __instance == null || !Custodes.IsFriendly(__instance)) return;
        Character attacker = hit.GetAttacker();
        // Hits from friendly attackers are left untouched, so allied damage is not reduced.
        if (attacker != null && Custodes.IsFriendly(attacker)) return; // allies don't compete
        int n = Custodes.WearersNear(__instance.transform.position, CorvettePlugin.CustodesAuraRange.Value);
        if (n <= 0) return;
        // Each wearer cuts damage by the configured percent, never below 10% of the hit: at 20%
        // and 3 wearers the multiplier is 0.4, at 5 wearers it stops at 0.1.
        float mult = Mathf.Max(0.1f, 1f - CorvettePlugin.CustodesAuraDefense.Value / 100f * n);
        hit.m_damage.Modify(mult);
    }
}

// Custodes set: every blocked melee hit resets the block timer, so it counts
// as a parry.
[HarmonyPatch(typeof(Humanoid), "BlockAttack")]
public static class CustodesParryPatch
{
    private static readonly AccessTools.FieldRef<Humanoid, float> BlockTimer =
        AccessTools.FieldRefAccess<Humanoid, float>("m_blockTimer");

    private static void Prefix(Humanoid __instance, HitData hit, Character attacker)
    {
        if (hit == null || attacker == null || hit.m_ranged) return;
        if (!__instance.IsBlocking()) return;
        if (!Custodes.HasSet(__instance)) return;
        // A zero block timer makes the block read as freshly raised, so every blocked melee hit
        // counts as a parry.
        BlockTimer(__instance) = 0f;
    }
}

// ---- Charged swing ------------------------------------------------------
// Hold the attack input and release: the longer the hold, the bigger the
// damage multiplier on the hits that follow.

[HarmonyPatch(typeof(Player), "SetControls")]
public static class CustodesChargePatch
{
    private static bool s_holdP, s_holdS;
    private static float s_t0P, s_t0S;

    private static bool Chargeable(Player p, ItemDrop.ItemData weapon, bool secondary)
    {
        if (p.InPlaceMode() || p.IsAttached()) return false;
        // With no weapon only the primary attack can be charged.
        if (weapon == null) return !secondary; // unarmed primary is the slam
        string n = weapon.m_shared.m_name;
        if (CorvettePlugin.ClickFireWeapons.Contains(n)) return false; // chainsaw
        if (Wh40kArms.NoChargeWeapons.Contains(n)) return false;       // rend effects
        var atk = secondary ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (atk == null || string.IsNullOrEmpty(atk.m_attackAnimation)) return false;
        // Draw and multi-burst attacks already use the held input, so they are left alone.
        if (atk.m_bowDraw || atk.m_projectileBursts > 1) return false; // staff/volley guns
        return true;
    }

    // Swallow the attack input while it is held, and fire the swing on release.
    private static void Prefix(Player __instance, ref bool attack, ref bool attackHold,
        ref bool secondaryAttack, ref bool secondaryAttackHold)
    {
        if (__instance != Player.m_localPlayer || !Custodes.HasSet(__instance))
        {
            if (attack) HoldDebug.Log("custodes charge: press ignored (set=" + Custodes.HasSet(__instance) + ")");
            // Hold state is cleared when the set comes off, so a hold started earlier doesn't fire
            // later.
            s_holdP = s_holdS = false;
            return;
        }
        var weapon = __instance.GetCurrentWeapon();
        Handle(__instance, weapon, false, ref attack, ref attackHold, ref s_holdP, ref s_t0P);
        Handle(__instance, weapon, true, ref secondaryAttack, ref secondaryAttackHold, ref s_holdS, ref s_t0S);
    }

    private static void Handle(Player p, ItemDrop.ItemData weapon, bool secondary,
        ref bool press, ref bool hold, ref bool holding, ref float t0)
    {
        if (!Chargeable(p, weapon, secondary)) { holding = false; return; }
        if (press && !holding) { holding = true; t0 = Time.time; HoldDebug.Log("custodes charge: hold start secondary=" + secondary); }
        if (!holding) return;
        // Either flag counts as still held; only a frame with neither is a release.
        if (hold | press)
        {
            // Still held: the swing waits for the release.
            press = false; hold = false;
            return;
        }
        float held = Time.time - t0;
        holding = false;
        HoldDebug.Log("custodes charge: release held=" + held.ToString("F2"));
        // The first 0.3s of a hold don't count.
        float f = Mathf.Clamp01((held - 0.3f) / Mathf.Max(0.1f, CorvettePlugin.CustodesChargeSeconds.Value));
        Custodes.ChargeMult = 1f + (CorvettePlugin.CustodesChargeMult.Value - 1f) * f;
        // The bonus lasts 3 seconds.
        Custodes.ChargeUntil = Time.time + 3f;
        // Only the press is restored on release, so the game sees one click and swings once.
        press = true; // the release fires the swing
        // Tiny multipliers from short holds show no message.
        if (Custodes.ChargeMult > 1.05f)
            p.Message(MessageHud.MessageType.TopLeft,
                Localization.instance.Localize("$oblefen_custodes_charge") + " x" + Custodes.ChargeMult.ToString("F2"));
    }
}

// The Custodes shield also cancels the generic and non-player parts of a hit
// it takes.
[HarmonyPatch(typeof(SE_Shield), "OnDamaged")]
public static class CustodesShieldFallPatch
{
    private static void Postfix(SE_Shield __instance, HitData hit)
    {
        if (CustodesShield.Hash == 0 || __instance.NameHash() != CustodesShield.Hash) return;
        // Runs after the shield's own handling; the hash check keeps other SE_Shield effects
        // unchanged.
        hit.m_damage.m_damage = 0f;
        hit.m_damage.m_nonPlayer = 0f;
    }
}

// ---- Spear --------------------------------------------------------------
// Ranged spear hits brand a target; a melee hit on a branded target bursts
// it. Melee hits refill shots and stamina and open a counter window that
// doubles the next throw; a charged throw hits harder or fires a shell.

public static class SpearFx
{
    public static bool ChargedPending;
    public static bool WrathPending;
    public static float CounterUntil;
    private static float s_sweepWindow;
    private static int s_sweepCount;
    public static bool ComboTick;
    /// <summary>
    /// Brands are keyed by Character and only removed when burst, so entries for expired brands
    /// stay until then.
    /// </summary>
    private static readonly Dictionary<Character, float> s_brand = new Dictionary<Character, float>();

    public static bool IsSpear(ItemDrop.ItemData w)
    {
        return w != null && w.m_shared.m_name == "$item_oblefen_custodesspear";
    }

    public static int ShotCost(ItemDrop.ItemData w)
    {
        if (!IsSpear(w)) return 1;
        // Throws during the counter window cost no shots.
        if (Time.time < CounterUntil) return 0;
        return ChargedPending ? CorvettePlugin.SpearChargeShots.Value : 1;
    }

    public static bool IsBranded(Character c)
    {
        float until;
        return c != null && s_brand.TryGetValue(c, out until) && Time.time < until;
    }

    // Every hit the local player lands while holding the spear. Ranged hits
    // brand the victim; melee hits cash in the brand, refill shots and
    // stamina and open the counter window.
    public static void OnHit(Player local, Character victim, HitData hit)
    {
        var w = local.GetCurrentWeapon();
        // Players and tamed creatures are never branded, burst or made to refill shots.
        if (!IsSpear(w) || victim == null || victim.IsPlayer() || victim.IsTamed()) return;

        if (hit.m_ranged)
        {
            // A new ranged hit restarts the brand timer from now rather than extending it.
            s_brand[victim] = Time.time + CorvettePlugin.SpearBrandSeconds.Value;
            // Large victims take extra stagger from the throw.
            if (Custodes.IsLarge(victim)) hit.m_staggerMultiplier *= CorvettePlugin.SpearLargeStagger.Value;
            return;
        }

        var ctrl = local.GetComponent<SpearControlState>();
        if (ctrl != null && ctrl.ComboActive) hit.m_damage.Modify(CorvettePlugin.SpearComboFraction.Value);
        if (IsBranded(victim))
        {
            hit.m_damage.m_damage += CorvettePlugin.SpearBrandBurst.Value;
            // The brand is removed on burst, so each brand pays out once.
            s_brand.Remove(victim);
            victim.Stagger(hit.m_dir);
            local.Message(MessageHud.MessageType.TopLeft,
                Localization.instance.Localize("$oblefen_spear_brand_burst"));
        }
        // At most three hits per 0.2s window refill shots and stamina.
        if (Time.time - s_sweepWindow > 0.2f)
        {
            s_sweepWindow = Time.time;
            s_sweepCount = 0;
        }
        if (s_sweepCount < 3)
        {
            s_sweepCount++;
            SwivelAmmoPatch.AddShots(w, CorvettePlugin.SpearSweepShots.Value);
            local.AddStamina(CorvettePlugin.SpearSweepStamina.Value);
        }
        // The counter message only shows when the window opens fresh.
        if (CorvettePlugin.SpearCounterSeconds.Value > 0f && Time.time >= CounterUntil)
            local.Message(MessageHud.MessageType.TopLeft,
                Localization.instance.Localize("$oblefen_spear_counter"));
        CounterUntil = Time.time + CorvettePlugin.SpearCounterSeconds.Value;
    }
}

// Every hit the local player deals to someone else.
[HarmonyPatch(typeof(Character), "Damage")]
public static class SpearHitPatch
{
    private static void Prefix(Character __instance, HitData hit)
    {
        // Rend ticks and power-fist splash damage are skipped so follow-up hits don't brand, burst
        // or refill.
        if (hit == null || __instance == null || Rend.Ticking || PowerFist.Splashing) return;
        Character attacker = hit.GetAttacker();
        Player local = Player.m_localPlayer;
        if (attacker == null || local == null) return;
        if (attacker != local || __instance == local) return;

        // Branded targets take extra damage from a Custodes wearer.
        if (SpearFx.IsBranded(__instance) && Custodes.HasSet(local) && hit.GetTotalDamage() > 0f)
            hit.m_damage.Modify(1f + CorvettePlugin.SpearBrandBonus.Value / 100f);

        SpearFx.OnHit(local, __instance, hit);
    }
}

// Spear throws: a counter doubles the damage; a charged throw multiplies it,
// or with Wrath fires a single cannon shell, and ends the burst.
[HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
[HarmonyPriority(Priority.Low)]
public static class SpearBurstPatch
{
    private static readonly AccessTools.FieldRef<Attack, ItemDrop.ItemData> Weapon =
        AccessTools.FieldRefAccess<Attack, ItemDrop.ItemData>("m_weapon");
    private static readonly AccessTools.FieldRef<Attack, int> Fired =
        AccessTools.FieldRefAccess<Attack, int>("m_projectileBurstsFired");

    private static void Prefix(Attack __instance, bool __runOriginal)
    {
        // A burst that an earlier prefix refused (a dry gun without eitr) keeps the throw's charge.
        if (!__runOriginal || !SpearFx.IsSpear(Weapon(__instance))) return;
        float dmg = 1f;
        if (Time.time < SpearFx.CounterUntil)
        {
            dmg *= 2f;
            // The counter is spent on the first throw burst after it opens.
            SpearFx.CounterUntil = 0f;
        }
        if (SpearFx.ChargedPending)
        {
            // Wrath: the throw becomes one cannon shell.
            if (SpearFx.WrathPending)
            {
                var shell = PrefabManager.Instance.GetPrefab("OBLEFEN_CannonShell");
                if (shell != null)
                {
                    __instance.m_attackProjectile = shell;
                    __instance.m_projectiles = 1;
                    __instance.m_projectileAccuracy = 0f;  // straight from the muzzle, not the throw's cone
                    __instance.m_projectileAccuracyMin = 0f;
                }
                else
                    dmg *= CorvettePlugin.SpearChargeMult.Value; // prefab missing: keep the damage fallback
            }
            else
                dmg *= CorvettePlugin.SpearChargeMult.Value;
            // Setting bursts to one more than already fired makes this the last burst of the
            // attack.
            __instance.m_projectileBursts = Fired(__instance) + 1;
            SpearFx.ChargedPending = false;
            SpearFx.WrathPending = false;
        }
        // Counter and charge stack: a counter with a 3x charge gives 6x.
        if (dmg != 1f) __instance.m_damageMultiplier *= dmg;
    }
}

public class SpearControlState : MonoBehaviour
{
    private Player m_player;
    public bool HoldL;
    public float T0L;
    public bool ChargeShown;
    public float ReleaseUntil;
    public float HoldR;
    public bool Combo;
    public float NextCombo;
    public float GuardUntil; // parry window
    private bool m_guardOn;

    // Status effect shown while the guard window is up.
    public static int GuardHash;
    private float m_guardCheck;

    private void Awake()
    {
        m_player = GetComponent<Player>();
    }

    /// <summary>
    /// Both must hold: m_guardOn reflects whether the spear was held at the last 0.1 s check.
    /// </summary>
    public bool GuardActive => m_guardOn && Time.time < GuardUntil;

    private void Update()
    {
        if (m_player == null || m_player != Player.m_localPlayer || GuardHash == 0) return;
        m_guardCheck -= Time.deltaTime;
        if (m_guardCheck > 0f) return;
        m_guardCheck = 0.1f;
        var sem = m_player.GetSEMan();
        if (sem == null) return;
        bool want = Time.time < GuardUntil && SpearFx.IsSpear(m_player.GetCurrentWeapon());
        bool has = sem.HaveStatusEffect(GuardHash);
        // The status effect only mirrors the window for display; GuardActive is what the parry
        // patch reads.
        if (want && !has) sem.AddStatusEffect(GuardHash, true, 1);
        else if (!want && has) sem.RemoveStatusEffect(GuardHash, true);
        m_guardOn = want;
    }

    // One combo beat (hold or click): speedup while swinging, hit or miss.
    public bool ComboActive;
    private float m_nextComboFx;

    private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> Anim =
        AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");

    public void ComboTick(ItemDrop.ItemData w)
    {
        ComboActive = true;
        // Keeps the guard window open through the swing.
        GuardUntil = Mathf.Max(GuardUntil, Time.time + 0.6f);
        var anim = Anim(m_player);
        // Swing animation runs at 1.5x until ComboEnd sets it back to 1.
        if (anim != null) anim.SetSpeed(1.5f);
        // Spin effects at most every 0.4s.
        if (Time.time >= m_nextComboFx)
        {
            m_nextComboFx = Time.time + 0.4f;
            Vector3 flat = transform.forward;
            var spin = w.m_shared.m_secondaryAttack;
            if (Wh40kArms.SpinFx != null)
                Wh40kArms.SpinFx.Create(transform.position + Vector3.up, transform.rotation, null,
                    1.2f, -1, m_player.GetZDOID());
            if (spin != null && spin.m_triggerEffect != null)
                spin.m_triggerEffect.Create(transform.position + Vector3.up * 1.2f + flat, Quaternion.LookRotation(flat), null,
                    1.2f, -1, m_player.GetZDOID());
        }
    }

    public void ComboEnd()
    {
        if (!ComboActive) return;
        ComboActive = false;
        var anim = Anim(m_player);
        if (anim != null) anim.SetSpeed(1f);
    }
}

// Guard window: a melee hit on the local player while it is up staggers the
// attacking creature.
[HarmonyPatch(typeof(Character), "RPC_Damage")]
public static class SpearGuardParryPatch
{
    private static void Prefix(Character __instance, HitData hit)
    {
        if (hit == null || hit.m_ranged || !(__instance is Player p) || p != Player.m_localPlayer) return;
        var ctrl = p.GetComponent<SpearControlState>();
        if (ctrl == null || !ctrl.GuardActive) return;
        Character attacker = hit.GetAttacker();
        // Enemies only: a spear in another player's hand isn't hostile to us,
        // and the parry is for mobs.
        if (attacker == null || attacker == p || attacker.IsPlayer() || attacker.IsTamed()) return;
        attacker.Stagger(-hit.m_dir);
        p.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_spear_parry"));
    }
}
