// Stand-in for the game (Valheim): hits and damage, status effects, attacks, projectiles, area hits, effects, traps and turrets.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class HitData
{
    /// <summary>
    /// The game's enum also has combined members such as Physical; this stub lists only the single
    /// damage types.
    /// </summary>
    public enum DamageType { Blunt = 1, Slash = 2, Pierce = 4, Chop = 8, Pickaxe = 16, Fire = 32, Frost = 64, Lightning = 128, Poison = 256, Spirit = 512 }
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }
    public enum HitType { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, EdgeOfWorld, Impact, Cart, Tree, Self, Structural, Turret, Boat, Stalagtite, Catapult, CinderFire, AshlandsOcean }

    [System.Serializable]
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [System.Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;
    }

    [System.Serializable]
    public struct DamageTypes
    {
        public float m_damage, m_nonPlayer, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public DamageTypes Clone() => this;
        public float GetTotalDamage() => m_damage + m_nonPlayer + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        public float GetTotalStaggerDamage() => m_blunt + m_slash + m_pierce + m_lightning;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_nonPlayer *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier; m_pickaxe *= multiplier;
            m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier; m_spirit *= multiplier;
        }

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier; m_nonPlayer += other.m_nonPlayer * multiplier; m_blunt += other.m_blunt * multiplier; m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier; m_chop += other.m_chop * multiplier; m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier; m_frost += other.m_frost * multiplier; m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier; m_spirit += other.m_spirit * multiplier;
        }
    }

    public DamageTypes m_damage;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public short m_toolTier;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public Vector3 m_point;
    public Vector3 m_dir;
    public int m_statusEffectHash;
    public ZDOID m_attacker;
    public Skills.SkillType m_skill;
    public float m_skillLevel;
    public float m_skillRaiseAmount = 1f;
    public byte m_itemWorldLevel;
    public HitType m_hitType;
    public float m_healthReturn;
    public float m_radius;
    public Collider m_hitCollider;
    public Character m_attackerCharacter;

    public HitData Clone() => (HitData)MemberwiseClone();
    public float GetTotalDamage() => m_damage.GetTotalDamage();
    public void ApplyModifier(float multiplier) => m_damage.Modify(multiplier);
    public void SetAttacker(Character attacker) { m_attackerCharacter = attacker; m_attacker = attacker ? attacker.GetZDOID() : default(ZDOID); }
    public Character GetAttacker() => m_attackerCharacter;
}

public class SEMan
{
    public static readonly int s_statusEffectFrost = "Frost".GetStableHashCode();
    public static readonly int s_statusEffectLightning = "Lightning".GetStableHashCode();
    public readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public Character m_character;
    public ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.NameHash() == nameHash);
    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    // Looks the effect up in ObjectDB by its name hash.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = -1)
    {
        if (nameHash == 0) return null;
        StatusEffect existing = GetStatusEffect(nameHash);
        if (existing != null)
        {
            if (resetTime) existing.ResetTime();
            return existing;
        }
        StatusEffect prefab = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return prefab == null ? null : AddStatusEffect(prefab, resetTime, itemLevel, skillLevel);
    }

    /// <summary>
    /// itemLevel and skillLevel are not used; the game hands them to the new effect's level setup,
    /// which SE_Shield uses to grow its pool and time.
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime) existing.ResetTime();
            return existing;
        }
        StatusEffect se = statusEffect.Clone();
        se.Setup(m_character);
        m_statusEffects.Add(se);
        return se;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect se = GetStatusEffect(nameHash);
        if (se == null) return false;
        se.Stop();
        m_statusEffects.Remove(se);
        return true;
    }

    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.UpdateStatusEffect(dt);
            if (se.IsDone()) RemoveStatusEffect(se.NameHash(), true);
        }
    }

    public void OnDamaged(HitData hit, Character attacker)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray()) se.OnDamaged(hit, attacker);
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public string m_tooltip = "";
    public float m_cooldown;
    public string m_activationAnimation = "gpower";
    public float m_ttl;
    public Character m_character;
    public float m_time;

    public int NameHash() => name.GetStableHashCode();
    public StatusEffect Clone()
    {
        StatusEffect copy = Object.Instantiate(this);
        copy.name = name;
        return copy;
    }
    public virtual void Setup(Character character) { m_character = character; m_time = 0f; }
    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;
    public virtual void Stop() { }
    public virtual void ResetTime() => m_time = 0f;
    public virtual void OnDamaged(HitData hit, Character attacker) { }
}

