using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette;

// Gungnir: a spear at one and a half times the base damage whose secondary attack is replaced. Hold
// secondary attack (RMB) to charge, release to throw: a glowing head flies along the crosshair, hurts and
// slows whatever stands in its path, blasts where it lands and returns to the thrower; then a cooldown
// runs. The secondary input never reaches the normal attack code.
public static class Gungnir
{
	public const string ItemName = "OBLEFEN_Gungnir";
	public const string Token = "$item_oblefen_gungnir";
	public const string ParalyzeName = "OBLEFEN_Paralyzed";
	private const string IncineratorPrefab = "incinerator";

	private static readonly string[] BaseSpears = { "SpearCarapace", "SpearChitin", "SpearElderbark" };
	private static int s_paralyzeHash;
	private static EffectList s_lightning;
	private static GameObject s_visual;				// inert copy of the spear head, glows and flies
	private static string s_throwAnim = "spear_throw";
	private static readonly Collider[] s_cols = new Collider[256];
	private static HitData.DamageTypes s_base;		// throw damage base, computed once
	private static bool s_baseReady;
	private static string s_baseName = "";

	public static void Create(ManualLogSource log)
	{
		// The first spear found in list order becomes both the clone source and the crafting
		// requirement.
		string baseName = null;
		foreach (string name in BaseSpears)
			if (PrefabManager.Instance.GetPrefab(name) != null)
			{
				baseName = name;
				break;
			}
		if (baseName == null)
		{
			log.LogWarning("Gungnir not registered (no vanilla spear prefab found).");
			return;
		}
		ItemConfig cfg = new ItemConfig();
		cfg.Name = Token;
		cfg.Description = "$item_oblefen_gungnir_desc";
		cfg.Amount = 1;
		cfg.CraftingStation = CraftingStations.BlackForge;
		cfg.Requirements = new[]
		{
			new RequirementConfig(baseName, 1, 0, true),
			new RequirementConfig("FlametalNew", 30, 10, true),
			new RequirementConfig("Eitr", 30, 10, true),
			new RequirementConfig("Gold", 20, 5, true),
		};
		CustomItem ci = new CustomItem(ItemName, baseName, cfg);
		ItemDrop.ItemData.SharedData sd = ci.ItemDrop.m_itemData.m_shared;
		sd.m_maxQuality = 4;
		// Lasts forever: no wear, and no status effect on the normal attack.
		sd.m_useDurability = false;
		sd.m_attackStatusEffect = null;
		// One and a half times the base spear damage.
		sd.m_damages.Modify(1.5f);
		// Secondary attack removed; its animation is kept and triggered by hand for the throw.
		if (sd.m_secondaryAttack != null && !string.IsNullOrEmpty(sd.m_secondaryAttack.m_attackAnimation))
			s_throwAnim = sd.m_secondaryAttack.m_attackAnimation;
		// This is an empty Attack, not null, so code that reads the secondary attack still finds
		// an object.
		sd.m_secondaryAttack = new Attack();
		sd.m_attack.m_consumeItem = false;		// harmless, but stay consistent

		// The glowing head that flies off along the thrower's reach.
		Transform head = ci.ItemDrop.transform.Find("attach");
		if (head != null)
		{
			// The copy is taken before the item is registered and kept across scene loads as a
			// template, inactive so that it never appears by itself.
			s_visual = UnityEngine.Object.Instantiate(head.gameObject);
			s_visual.name = "OBLEFEN_GungnirVisual";
			s_visual.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(s_visual);
			// Inert: only transforms and meshes are kept.
			foreach (Component co in s_visual.GetComponentsInChildren<Component>(true))
				if (!(co is Transform) && !(co is MeshFilter) && !(co is MeshRenderer) && !(co is SkinnedMeshRenderer))
					UnityEngine.Object.Destroy(co);
		}

		// What a hit does: nearly frozen for GungnirParalyzeSeconds.
		SE_Stats paralyze = ScriptableObject.CreateInstance<SE_Stats>();
		paralyze.name = ParalyzeName;
		paralyze.m_name = "$oblefen_paralyzed";
		paralyze.m_tooltip = "$oblefen_paralyzed_desc";
		paralyze.m_ttl = CorvettePlugin.GungnirParalyzeSeconds.Value;
		paralyze.m_speedModifier = -0.95f;
		paralyze.m_icon = ci.ItemDrop.m_itemData.GetIcon();
		ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(paralyze, false));
		// The hash is stored for HitCharacter. Until Create reaches this point, the value stays 0.
		s_paralyzeHash = paralyze.NameHash();

