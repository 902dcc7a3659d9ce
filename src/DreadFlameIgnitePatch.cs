using HarmonyLib;
using UnityEngine;

namespace Corvette;

/// <summary>
/// The flamers ignite the ground: a flame projectile that hits anything but a character
/// leaves a fire field there.
/// </summary>
[HarmonyPatch(typeof(Projectile), "OnHit")]
public static class DreadFlameIgnitePatch
{
	/// <summary>
	/// Reads the private owner field so the field is credited to whoever fired.
	/// </summary>
	private static readonly AccessTools.FieldRef<Projectile, Character> Owner =
		AccessTools.FieldRefAccess<Projectile, Character>("m_owner");

	private static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint)
	{
		// Only projectiles whose name carries the flamer prefix ignite; the clone suffix Unity
		// appends is fine with a prefix match.
		if (__instance == null || !__instance.name.StartsWith("OBLEFEN_DreadFlame")) return;
		Character hitC = collider != null ? collider.GetComponentInParent<Character>() : null;
		// Any hit whose collider sits under a character, including the owner, leaves no fire.
		if (hitC != null) return; // a body hit is the damage itself, the fire is for the ground
		DreadFireField.Ignite(hitPoint, Owner(__instance));
	}
}