public class SE_Stats : StatusEffect
{
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public Skills.SkillType m_skillLevel;
    public float m_skillLevelModifier;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public float m_addMaxCarryWeight;
    public float m_speedModifier;
    public Vector3 m_jumpModifier;
    public float m_maxMaxFallSpeed;
    public float m_fallDamageModifier;
    public float m_blockStaminaUseModifier;
}

public class SE_Shield : StatusEffect
{
    public float m_absorbDamage = 100f;
    public float m_absorbDamageWorldLevel = 100f;
    public Skills.SkillType m_levelUpSkillOnBreak = Skills.SkillType.BloodMagic;
    public int m_ttlPerItemLevel;
    public float m_absorbDamagePerSkillLevel;
    public EffectList m_hitEffects = new EffectList();
    public float m_totalAbsorbDamage;
    public float m_damage;

    public override void Setup(Character character)
    {
        base.Setup(character);
        // The pool is m_absorbDamage alone: m_absorbDamagePerSkillLevel, m_ttlPerItemLevel and
        // m_absorbDamageWorldLevel are never read here, though the game adds them to the shield's
        // pool and time.
        m_totalAbsorbDamage = m_absorbDamage;
        m_damage = 0f;
    }

    // Absorbs the hit until the pool is spent, then the shield is done.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDamaged(HitData hit, Character attacker)
    {
        m_damage += hit.GetTotalDamage();
        hit.ApplyModifier(0f);
    }

    public override bool IsDone() => m_damage > m_totalAbsorbDamage || base.IsDone();
}

[System.Serializable]
public class Attack
{
    public string m_attackAnimation = "";
    public bool m_bowDraw;
    public bool m_consumeItem;
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackOffset;
    public string m_attackOriginJoint = "";
    public bool m_useCharacterFacing;
    public float m_damageMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public GameObject m_spawnOnTrigger;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
    public float m_projectileAccuracy = 10f;
    public float m_projectileAccuracyMin = 20f;
    public int m_projectiles = 1;
    public int m_projectileBursts = 1;
    public float m_burstInterval;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_hitTerrainEffect = new EffectList();
    public EffectList m_startEffect = new EffectList();
    public EffectList m_triggerEffect = new EffectList();
    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammoItem;
    public bool m_attackDone;
    public bool m_projectileAttackStarted;
    public int m_projectileBurstsFired;
    public float m_projectileFireTimer = -1f;

    public Attack Clone() => (Attack)MemberwiseClone();
    public bool IsDone() => m_attackDone;

    // The stand-in has no animation: the attack triggers as soon as it starts.
    public bool Start(Humanoid character, ItemDrop.ItemData weapon)
    {
        m_character = character;
        m_weapon = weapon;
        // Only missing ammo refuses the attack here; the game's Attack.Start also checks and
        // spends stamina and eitr, which this stub never does.
        if (!HaveAmmo(character, weapon)) return false;
        EquipAmmoItem(character, weapon);
        m_startEffect.Create(character.transform.position, character.transform.rotation, character.transform);
        OnAttackTrigger();
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool HaveAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return true;
        return character.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType) != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool EquipAmmoItem(Humanoid character, ItemDrop.ItemData weapon)
    {
        if (string.IsNullOrEmpty(weapon.m_shared.m_ammoType)) return true;
        ItemDrop.ItemData ammo = character.GetInventory().GetAmmoItem(weapon.m_shared.m_ammoType);
        return ammo != null && (ammo.m_equipped || character.EquipItem(ammo));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        m_triggerEffect.Create(m_character.transform.position, m_character.transform.rotation, m_character.transform);
        if (m_spawnOnTrigger != null)
        {
            GameObject go = Object.Instantiate(m_spawnOnTrigger, m_character.transform.position, m_character.transform.rotation);
            go.GetComponent<IProjectile>()?.Setup(m_character, Vector3.zero, -1f, CreateHit(), m_weapon, m_ammoItem);
        }
        if (m_attackProjectile != null)
        {
            m_projectileAttackStarted = true;
            // The first burst goes at once; later ones follow in Update.
            Update(0f);
            return;
        }
        if (m_spawnOnTrigger == null) DoMeleeAttack();
        m_attackDone = true;
    }