		ItemManager.Instance.AddItem(ci);
		log.LogInfo("Gungnir registered (base " + baseName + ").");
	}

	// The throw's damage base: the strongest weapon or bow in the game at its maximum level, chop and
	// pickaxe ignored, falling back to the item's own damage. Found once and memoised.
	private static HitData.DamageTypes BaseDamage(ItemDrop.ItemData self)
	{
		// A clone is returned each time because callers modify the result, and the cached base
		// must stay unchanged.
		if (s_baseReady)
			return s_base.Clone();
		HitData.DamageTypes best = self.m_shared.m_damages.Clone();
		float total = best.GetTotalDamage();
		string name = self.m_shared.m_name;
		if (ObjectDB.instance != null)
			foreach (GameObject go in ObjectDB.instance.m_items)
			{
				ItemDrop d = go ? go.GetComponent<ItemDrop>() : null;
				if (d == null || d.m_itemData == null || d.m_itemData.m_shared == null)
					continue;
				ItemDrop.ItemData.SharedData s = d.m_itemData.m_shared;
				// Gungnir itself is skipped, so its boosted damage cannot become its own base.
				if (s.m_name == Token)
					continue;
				switch (s.m_itemType)
				{
				case ItemDrop.ItemData.ItemType.OneHandedWeapon:
				case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
				case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
				case ItemDrop.ItemData.ItemType.Bow:
					break;
				default:
					continue;
				}
				HitData.DamageTypes dmg = s.m_damages.Clone();
				HitData.DamageTypes per = s.m_damagesPerLevel.Clone();
				// Maximum level adds per-level damage (maxQuality - 1) times. Example: maxQuality
				// 4 adds three times the per-level damage.
				per.Modify(Mathf.Max(0, s.m_maxQuality - 1));
				dmg.Add(per, 1);
				// Chop and pickaxe are zeroed before the comparison, so tools do not win on tree
				// or rock damage.
				dmg.m_chop = 0f;
				dmg.m_pickaxe = 0f;
				float t = dmg.GetTotalDamage();
				if (t > total)
				{
					total = t;
					best = dmg;
					name = s.m_name;
				}
			}
		s_base = best;
		s_baseReady = true;
		s_baseName = name;
		CorvettePlugin.Log.LogInfo("Gungnir throw damage base: " + name + " = " + total.ToString("F0"));
		return best.Clone();
	}

	public static bool Holds(Player p)
	{
		ItemDrop.ItemData w = p ? p.GetCurrentWeapon() : null;
		return w != null && w.m_shared != null && w.m_shared.m_name == Token;
	}

	private static readonly AccessTools.FieldRef<Character, ZSyncAnimation> Anim =
		AccessTools.FieldRefAccess<Character, ZSyncAnimation>("m_zanim");

	public class State : MonoBehaviour
	{
		public bool Holding;
		public float T0;
		public float ReadyAt;
		public bool Shown;
		public float Msg;
	}

	// Called from the SetControls prefix. A press starts and times a charge; the release is the
	// throw. The key never reaches Humanoid.UseItem.
	public static void Control(Player p, ref bool press, ref bool hold)
	{
		State s = PlayerComponentsPatch.Add<State>(p.gameObject);
		if (!s.Holding)
		{
			if (press)
			{
				if (Time.time < s.ReadyAt)
				{
					// The cooldown message shows at most once per second while the button is
					// pressed repeatedly.
					if (Time.time > s.Msg)
					{
						s.Msg = Time.time + 1f;
						p.Message(MessageHud.MessageType.Center,
							Localization.instance.Localize("$oblefen_gungnir_cooldown") + " " + Mathf.CeilToInt(s.ReadyAt - Time.time) + " s");
					}
				}
				else
				{
					s.Holding = true;
					s.T0 = Time.time;
					s.Shown = false;
				}
			}
			// Both inputs are cleared on every path, so the secondary attack never reaches the
			// game, even during a cooldown or on the frame a charge starts.
			press = false;			// nothing to throw yet
			hold = false;
			return;
		}
		if (press || hold)
		{
			press = false;
			hold = false;
			// The "ready" notice fires once per charge, since Shown was reset when the charge
			// began.
			if (!s.Shown && Time.time - s.T0 >= CorvettePlugin.GungnirChargeSeconds.Value)
			{
				s.Shown = true;
				p.Message(MessageHud.MessageType.TopLeft, Localization.instance.Localize("$oblefen_gungnir_ready"));
			}
			return;
		}
		// Reached only on the first frame with neither press nor hold while a charge is active, so
		// the throw happens on release.
		s.Holding = false;
		// Charge fraction from 0 to 1; the floor of 0.1 s avoids dividing by zero when the charge
		// time is set to 0. Example: charge 2 s, held 1 s, mult setting 3 gives t = 0.5 and a
		// multiplier of 1 + 2 * 0.5 = 2.
		float t = Mathf.Clamp01((Time.time - s.T0) / Mathf.Max(0.1f, CorvettePlugin.GungnirChargeSeconds.Value));
		float mult = 1f + (CorvettePlugin.GungnirChargeMult.Value - 1f) * t;
		// The cooldown starts at release, before the throw runs, so a throw that returns early for
		// lack of a weapon still costs the cooldown.
		s.ReadyAt = Time.time + CorvettePlugin.GungnirCooldown.Value;
		Throw(p, mult);
		press = false;
		hold = false;
	}

	private static void Throw(Player p, float mult)
	{
		ItemDrop.ItemData weapon = p.GetCurrentWeapon();
		if (weapon == null)
			return;
		Vector3 from = p.GetEyePoint();
		Vector3 dir = p.GetLookDir().normalized;
		float range = CorvettePlugin.GungnirRange.Value;
		int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
		Vector3 to = from + dir * range;
		// The cast starts half a metre ahead of the eye, and triggers are ignored. With no hit,
		// the line runs its full range.
		if (Physics.Raycast(from + dir * 0.5f, dir, out RaycastHit hit, range, mask, QueryTriggerInteraction.Ignore))
			to = hit.point;

		ZSyncAnimation anim = Anim(p);
		if (anim != null && !string.IsNullOrEmpty(s_throwAnim))
			anim.SetTrigger(s_throwAnim);

		p.UseStamina(15f);
		p.RaiseSkill(Skills.SkillType.Spears, 2f);
		HitData.DamageTypes dmg = BaseDamage(weapon);
		// Bonus pierce and lightning, each a percentage of the total.
		float tot = dmg.GetTotalDamage();
		// Both bonuses come from the same pre-bonus total, so they do not compound. Example: total
		// 200 with 20% pierce and 10% lightning adds 40 pierce and 20 lightning.
		dmg.m_pierce += tot * CorvettePlugin.GungnirPierceBonus.Value / 100f;
		dmg.m_lightning += tot * CorvettePlugin.GungnirLightningBonus.Value / 100f;
		// The charge multiplier applies after the bonuses, so it scales them too.
		dmg.Modify(mult);
		// The charge belongs to this throw: its multiplier goes into the damage, and it ends here.
		if (Custodes.ChargeMult > 1f && Time.time < Custodes.ChargeUntil)
		{
			dmg.Modify(Custodes.ChargeMult);
			Custodes.ChargeUntil = 0f;
		}

		// One set is shared by the line pass and the blast, so a creature hit along the line is
		// not hit again by the blast.
		HashSet<Character> hits = new HashSet<Character>();
		float radius = CorvettePlugin.GungnirRadius.Value;

		// 1) Along the line, out to where it struck.
		int n = Physics.OverlapCapsuleNonAlloc(from, to, radius, s_cols,
			LayerMask.GetMask("character", "character_net", "character_ghost"), QueryTriggerInteraction.Ignore);
		for (int i = 0; i < n; i++)
			HitCharacter(p, s_cols[i], dir, dmg, hits, true);

		// 2) Where it lands.
		float blast = CorvettePlugin.GungnirBlastRadius.Value;
		if (blast > 0)
		{
			HitData.DamageTypes bd = dmg.Clone();
			bd.Modify(CorvettePlugin.GungnirBlastFraction.Value);
			// The blast queries every layer, so characters and destructibles alike are collected.
			// Both passes share the 256-slot buffer, so any colliders beyond 256 are dropped.
			n = Physics.OverlapSphereNonAlloc(to, blast, s_cols, ~0, QueryTriggerInteraction.Ignore);
			HashSet<IDestructible> done = new HashSet<IDestructible>();
			for (int i = 0; i < n; i++)
			{
				Collider c = s_cols[i];
				if (c == null)
					continue;
				// Any collider belonging to a character goes through HitCharacter and is never
				// treated as a destructible, even when the character is skipped there.
				if (c.GetComponentInParent<Character>() != null)
				{
					HitCharacter(p, c, (c.bounds.center - to).normalized, bd, hits, false);
					continue;
				}
				GameObject o = Projectile.FindHitObject(c);
				IDestructible d = o ? o.GetComponent<IDestructible>() : null;
				// A destructible with several colliders is damaged only once per blast.
				if (d == null || done.Contains(d) || FriendlyFire.IsProtected(o, p, false))
					continue;
				done.Add(d);
				HitData h = new HitData();
				h.m_damage = bd.Clone();
				h.m_point = c.ClosestPoint(to);
				h.m_dir = (c.bounds.center - to).normalized;
				h.m_pushForce = 60f;
				h.m_toolTier = 10;
				h.m_hitType = HitData.HitType.PlayerHit;
				h.m_skill = Skills.SkillType.Spears;
				// The chop and pickaxe values are half the blast total each, set after the clone,
				// so trees and rocks also take damage.
				h.m_damage.m_chop = bd.GetTotalDamage() * 0.5f;
				h.m_damage.m_pickaxe = bd.GetTotalDamage() * 0.5f;
				h.SetAttacker(p);
				d.Damage(h);
			}
		}

		Effects(from, to);
		if (s_visual != null)
		{
			GameObject go = UnityEngine.Object.Instantiate(s_visual, from + dir * 1f, Quaternion.LookRotation(dir));
			go.SetActive(true);
			go.transform.localScale = Vector3.one * 2.5f;
			Flight f = go.AddComponent<Flight>();
			f.From = from + dir * 1f;
			f.To = to;
			f.Owner = p;
			f.Speed = CorvettePlugin.GungnirSpeed.Value;
		}
		CorvettePlugin.Log.LogInfo("Gungnir thrown: x" + mult.ToString("F2") + " base " + s_baseName
			+ " hits " + hits.Count + " range " + Vector3.Distance(from, to).ToString("F0") + " m");
	}

	private static void HitCharacter(Player p, Collider col, Vector3 dir, HitData.DamageTypes dmg, HashSet<Character> seen, bool line)
	{
		if (col == null)
			return;
		Character c = col.GetComponentInParent<Character>();
		// Players and tamed creatures are never hit. The set stops a creature with several
		// colliders from being hit more than once per throw.
		if (c == null || c == p || c.IsDead() || c.IsPlayer() || c.IsTamed() || seen.Contains(c))
			return;
		seen.Add(c);
		HitData h = new HitData();
		h.m_damage = dmg.Clone();
		h.m_point = c.GetCenterPoint();
		h.m_dir = dir;
		h.m_pushForce = line ? 120f : 80f;
		h.m_staggerMultiplier = 10f;
		h.m_backstabBonus = 1f;
		h.m_ranged = true;
		h.m_blockable = false;
		h.m_dodgeable = false;
		h.m_skill = Skills.SkillType.Spears;
		h.m_hitType = HitData.HitType.PlayerHit;
		h.m_itemWorldLevel = (byte)Game.m_worldLevel;
		h.m_statusEffectHash = s_paralyzeHash;
		h.SetAttacker(p);
		c.Damage(h);

		// Small extra hit that carries the lightning status.
		HitData l = new HitData();
		l.m_damage.m_lightning = 1f;
		l.m_point = h.m_point;
		l.m_dir = dir;
		l.m_statusEffectHash = SEMan.s_statusEffectLightning;
		l.m_blockable = false;
		l.m_dodgeable = false;
		l.m_ranged = true;
		l.m_hitType = HitData.HitType.PlayerHit;
		l.m_skill = Skills.SkillType.Spears;
		l.SetAttacker(p);
		c.Damage(l);

		if (!c.IsStaggering())
			c.Stagger(dir);
	}

	private static void Effects(Vector3 from, Vector3 to)
	{
		if (s_lightning == null)
		{
			GameObject inc = PrefabManager.Instance.GetPrefab(IncineratorPrefab);
			Incinerator i = inc ? inc.GetComponent<Incinerator>() : null;
			s_lightning = i != null ? i.m_leverEffects : new EffectList();
		}
		Vector3 axis = to - from;
		float len = axis.magnitude;
		// A line shorter than 0.1 m gets no effects at all, not even the landing blast.
		if (len < 0.1f)
			return;
		axis /= len;
		Quaternion rot = Quaternion.LookRotation(axis);
		// Sparks start 2 m out and repeat every 3 m, strictly short of the end point. Example: a
		// 10 m line gives sparks at 2, 5 and 8 m.
		for (float d = 2f; d < len; d += 3f)
			s_lightning.Create(from + axis * d, rot, null, 1f);
		s_lightning.Create(to, Quaternion.identity, null, 1f);
		s_lightning.Create(to + Vector3.Cross(axis, Vector3.up) * 1.5f, Quaternion.identity, null, 1f);
		s_lightning.Create(to - Vector3.Cross(axis, Vector3.up) * 1.5f, Quaternion.identity, null, 1f);
	}

	// The head, streaking from the thrower's reach to where the line ended.
	public class Flight : MonoBehaviour
	{
		public Vector3 From;
		public Vector3 To;
		public Player Owner;
		public float Speed = 500f;
		private float m_t;
		private float m_wait;
		private int m_stage;
		private GameObject m_hidden;

		private static readonly AccessTools.FieldRef<VisEquipment, GameObject> RightItem =
			AccessTools.FieldRefAccess<VisEquipment, GameObject>("m_rightItemInstance");

		private void Start()
		{
			SetHandVisible(false);
			m_wait = CorvettePlugin.GungnirReturnSeconds.Value;
		}

		// For the flight the item in the right hand is hidden, so the head is the only spear on screen.
		private void SetHandVisible(bool visible)
		{
			if (Owner == null)
				return;
			VisEquipment v = Owner.GetComponent<VisEquipment>();
			GameObject go = v != null ? RightItem(v) : null;
			if (!visible)
				m_hidden = go;
			GameObject show = visible ? m_hidden : go;
			if (show == null)
				return;
			foreach (Renderer r in show.GetComponentsInChildren<Renderer>(true))
				r.enabled = visible;
		}

		private void Update()
		{
			if (m_stage == 0)
			{
				m_t += Time.deltaTime * Speed;
				float len = Vector3.Distance(From, To);
				// On arrival the head snaps exactly to To, which hides any overshoot from a large
				// frame step.
				if (m_t >= len)
				{
					m_stage = 1;
					transform.position = To;
				}
				else
					transform.position = Vector3.Lerp(From, To, m_t / Mathf.Max(0.01f, len));
			}
			else if (m_stage == 1)
			{
				// Rests where it landed for the dwell.
				m_wait -= Time.deltaTime;
				if (m_wait <= 0)
				{
					m_stage = 2;
					m_t = 0;
				}
			}
			else
			{
				// And returns to whoever threw it.
				if (Owner == null)
				{
					Destroy(gameObject);
					return;
				}
				// The return target is read every frame, so the head follows a moving thrower.
				Vector3 back = Owner.GetCenterPoint() + Owner.transform.right * 0.4f;
				m_t += Time.deltaTime * CorvettePlugin.GungnirReturnSpeed.Value;
				float len = Vector3.Distance(To, back);
				if (m_t >= len)
				{
					Destroy(gameObject);
					return;
				}
				transform.position = Vector3.Lerp(To, back, m_t / Mathf.Max(0.01f, len));
				transform.rotation = Quaternion.LookRotation((back - To).normalized);
			}
		}

		private void OnDestroy()
		{
			// This also runs if the head is destroyed early, so the hand spear is never left
			// invisible.
			SetHandVisible(true);
		}
	}
}

// For the local player holding Gungnir, the secondary attack input is taken over on its way into
// SetControls: press and hold drive the charge and the throw and are cleared before the game sees them.
[HarmonyPatch(typeof(Player), "SetControls")]
[HarmonyPriority(Priority.High)]
public static class GungnirControlPatch
{
	private static void Prefix(Player __instance, ref bool secondaryAttack, ref bool secondaryAttackHold)
	{
		// Only the local player's input is taken over. Other players, and a local player holding
		// some other weapon, pass through untouched; a charge under way is dropped with the spear.
		if (__instance != Player.m_localPlayer || !Gungnir.Holds(__instance))
		{
			Gungnir.State s = __instance.GetComponent<Gungnir.State>();
			if (s != null)
				s.Holding = false;
			return;
		}
		Gungnir.Control(__instance, ref secondaryAttack, ref secondaryAttackHold);
	}
}
