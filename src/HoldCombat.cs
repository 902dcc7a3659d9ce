/*
 * Intercepts the per-frame attack inputs of four weapons, named by their item tokens, and turns
 * them into charged or held actions. Delay and Tick are called each frame from the
 * Player.SetControls prefix with one Slot per input, kept on a State component. Delay swallows
 * press and hold while the button is down and replays them on release. OnRelease then records the
 * outcome in static fields: charged markers that other code polls and clears, or a pending area
 * attack. OnAttackTrigger runs that pending attack as Spin or Slam when the next swing of the same
 * weapon triggers.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Corvette;

// Hold system for the weapons listed in Profiles. Each control slot (primary `attack` and secondary
// `secondaryAttack`) runs one of two behaviors, chosen per weapon by HoldCombatControlPatch:
//   • Delayed : the press is held back while the button is down; once it has been held for the charge time
//               a "ready" message appears. Releasing fires the attack, marked as charged if the charge
//               time was reached.
//   • Tick    : once the button is held past a short threshold, the weapon's per-frame hold action runs
//               until release, which ends it.

public static class HoldCombat
{
    /// <summary>
    /// Charge markers are shared statics, not per player. A marker counts only while its token
    /// matches and Time.time is before its expiry, set 1.5 s after release in OnRelease.
    /// </summary>
    private static string s_chargedPrimary;
    private static string s_chargedSecondary;
    private static float s_chargedPrimaryUntil;
    private static float s_chargedSecondaryUntil;
    /// <summary>
    /// Pending area attack read by OnAttackTrigger; it lapses 2 s after release but stays set until
    /// replaced or consumed.
    /// </summary>
    private static string s_pendingAoe;
    private static float s_pendingAoeUntil;

    /// <summary>
    /// A weapon is handled only if its token is a key of Profiles.
    /// </summary>
    public static bool Handles(string token)
    {
        return Profiles.ContainsKey(token);
    }

    public static bool PrimaryCharged(string token)
    {
        return s_chargedPrimary == token && Time.time < s_chargedPrimaryUntil;
    }

    public static bool SecondaryCharged(string token)
    {
        return s_chargedSecondary == token && Time.time < s_chargedSecondaryUntil;
    }

    /// <summary>
    /// Only the token is cleared; the stale expiry is harmless because a null token no longer
    /// matches a weapon token.
    /// </summary>
    public static void ConsumePrimary()
    {
        s_chargedPrimary = null;
    }

    public static void ConsumeSecondary()
    {
        s_chargedSecondary = null;
    }

    /// <summary>
    /// The spear has its own configured charge time; every other token uses HoldChargeSeconds for
    /// both slots.
    /// </summary>
    private static float ChargeSeconds(string token, bool secondary)
    {
        if (token == "$item_oblefen_custodesspear")
        {
            return CorvettePlugin.SpearChargeSeconds.Value;
        }

        return CorvettePlugin.HoldChargeSeconds.Value;
    }

    /// <summary>
    /// Worked trace with a 1.0 s charge time: a press at t=10 starts the hold, and every frame with
    /// press or hold set is swallowed. The ready message appears once, at t≥11. On the first frame
    /// with neither input set, OnRelease runs and press and hold are forced true, so the game sees
    /// one attack. Releasing at t=10.8 gives charged=false, and hold then stays true until t=10.92.
    /// </summary>
    public static void Delay(Player p, string token, bool secondary, Slot s, ref bool press, ref bool hold)
    {
        // Only a fresh press starts a hold; a hold flag alone never does.
        if (press && !s.Holding)
        {
            s.Holding = true;
            s.T0 = Time.time;
            s.Shown = false;
            HoldDebug.Log(token + (secondary ? " secondary" : " primary") + ": hold start");
        }

        if (s.Holding)
        {
            if (press || hold)
            {
                // Clearing both inputs hides the button from the game until release.
                press = false;
                hold = false;
                // Shown limits the ready message to once per hold.
                if (!s.Shown && Time.time - s.T0 >= ChargeSeconds(token, secondary))
                {
                    s.Shown = true;
                    p.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize(ReadyToken(p, token, secondary)), 0, null, false);
                }

                return;
            }

            // Reaching this point means neither input is set, so the button was released.
            s.Holding = false;
            bool charged = Time.time - s.T0 >= ChargeSeconds(token, secondary);
            HoldDebug.Log(token + (secondary ? " secondary" : " primary") + ": release held=" + (Time.time - s.T0).ToString("F2") + " charged=" + charged);
            OnRelease(p, token, secondary, charged);
            press = true;
            hold = true;
            // During this 0.12 s window the last block keeps hold true after the replayed press.
            s.ReleaseUntil = Time.time + 0.12f;
            return;
        }

        if (Time.time < s.ReleaseUntil)
        {
            hold = true;
        }
    }

    /// <summary>
    /// Inputs pass through unchanged. Hold time accumulates from deltaTime, and once it exceeds
    /// 0.35 s the weapon's tick runs every held frame. At 60 fps the first tick comes on about the
    /// 22nd frame.
    /// </summary>
    public static void Tick(Player p, ItemDrop.ItemData w, string token, bool secondary, Slot s, ref bool press, ref bool hold)
    {
        if (press && secondary && token == "$item_oblefen_custodesspear")
        {
            SpearControlState spear = PlayerComponentsPatch.Add<SpearControlState>(p.gameObject);
            // Max keeps an already longer guard window from being shortened by a new press.
            spear.GuardUntil = Mathf.Max(spear.GuardUntil, Time.time + 1.5f);
        }

        if (hold)
        {
            s.TickTime += Time.deltaTime;
            if (s.TickTime > 0.35f && !s.Ticking)
            {
                s.Ticking = true;
                HoldDebug.Log(token + (secondary ? " secondary" : " primary") + ": tick start");
            }

            if (s.Ticking)
            {
                if (token == "$item_oblefen_chainsword")
                {
                    PlayerComponentsPatch.Add<ChainswordState>(p.gameObject).SawTick(w);
                    return;
                }

                if (token == "$item_oblefen_custodesspear")
                {
                    PlayerComponentsPatch.Add<SpearControlState>(p.gameObject).ComboTick(w);
                    return;
                }
            }
        }
        else
        {
            // This branch runs on every frame without hold, not only after ticking, so ComboEnd
            // and SawEnd are called repeatedly while idle.
            s.TickTime = 0f;
            s.Ticking = false;
            if (secondary && token == "$item_oblefen_custodesspear")
            {
                PlayerComponentsPatch.Add<SpearControlState>(p.gameObject).ComboEnd();
            }

            if (!secondary && token == "$item_oblefen_chainsword")
            {
                PlayerComponentsPatch.Add<ChainswordState>(p.gameObject).SawEnd();
            }
        }
    }

    /// <summary>
    /// Picks the localization key for the ready message. The spear's key depends on whether the
    /// player has the Custodes set, and tokens outside this list fall back to the generic key.
    /// </summary>
    private static string ReadyToken(Player p, string token, bool secondary)
    {
        if (token == "$item_oblefen_custodesspear")
        {
            if (!Custodes.HasSet(p))
            {
                return "$oblefen_spear_charge_ready";
            }

            return "$oblefen_spear_wrath_ready";
        }

        if (token == "$item_oblefen_chainsword")
        {
            return "$oblefen_chainsword_overload3_ready";
        }

        if (token == "$item_oblefen_chainaxe")
        {
            if (!secondary)
            {
                return "$oblefen_chainaxe_heavy_ready";
            }

            return "$oblefen_chainaxe_spin_ready";
        }

        if (token == "$item_oblefen_powerfist")
        {
            if (!secondary)
            {
                return "$oblefen_powerfist_charge_ready";
            }

            return "$oblefen_powerfist_slam_ready";
        }

        return "$oblefen_hold_ready";
    }

    /// <summary>
    /// The spear sets its SpearFx flags on every release, so an uncharged release clears them.
    /// Other weapons act only when charged. A charged primary arms the primary marker. A charged
    /// secondary arms the secondary marker for the chainsword, or a pending area attack for the
    /// chain axe and power fist.
    /// </summary>
    private static void OnRelease(Player p, string token, bool secondary, bool charged)
    {
        if (token == "$item_oblefen_custodesspear")
        {
            SpearFx.ChargedPending = charged;
            SpearFx.WrathPending = charged && Custodes.HasSet(p);
            return;
        }

        if (!charged)
        {
            return;
        }

        if (Custodes.HasSet(p))
        {
            // With the Custodes set, any charged release of these weapons also sets the charge
            // multiplier for 3 s.
            Custodes.ChargeMult = CorvettePlugin.CustodesChargeMult.Value;
            Custodes.ChargeUntil = Time.time + 3f;
        }

        if (!secondary)
        {
            s_chargedPrimary = token;
            s_chargedPrimaryUntil = Time.time + 1.5f;
            return;
        }

        if (token == "$item_oblefen_chainsword")
        {
            s_chargedSecondary = token;
            s_chargedSecondaryUntil = Time.time + 1.5f;
            return;
        }

        if (token == "$item_oblefen_chainaxe" || token == "$item_oblefen_powerfist")
        {
            s_pendingAoe = token;
            s_pendingAoeUntil = Time.time + 2f;
        }
    }

    /// <summary>
    /// Reads the character's private m_zanim through the Anim field ref; a null character or
    /// animation does nothing.
    /// </summary>
    public static void SetAnimSpeed(Character c, float speed)
    {
        ZSyncAnimation anim = c != null ? Anim(c) : null;
        if (anim != null)
        {
            anim.SetSpeed(speed);
        }
    }

    /// <summary>
    /// Runs the pending area attack only if it has not lapsed and the triggering attack's weapon
    /// has the same token. The field is cleared before dispatch, so each release yields at most one
    /// spin or slam.
    /// </summary>
    public static void OnAttackTrigger(Player p, ItemDrop.ItemData w)
    {
        if (s_pendingAoe == null || Time.time > s_pendingAoeUntil || w == null || w.m_shared.m_name != s_pendingAoe)
        {
            return;
        }

        string pending = s_pendingAoe;
        s_pendingAoe = null;
        if (pending == "$item_oblefen_chainaxe")
        {
            Spin(p);
            return;
        }

        if (pending == "$item_oblefen_powerfist")
        {
            Slam(p);
        }
    }

    /// <summary>
    /// Hits characters within 3 m of the player with 1.2× the weapon's damage. The suffix shows the
    /// hit count, so three hits read "x3" and none adds nothing.
    /// </summary>
    private static void Spin(Player p)
    {
        ItemDrop.ItemData weapon = p.GetCurrentWeapon();
        if (weapon == null)
        {
            return;
        }

        HitData.DamageTypes damage = weapon.GetDamage(weapon.m_quality, Game.m_worldLevel);
        List<Character> targets = new List<Character>();
        Character.GetCharactersInRange(p.transform.position, 3f, targets);
        if (Wh40kArms.SpinFx != null)
        {
            Wh40kArms.SpinFx.Create(p.transform.position + Vector3.up * 1f, p.transform.rotation, null, 1.3f, -1, p.GetZDOID());
        }

        Attack attack = weapon.m_shared.m_attack;
        int hits = 0;
        foreach (Character target in targets)
        {
            // Skips the player, other players, tamed creatures and the dead.
            if (target == null || target == p || target.IsPlayer() || target.IsTamed() || target.IsDead())
            {
                continue;
            }

            HitData hit = new HitData();
            hit.m_damage = damage.Clone();
            hit.m_damage.Modify(1.2f);
            hit.m_point = target.GetCenterPoint();
            hit.m_dir = (target.transform.position - p.transform.position).normalized;
            hit.m_pushForce = weapon.m_shared.m_attackForce;
            hit.m_hitType = HitData.HitType.PlayerHit;
            hit.m_skill = Skills.SkillType.Axes;
            hit.SetAttacker(p);
            target.Damage(hit);
            if (attack != null && attack.m_hitEffect != null)
            {
                attack.m_hitEffect.Create(hit.m_point, Quaternion.LookRotation(-hit.m_dir), null, 1f, -1, p.GetZDOID());
            }

            hits++;
        }

        p.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_chainaxe_spin") + (hits > 0 ? " x" + hits : ""), 0, null, false);
    }

    /// <summary>
    /// Checks and spends stamina before anything else, then hits within 5 m. Blunt and lightning
    /// are summed into pure blunt: 40 blunt plus 20 lightning gives 60 blunt. A stagger multiplier
    /// of 100 is set, and Stagger is also called directly.
    /// </summary>
    private static void Slam(Player p)
    {
        ItemDrop.ItemData weapon = p.GetCurrentWeapon();
        if (weapon == null)
        {
            return;
        }

        float stamina = CorvettePlugin.PowerFistSlamStamina.Value;
        if (!p.HaveStamina(stamina))
        {
            p.Message(MessageHud.MessageType.Center, "$msg_outofstamina", 0, null, false);
            return;
        }

        p.UseStamina(stamina);
        HitData.DamageTypes damage = weapon.GetDamage(weapon.m_quality, Game.m_worldLevel);
        List<Character> targets = new List<Character>();
        Character.GetCharactersInRange(p.transform.position, 5f, targets);
        ShockFx.Play(p.transform.position, 5f);
        int hits = 0;
        // Set only around the damage loop; the finally block restores it even if a Damage call
        // throws.
        PowerFist.Splashing = true;
        try
        {
            foreach (Character target in targets)
            {
                if (target == null || target == p || target.IsPlayer() || target.IsTamed() || target.IsDead())
                {
                    continue;
                }

                HitData hit = new HitData();
                hit.m_damage = new HitData.DamageTypes { m_blunt = damage.m_blunt + damage.m_lightning };
                hit.m_point = target.GetCenterPoint();
                hit.m_dir = (target.transform.position - p.transform.position).normalized;
                hit.m_pushForce = weapon.m_shared.m_attackForce;
                hit.m_staggerMultiplier = 100f;
                hit.m_hitType = HitData.HitType.PlayerHit;
                hit.m_skill = Skills.SkillType.Unarmed;
                hit.SetAttacker(p);
                target.Damage(hit);
                target.Stagger(hit.m_dir);
                hits++;
            }
        }
        finally
        {
            PowerFist.Splashing = false;
        }

        p.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_powerfist_slam") + (hits > 0 ? " x" + hits : ""), 0, null, false);
    }

    // keyed by the item's name token (stable across localizations)
    private static readonly Dictionary<string, Profile> Profiles = new Dictionary<string, Profile>
    {
        { "$item_oblefen_custodesspear", new Profile { PrimaryDelay = true, SecondaryDelay = false } },
        { "$item_oblefen_chainsword", new Profile { PrimaryDelay = false, SecondaryDelay = true } },
        { "$item_oblefen_chainaxe", new Profile { PrimaryDelay = true, SecondaryDelay = true } },
        { "$item_oblefen_powerfist", new Profile { PrimaryDelay = true, SecondaryDelay = true } },
    };

    /// <summary>
    /// Field ref into Character's private m_zanim, used by SetAnimSpeed.
    /// </summary>
    private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> Anim = AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");

    public class Profile
    {
        public bool PrimaryDelay;
        public bool SecondaryDelay;
    }

    /// <summary>
    /// Per-input state. Delay uses Holding, T0, Shown and ReleaseUntil, while Tick uses TickTime
    /// and Ticking.
    /// </summary>
    public class Slot
    {
        public bool Holding;
        public float T0;
        public float ReleaseUntil;
        public bool Shown;
        public float TickTime;
        public bool Ticking;
    }

    /// <summary>
    /// P is the primary slot and S the secondary. The control prefix resets their hold and tick
    /// fields whenever no handled weapon is active.
    /// </summary>
    public class State : MonoBehaviour
    {
        public Slot P = new Slot();
        public Slot S = new Slot();
    }
}