    // As the game's attack update: one burst each m_burstInterval (a patch may change the timer) until all are out or
    // the attack stops; a burst counts after it is fired, also when a patch skips it. The holder's FixedUpdate calls this.
    public void Update(float dt)
    {
        if (m_attackDone || !m_projectileAttackStarted) return;
        m_projectileFireTimer -= dt;
        if (m_projectileFireTimer <= 0f && m_projectileBurstsFired < m_projectileBursts)
        {
            m_projectileFireTimer = m_burstInterval;
            FireProjectileBurst();
            m_projectileBurstsFired++;
        }
        if (m_projectileBurstsFired >= m_projectileBursts) m_attackDone = true;
    }

    // A melee swing: one hit on each destructible whose collider lies within the attack's range in front of the character.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoMeleeAttack()
    {
        Transform t = m_character.transform;
        Vector3 origin = t.position + Vector3.up * m_attackHeight;
        HashSet<GameObject> struck = new HashSet<GameObject>();
        foreach (Collider c in Physics.OverlapSphere(origin, m_attackRange))
        {
            Vector3 point = c.ClosestPoint(origin);
            GameObject go = Projectile.FindHitObject(c);
            IDestructible target = go ? go.GetComponent<IDestructible>() : null;
            // Unlike the game's melee attack, which sweeps casts over an attack angle, a target
            // counts as in front whenever its closest point has a dot product with forward of at
            // least 0: a point straight to the side (dot 0) is struck, one slightly behind is not;
            // struck.Add keeps it to one hit per object even when it has several colliders.
            if (target == null || c.transform.IsChildOf(t) || Vector3.Dot(point - origin, t.forward) < 0f || !struck.Add(go)) continue;
            HitData hit = CreateHit();
            hit.m_point = point;
            hit.m_dir = t.forward;
            hit.m_hitCollider = c;
            target.Damage(hit);
            m_hitEffect.Create(point, Quaternion.identity);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FireProjectileBurst()
    {
        if (m_attackProjectile == null) return;
        Transform t = m_character.transform;
        Vector3 origin = t.position + Vector3.up * m_attackHeight + t.forward * m_attackOffset;
        for (int i = 0; i < m_projectiles; i++)
        {
            GameObject go = Object.Instantiate(m_attackProjectile, origin, t.rotation);
            go.GetComponent<IProjectile>()?.Setup(m_character, t.forward * m_projectileVel, -1f, CreateHit(), m_weapon, m_ammoItem);
        }
    }

    public HitData CreateHit()
    {
        HitData hit = new HitData();
        if (m_weapon != null)
        {
            hit.m_damage = m_weapon.GetDamage();
            hit.m_toolTier = (short)m_weapon.m_shared.m_toolTier;
            hit.m_skill = m_weapon.m_shared.m_skillType;
            hit.m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier;
            hit.m_backstabBonus = m_weapon.m_shared.m_backstabBonus;
            hit.m_statusEffectHash = m_weapon.m_shared.m_attackStatusEffect ? m_weapon.m_shared.m_attackStatusEffect.NameHash() : 0;
        }
        hit.m_damage.Modify(m_damageMultiplier);
        hit.m_staggerMultiplier = m_staggerMultiplier;
        hit.m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
        hit.SetAttacker(m_character);
        return hit;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Stop() => m_attackDone = true;
}

public interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
}

public class Projectile : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_aoe;
    public bool m_dodgeable;
    public bool m_blockable;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public string m_statusEffect = "";
    public float m_healthReturn;
    public float m_ttl = 4f;
    public float m_gravity;
    public bool m_doOwnerRaytest;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_hitWaterEffects = new EffectList();
    public GameObject m_spawnOnHit;
    public float m_spawnOnHitChance = 1f;
    public int m_spawnCount = 1;
    public List<GameObject> m_randomSpawnOnHit = new List<GameObject>();
    public bool m_spawnOnTerrain = true;
    public bool m_groundHitOnly;
    public bool m_spawnOnCharacters = true;
    public bool m_spawnOnWearNTear = true;
    public Vector3 m_spawnOffset = Vector3.zero;
    public bool m_copyProjectileRotation = true;
    public bool m_spawnRandomRotation;
    public bool m_spawnFacingRotation;
    public bool m_onlySpawnedProjectilesDealDamage;
    public Character m_owner;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammo;
    public Vector3 m_vel = Vector3.zero;
    public float m_skillRaiseAmount;
    public Skills.SkillType m_skill;
    public short m_toolTier;
    public int m_statusEffectHash;
    public bool m_didHit;
    public HitData m_originalHitData;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_weapon = item;
        m_ammo = ammo;
        m_originalHitData = hitData;
        if (hitData != null)
        {
            m_damage = hitData.m_damage;
            m_attackForce = hitData.m_pushForce;
            m_backstabBonus = hitData.m_backstabBonus;
            m_skill = hitData.m_skill;
            m_toolTier = hitData.m_toolTier;
            m_statusEffectHash = hitData.m_statusEffectHash;
        }
        if (m_statusEffectHash == 0 && !string.IsNullOrEmpty(m_statusEffect)) m_statusEffectHash = m_statusEffect.GetStableHashCode();
    }

