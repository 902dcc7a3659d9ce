using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette;

/// <summary>
/// The flamers' burning ground. A field spawns where the fuel lands, burns a few seconds
/// and hurts anything standing in it once per second: no players or tamed creatures,
/// no pieces the friendly fire setting protects, never the owner himself.
/// A life of 0 turns ignition off.
/// </summary>
public class DreadFireField : MonoBehaviour
{
	public Character Owner;

	// Trees that catch get felled, not just scorched. Decided per ignition.
	public bool FellTrees;

	// Registry of live fields plus allocation free overlap buffers
	private static readonly List<DreadFireField> s_fields = new List<DreadFireField>();
	private static readonly Collider[] s_cols = new Collider[64];
	private static readonly HashSet<IDestructible> s_seen = new HashSet<IDestructible>();

	public static bool IsTree(GameObject go)
	{
		return go != null && (go.GetComponent<TreeBase>() != null || go.GetComponent<TreeLog>() != null);
	}

	private float m_life, m_tick;

	public static void Ignite(Vector3 point, Character owner) => Ignite(point, owner, CorvettePlugin.DreadFlamerFireSeconds.Value);

	// A spot turns hot once, not a stack per salvo: the live field on it keeps
	// the longer timer (and fells trees if either asks for it).
	public static void Ignite(Vector3 point, Character owner, float life, bool fellTrees = false)
	{
		// A life of zero or less spawns nothing, which is how the fire setting turns ignition off.
		if (life <= 0f) return; // 0 = no fire

		for (int i = s_fields.Count - 1; i >= 0; i--)
		{
			DreadFireField live = s_fields[i];
			// Entries that Unity has destroyed test as null and are pruned while scanning.
			if (live == null) { s_fields.RemoveAt(i); continue; } // drop destroyed fields
			// Within 1.5 units of a live field the hit merges into it instead of spawning another:
			// two salvos on one spot give one field with the longer remaining time.
			if (Vector3.Distance(live.transform.position, point) < 1.5f)
			{
				live.m_life = Mathf.Max(live.m_life, life);
				live.FellTrees |= fellTrees;
				return;
			}
		}

		// Cap the live fields: the oldest goes out.
		if (s_fields.Count >= 24) { var old = s_fields[0]; s_fields.RemoveAt(0); if (old != null) Destroy(old.gameObject); }
		var go = new GameObject("OBLEFEN_DreadFire");
		go.transform.position = point;
		var f = go.AddComponent<DreadFireField>();
		f.Owner = owner;
		f.m_life = life;
		f.FellTrees = fellTrees;

		// The smelter's own _enabled flames and smoke, scaled 2.2x
		GameObject smelter = PrefabManager.Instance.GetPrefab("smelter");
		// Without the prefab or its child the field still burns, only without visuals.
		Transform burn = smelter ? smelter.transform.Find("_enabled") : null;
		if (burn != null)
		{
			foreach (string n in new[] { "flames (1)", "smoke (1)" })
			{
				Transform src = burn.Find(n);
				if (src == null) continue;
				GameObject copy = Instantiate(src.gameObject, go.transform);
				copy.transform.localPosition = Vector3.zero;
				copy.transform.localRotation = Quaternion.identity;
				copy.transform.localScale = Vector3.one * 2.2f;
				copy.SetActive(true);
			}
		}
		s_fields.Add(f);
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		m_life -= dt;
		m_tick -= dt;
		if (m_life <= 0f) { Destroy(gameObject); return; }
		if (m_tick > 0f) return;
		// The first tick fires on the first Update because the tick timer starts at zero.
		m_tick = 1f; // 1 second, "a second".

		float radius = CorvettePlugin.DreadFlamerFireRadius.Value;
		// Example: 50 flamer damage at 20 percent gives 10 fire damage per tick.
		float fireDmg = CorvettePlugin.DreadFlamerDamage.Value * CorvettePlugin.DreadFlamerFireDamagePercent.Value / 100f;

		// Hits beyond the 64-slot buffer are dropped for that tick.
		int n = Physics.OverlapSphereNonAlloc(transform.position, radius, s_cols, ~0, QueryTriggerInteraction.Ignore);
		// A creature with several colliders is hit once per tick, not once per collider.
		var seen = s_seen; seen.Clear();
		for (int i = 0; i < n; i++)
		{
			Collider col = s_cols[i];
			if (col == null) continue;
			GameObject ho = Projectile.FindHitObject(col);
			if (ho == null) continue;
			if (!(ho.GetComponent<IDestructible>() is IDestructible id) || seen.Contains(id)) continue;

			Character c = id as Character;
			if (c != null && (c.IsPlayer() || c.IsTamed())) continue; // fire burns foes
			// Only non-character objects are checked against friendly fire; characters are
			// filtered just above.
			if (c == null && FriendlyFire.IsProtected(ho, Owner, false)) continue; // FF off: spare pieces
			if (Owner != null && ho == Owner.gameObject) continue; // never the owner himself

			seen.Add(id);
			HitData hit = new HitData();
			hit.m_damage.m_fire = fireDmg;
			// Fields that fell trees chop them down outright
			if (FellTrees && IsTree(ho))
			{
				// An outsized chop at tool tier 10 fells any tree in one tick.
				hit.m_damage.m_chop = 99999f;
				hit.m_toolTier = 10;
			}
			hit.m_point = col.ClosestPoint(transform.position);
			hit.m_dir = Vector3.up;
			hit.m_hitType = HitData.HitType.PlayerHit;
			hit.m_skill = Skills.SkillType.None; // no skill raised
			hit.m_blockable = false;
			hit.m_dodgeable = false;
			hit.SetAttacker(Owner);
			id.Damage(hit);
		}
	}

	private void OnDestroy()
	{
		// Everything that can kill the field (timer AND foreign destruction) must leave the registry.
		s_fields.Remove(this);
	}
}
