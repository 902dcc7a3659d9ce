using HarmonyLib;
using UnityEngine;

namespace Corvette;

/// <summary>
/// Mech <-> creature interaction:
///  - Pilot safety: no knockback and no stagger for a player piloting the mech.
///  - Defensive HULL: Dreadnought is a WearNTear, this is the way to catch its
///    Damage(). Small/medium melee hits on it: the attacker is staggered and the hit
///    comes back at the reflect percent (100 = 1:1). Bosses and big hp pools only get
///    their hit cut by the large-melee reduction percent and reflect nothing.
/// </summary>
[HarmonyPatch]
public static class DreadArmor
{
	// Scaled max hp on purpose, not prefab HealthOption: a scaled big mob should count as big.
	public static bool IsLarge(Character c)
	{
		// Counts a creature as large when it is a boss or its current max health reaches the
		// threshold, so a creature whose max health is scaled up past the setting gets the cut,
		// not the stagger.
		return c != null && (c.IsBoss() || c.GetMaxHealth() >= CorvettePlugin.DreadMeltaBigHealth.Value);
	}

	private static bool PilotOf(Character c, out Dreadnought mech) { mech = null; Player p = c as Player; return p != null && Dreadnought.IsPiloting(p, out mech); }

	[HarmonyPatch(typeof(Character), nameof(Character.Damage))]
	public static class PilotNoPushPatch
	{
		private static void Prefix(Character __instance, HitData hit)
		{
			if (hit == null || !PilotOf(__instance, out _)) return;
			// Zeroing push and stagger on the hit itself keeps the pilot in the seat even when the
			// hit lands.
			hit.m_pushForce = 0f;
			hit.m_staggerMultiplier = 0f;
		}
	}

	[HarmonyPatch(typeof(Character), "AddStaggerDamage")]
	public static class PilotNoStaggerPatch
	{
		private static bool Prefix(Character __instance, ref bool __result)
		{
			if (!PilotOf(__instance, out _)) return true;
			// Skipping the original method and returning false tells the caller no stagger was
			// added.
			__result = false;
			return false;
		}
	}

	[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Damage))]
	public static class HullMeleePatch
	{
		private static void Prefix(WearNTear __instance, HitData hit)
		{
			if (hit == null || hit.m_ranged) return; // melee only
			Dreadnought mech = __instance.GetComponent<Dreadnought>();
			if (mech == null) return;
			Character attacker = hit.GetAttacker();
			// Players, tamed and dead creatures are ignored, so only hostile live melee gets
			// reduced, staggered or reflected.
			if (attacker == null || attacker.IsPlayer() || attacker.IsTamed() || attacker.IsDead()) return;

			// Big attackers: the setting is the percent cut from their hit (0..100), nothing is reflected.
			if (IsLarge(attacker))
			{
				// Clamped to 0..100, so the multiplier stays in 0..1; at 40 the hit keeps 60
				// percent, at 100 it does nothing.
				hit.m_damage.Modify(1f - Mathf.Clamp(CorvettePlugin.DreadLargeMeleeReduction.Value, 0f, 100f) / 100f);
				return;
			}

			// "A step back": small/medium only
			Vector3 dir = attacker.transform.position - __instance.transform.position;
			dir.y = 0f;
			// When the attacker stands almost on the hull origin the offset has no usable
			// direction, so it is staggered backwards along its own facing.
			if (dir.sqrMagnitude < 0.01f) dir = attacker.transform.forward * -1f;
			if (!attacker.IsStaggering()) attacker.Stagger(dir.normalized);

			// The same hit, scaled by the reflect percent, goes back at the attacker
			float reflect = Mathf.Clamp(CorvettePlugin.DreadReflectPercent.Value, 0f, 500f) / 100f;
			if (reflect <= 0f) return;
			HitData back = new HitData();
			// Copies the incoming damage after any earlier changes, then scales the copy on its
			// own.
			back.m_damage = hit.m_damage;
			back.m_damage.Modify(reflect);
			back.m_point = attacker.GetCenterPoint();
			back.m_dir = dir.normalized;
			// The reflected hit carries no push or stagger; the stagger above is the only
			// knockback.
			back.m_pushForce = 0f;
			back.m_staggerMultiplier = 0f;
			back.m_hitType = HitData.HitType.PlayerHit;
			back.m_skill = Skills.SkillType.Unarmed;
			back.m_toolTier = 10;
			// When the local player is piloting, the hit is credited to the pilot; otherwise it
			// has no attacker.
			if (mech.LocalPiloting && Player.m_localPlayer != null) back.SetAttacker(Player.m_localPlayer);
			attacker.Damage(back);
		}
	}
}