    public Vector3 GetVelocity() => m_vel;

    // Flies straight under gravity; hits the first collider its step crosses.
    public void FixedUpdate()
    {
        if (m_didHit) return;
        float dt = Time.fixedDeltaTime;
        Vector3 pos = transform.position;
        m_vel += Vector3.down * (m_gravity * dt);
        Vector3 step = m_vel * dt;
        if (step.magnitude > 0f && Physics.Raycast(pos, step.normalized, out RaycastHit rh, step.magnitude) && rh.collider != null
            && !(m_owner != null && rh.collider.transform.IsChildOf(m_owner.transform)))
            OnHit(rh.collider, rh.point, false, rh.normal);
        else
            transform.position = pos + step;
        m_ttl -= dt;
        if (m_ttl <= 0f && !m_didHit) Object.Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        if (m_didHit) return;
        m_didHit = true;
        GameObject hitObject = collider ? FindHitObject(collider) : null;
        IDestructible destructible = hitObject ? hitObject.GetComponent<IDestructible>() : null;
        if (destructible != null && IsValidTarget(destructible))
        {
            HitData hit = new HitData
            {
                m_damage = m_damage, m_pushForce = m_attackForce, m_backstabBonus = m_backstabBonus, m_point = hitPoint,
                m_dir = m_vel.normalized, m_hitCollider = collider, m_skill = m_skill, m_toolTier = m_toolTier,
                m_statusEffectHash = m_statusEffectHash, m_ranged = true, m_hitType = HitData.HitType.PlayerHit
            };
            hit.SetAttacker(m_owner);
            destructible.Damage(hit);
        }
        (water ? m_hitWaterEffects : m_hitEffects).Create(hitPoint, Quaternion.identity);
        SpawnOnHit(hitObject, collider, normal);
        Object.Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsValidTarget(IDestructible destr)
    {
        Character c = destr as Character;
        return c == null || (c != m_owner && (m_owner == null || BaseAI.IsEnemy(m_owner, c) || !c.IsPlayer()));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnOnHit(GameObject go, Collider collider, Vector3 normal)
    {
        // Nothing where the flags forbid it: off the ground (a heightmap), or on a character.
        if ((m_groundHitOnly && (go == null || !go.GetComponent<Heightmap>())) || (!m_spawnOnCharacters && go && go.GetComponent<Character>())) return;
        GameObject prefab = m_spawnOnHit;
        if (prefab == null && m_randomSpawnOnHit != null && m_randomSpawnOnHit.Count > 0) prefab = m_randomSpawnOnHit[Random.Range(0, m_randomSpawnOnHit.Count)];
        if (prefab == null || Random.value > m_spawnOnHitChance) return;
        for (int i = 0; i < m_spawnCount; i++)
        {
            GameObject spawned = Object.Instantiate(prefab, transform.position + m_spawnOffset, m_copyProjectileRotation ? transform.rotation : Quaternion.identity);
            spawned.GetComponent<IProjectile>()?.Setup(m_owner, m_vel, -1f, m_originalHitData, m_weapon, m_ammo);
        }
    }

    public static GameObject FindHitObject(Collider collider)
    {
        if (collider == null) return null;
        IDestructible destr = collider.gameObject.GetComponentInParent<IDestructible>();
        return destr is Component c ? c.gameObject : collider.gameObject;
    }
}

public class Aoe : MonoBehaviour, IProjectile
{
    public string m_name = "";
    public bool m_useAttackSettings = true;
    public HitData.DamageTypes m_damage;
    public bool m_dodgeable;
    public bool m_blockable;
    public int m_toolTier;
    public float m_attackForce;
    public float m_backstabBonus = 4f;
    public string m_statusEffect = "";
    public bool m_hitOwner;
    public bool m_hitFriendly = true;
    public bool m_hitEnemy = true;
    public bool m_hitCharacters = true;
    public bool m_hitProps = true;
    public float m_radius = 4f;
    public float m_ttl = 4f;
    public float m_hitInterval = 1f;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_initiateEffect = new EffectList();
    public Character m_owner;
    public ItemDrop.ItemData m_itemData;
    public Skills.SkillType m_skill;
    public float m_hitTimer;
    public bool m_initRun = true;
    public readonly List<GameObject> m_hitList = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_itemData = item;
        if (hitData != null && m_useAttackSettings)
        {
            m_damage = hitData.m_damage;
            m_attackForce = hitData.m_pushForce;
            m_skill = hitData.m_skill;
        }
    }

    public void FixedUpdate() => CustomFixedUpdate(Time.fixedDeltaTime);

    // Hits everything in the radius once when it first runs, then every hit interval until its time is up.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (m_initRun) { m_initRun = false; m_initiateEffect.Create(transform.position, transform.rotation); CheckHits(); }
        if (m_hitInterval > 0f && (m_hitTimer += fixedDeltaTime) > m_hitInterval) { m_hitTimer = 0f; m_hitList.Clear(); CheckHits(); }
        if (m_ttl > 0f && (m_ttl -= fixedDeltaTime) <= 0f) Object.Destroy(gameObject);
    }

    public void CheckHits()
    {
        foreach (Collider c in Physics.OverlapSphere(transform.position, m_radius)) OnHit(c, c.ClosestPoint(transform.position));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ShouldHit(Collider collider)
    {
        GameObject go = Projectile.FindHitObject(collider);
        if (go == null || m_hitList.Contains(go)) return false;
        Character c = go.GetComponent<Character>();
        if (c != null) return m_hitCharacters && (m_hitOwner || c != m_owner) && (m_owner == null || (BaseAI.IsEnemy(m_owner, c) ? m_hitEnemy : m_hitFriendly));
        return m_hitProps;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnHit(Collider collider, Vector3 hitPoint)
    {
        if (!ShouldHit(collider)) return false;
        GameObject go = Projectile.FindHitObject(collider);
        m_hitList.Add(go);
        IDestructible destructible = go.GetComponent<IDestructible>();
        if (destructible == null) return false;
        HitData hit = new HitData
        {
            m_damage = m_damage, m_pushForce = m_attackForce, m_backstabBonus = m_backstabBonus, m_point = hitPoint,
            m_dir = (hitPoint - transform.position).normalized, m_hitCollider = collider, m_toolTier = (short)m_toolTier, m_skill = m_skill,
            m_statusEffectHash = string.IsNullOrEmpty(m_statusEffect) ? 0 : m_statusEffect.GetStableHashCode(), m_hitType = HitData.HitType.PlayerHit
        };
        hit.SetAttacker(m_owner);
        destructible.Damage(hit);
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        return true;
    }
}

[System.Serializable]
public class EffectList
{
    [System.Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_scale;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public bool HasEffects() => m_effectPrefabs != null && m_effectPrefabs.Length > 0;

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID ownerID = default(ZDOID))
    {
        List<GameObject> created = new List<GameObject>();
        foreach (EffectData data in m_effectPrefabs ?? new EffectData[0])
        {
            if (data == null || !data.m_enabled || data.m_prefab == null || (data.m_variant >= 0 && variant >= 0 && data.m_variant != variant)) continue;
            GameObject go = Object.Instantiate(data.m_prefab, basePos, baseRot);
            if (data.m_attach && baseParent != null) go.transform.SetParent(baseParent, true);
            if (data.m_scale) go.transform.localScale *= scale;
            created.Add(go);
        }
        return created.ToArray();
    }
}

public class EffectArea : MonoBehaviour
{
    [System.Flags]
    public enum Type { None = 0, Heat = 1, Fire = 2, PlayerBase = 4, Burning = 8, Teleport = 16, NoMonsters = 32, WarmCozyArea = 64, PrivateProperty = 128 }

    public Type m_type;
    public string m_statusEffect = "";
    public static readonly List<EffectArea> s_allAreas = new List<EffectArea>();

    public void Awake() => s_allAreas.Add(this);
    public void OnDestroy() => s_allAreas.Remove(this);

    /// <summary>
    /// Unlike the game, which finds area colliders with a physics overlap, the stub compares the
    /// distance to each area's centre, padded by 1: with radius 0 a point 0.8 away is inside and
    /// one 1.2 away is not; the first matching area in s_allAreas is returned.
    /// </summary>
    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f) =>
        s_allAreas.Find(a => (a.m_type & type) != 0 && Vector3.Distance(a.transform.position, p) <= radius + 1f);
}

public class Trap : MonoBehaviour
{
    public bool m_triggeredByPlayers = true;
    public Aoe m_aoe;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => m_aoe = GetComponentInChildren<Aoe>(true);
}

public class Turret : MonoBehaviour
{
    [System.Serializable]
    public class AmmoType
    {
        public ItemDrop m_ammo;
    }

    public string m_name = "Turret";
    public int m_maxAmmo;
    public string m_ammoType = "$ammo_turretbolt";
    public List<AmmoType> m_allowedAmmo = new List<AmmoType>();
    public EffectList m_shootEffect = new EffectList();
    public EffectList m_addAmmoEffect = new EffectList();
    public float m_viewDistance = 30f;
    public ZNetView m_nview;
    public Character m_target;

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void Update()
    {
        UpdateTarget(Time.deltaTime);
        UpdateAttack(Time.deltaTime);
    }

    // The nearest living character within the view distance is the target.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTarget(float dt)
    {
        // Any living character counts, players and the turret's allies included, with none of the
        // enemy checks the game's turret makes; as d must be strictly below best, a character
        // exactly at m_viewDistance is not chosen.
        m_target = null;
        float best = m_viewDistance;
        foreach (Character c in Character.GetAllCharacters())
        {
            float d = Vector3.Distance(c.transform.position, transform.position);
            if (d < best && !c.IsDead()) { m_target = c; best = d; }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAttack(float dt) { }

    public int GetAmmo() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt(ZDOVars.s_ammo) : 0;
    public string GetAmmoType() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_ammoType) : "";
}

[System.Serializable]
public class DropTable
{
    [System.Serializable]
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
    }

    /// <summary>
    /// Only the list of drops is kept; the game's DropTable also has drop counts, a drop chance and
    /// the methods that roll the drops, none of which exist here.
    /// </summary>
    public List<DropData> m_drops = new List<DropData>();
}
