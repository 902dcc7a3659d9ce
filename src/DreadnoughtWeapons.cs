/*
 * Turns the pilot's button presses into weapon fire for a piloted mech. Input() stores the
 * presses, and each Update counts down cooldowns and heat, drops the input when there is no local
 * pilot or the mech is hooked, reads the 1–5 keys, and calls the firing routine for the selected
 * weapon. The firing routines take ammo through FindItem, build damage from BaseHit, and spawn
 * projectiles through Launch, aimed by AimFrom at whatever the camera ray hits. Punch and Slam
 * spawn no projectile; they deal area damage through Strike. Resolve must succeed before anything
 * fires, and the status line is rebuilt at most five times a second from the same counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using static Corvette.CorvettePlugin;

namespace Corvette {
  /// <summary>The mech's arsenal — five weapons, 1–5 to switch.
  /// [1] cannon: hold attack to fire; watch the heat bar.
  /// [2] melta: a shell fed with grenades. [3] attack punches, hold or block slams.
  /// [4] flamer: a continuous stream of fire fed with tar or resin. [5] rack: one click fires a four-shell
  /// salvo for one grenade, then reloads.
  /// Projectiles leave from the muzzles and head where the camera looks; weapon input is locked while hooked.
  /// Projectiles reuse the game's own prefabs and staffs.</summary>
  public class DreadnoughtWeapons : MonoBehaviour {
    /// <summary>
    /// Both the melta and the rack use up items whose shared name equals this token; IsGrenade is
    /// the only check made.
    /// </summary>
    public const string GrenadeToken = "$item_oblefen_thermite_grenade";
    private Dreadnought m_mech;
    private ZNetView m_nview;
    private Player m_pilot;
    private ItemDrop.ItemData m_fireStaff; // source of the bolter's and flamer's shared HitData
    private ItemDrop.ItemData m_bombStaff; // source of the melta's and rack's HitData
    private GameObject m_boltPrefab;       // bolter round (own OBLEFEN_BolterShell, staff fireball fallback)
    private GameObject m_shellPrefab;      // cannon / melta / rack shell (own OBLEFEN_CannonShell, clusterbomb fallback)
    private GameObject m_flamePrefab;      // flamer's flame (own OBLEFEN_DreadFlame, bolt fallback)
    public enum Weapon { Cannon, Melta, Fist, Flamer, Missiles }
    // Status line built by cloning the game's own item-hover text (same font, size, shadow), none of its
    // handlers, just text poked on a timer. Ammo and cooldowns, never magicka.
    private TextMeshProUGUI m_hud;
    private float m_hudTimer;
    private float m_lastMessage;
    public Weapon Selected = Weapon.Cannon;
    /// <summary>
    /// Heat rises by frame time while the trigger is held, and cools only once the shot timer has
    /// run out. The overheated flag stays set until heat is back to zero, not just below the limit.
    /// </summary>
    private float m_cannonHeat, m_cannonTimer; private bool m_cannonOverheated;
    private float m_flamerHeat, m_flamerTimer; private bool m_flamerOverheated;
    /// <summary>
    /// These count down every frame, even with no pilot, and can go negative. A weapon is ready
    /// when its value is at or below zero.
    /// </summary>
    private float m_meltaCooldown, m_fistCooldown, m_slamCooldown, m_missileCooldown;
    /// <summary>
    /// Time.time before which the hooked lock message is not shown again.
    /// </summary>
    private float m_lockMsg;
    // Input latched by Input() and consumed in Update.
    private bool m_attack, m_attackHold, m_secondary, m_block, m_blockHold;

    /// <summary>
    /// Fetched once; Update does nothing if either component is missing or the ZNetView is invalid.
    /// </summary>
    private void Awake() {
      m_mech = GetComponent<Dreadnought>();
      m_nview = GetComponent<ZNetView>();
    }

    // Projectiles leave from the muzzles, but they head where the camera is looking.
    private static int s_aimMask;
    /// <summary>
    /// Static and shared by every instance. RaycastNonAlloc drops any hits beyond 24.
    /// </summary>
    private const int MaxAimHits = 24;
    private static readonly RaycastHit[] s_aimHits = new RaycastHit[MaxAimHits]; // allocation-free
    // The mech's own colliders and the pilot are skipped.
    private Vector3 AimPoint(Vector3 muzzle, float range) {
      // Built lazily on first use. It includes character layers, so the aim snaps onto creatures
      // as well as terrain and pieces.
      if (s_aimMask == 0) s_aimMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid",
        "terrain", "character", "character_net", "vehicle", "item");
      // Without a game camera, the mech's own transform supplies the ray.
      Transform cam = GameCamera.instance ? GameCamera.instance.transform : transform;
      Vector3 from = cam.position, fwd = cam.forward;
      // The range counts from the muzzle: the camera's distance to it is added to the cast.
      range += Vector3.Distance(from, muzzle);
      // RaycastNonAlloc does not sort its results, so the loop below keeps the nearest valid hit
      // itself.
      int hits = Physics.RaycastNonAlloc(from, fwd, s_aimHits, range, s_aimMask, QueryTriggerInteraction.Ignore);
      float best = float.MaxValue;
      for (int i = 0; i < hits; i++) {
        Collider c = s_aimHits[i].collider;
        if (!c || c.transform.IsChildOf(transform)) continue;
        if (m_pilot && c.transform.IsChildOf(m_pilot.transform)) continue;
        if (s_aimHits[i].distance < best) best = s_aimHits[i].distance;
      }
      // With no valid hit, the aim point is the far end of the extended ray.
      return from + fwd * (best < float.MaxValue ? best : range);
    }
    /// Muzzle-bound bolt: straight at the pilot's aim point.
    private Vector3 AimFrom(Vector3 muzzle, float range) {
      Vector3 delta = AimPoint(muzzle, range) - muzzle;
      // If the aim point is within 0.1 m of the muzzle (squared length 0.01), normalizing would be
      // unstable, so the mech's own aim direction is used instead.
      return delta.sqrMagnitude > 0.01f ? delta.normalized : m_mech.AimDirection();
    }
    /// <summary>
    /// Cached statically from the turret piece's shoot effect on first use. If the scene or the
    /// turret is missing at that moment, an empty EffectList is cached and looked up again no more.
    /// </summary>
    private static EffectList s_shootFx;
    private int m_cannonShots, m_flamerShots;
    private static void ShootFx(Vector3 pos, Vector3 dir) {
      if (s_shootFx == null) {
        GameObject turret = ZNetScene.instance ? ZNetScene.instance.GetPrefab("piece_turret") : null;
        Turret prefab = turret ? turret.GetComponent<Turret>() : null;
        s_shootFx = prefab != null ? prefab.m_shootEffect : new EffectList();
      }
      // LookRotation needs a non-zero vector, so a near-zero direction becomes world forward.
      s_shootFx.Create(pos, Quaternion.LookRotation(dir.sqrMagnitude > 1e-3f ? dir : Vector3.forward));
    }

    private static EffectList s_meltaFx;
    /// <summary>
    /// Cached on first call from the fire staff's attack: the trigger effect if it has any effects,
    /// else the start effect, else an empty list. It reads m_fireStaff, which Resolve fills before
    /// any weapon fires.
    /// </summary>
    private void MeltaFx(Vector3 pos, Vector3 dir) {
      if (s_meltaFx == null) {
        Attack a = m_fireStaff != null && m_fireStaff.m_shared != null ? m_fireStaff.m_shared.m_attack : null;
        s_meltaFx = a != null && a.m_triggerEffect != null && a.m_triggerEffect.HasEffects() ? a.m_triggerEffect
                  : a != null && a.m_startEffect != null ? a.m_startEffect : new EffectList();
      }
      s_meltaFx.Create(pos, Quaternion.LookRotation(dir.sqrMagnitude > 1e-3f ? dir : Vector3.forward));
    }

    /// <summary>
    /// The lookups run only while m_fireStaff is null, so if the fire staff prefab is missing they
    /// repeat every frame. It returns true only when the bolt and shell prefabs both exist. The
    /// flame prefab falls back to the bolt, so it is also non-null whenever this returns true.
    /// </summary>
    private bool Resolve() {
      if (m_fireStaff == null) {
        GameObject f = PrefabManager.Instance.GetPrefab("StaffFireball");
        ItemDrop fd = f ? f.GetComponent<ItemDrop>() : null;
        m_fireStaff = fd != null ? fd.m_itemData : null;
        GameObject g = PrefabManager.Instance.GetPrefab("StaffClusterbomb");
        ItemDrop gd = g ? g.GetComponent<ItemDrop>() : null;
        m_bombStaff = gd != null ? gd.m_itemData : null;
        // Own round prefabs first, the staffs' projectiles as fallback.
        m_boltPrefab = PrefabManager.Instance.GetPrefab("OBLEFEN_BolterShell") ?? (m_fireStaff != null ? m_fireStaff.m_shared.m_attack.m_attackProjectile : null);
        m_shellPrefab = PrefabManager.Instance.GetPrefab("OBLEFEN_CannonShell") ?? (m_bombStaff != null ? m_bombStaff.m_shared.m_attack.m_attackProjectile : null);
        // The flamer's own fire projectile if registered, else the bolt
        m_flamePrefab = PrefabManager.Instance.GetPrefab("OBLEFEN_DreadFlame") ?? m_boltPrefab;
      }
      return m_boltPrefab != null && m_shellPrefab != null;
    }

    public void Input(bool attack, bool attackHold, bool secondary, bool block, bool blockHold) {
      // Presses are OR-ed, so a press that arrives between two Updates survives until Update
      // clears it. Hold flags are overwritten with the current state.
      m_attack |= attack; m_attackHold = attackHold; m_secondary |= secondary; m_block |= block; m_blockHold = blockHold;
    }

    private static bool InputBlocked() {
      // && binds tighter than ||, so the chat check applies only when a Chat instance exists.
      return Chat.instance != null && Chat.instance.HasFocus() || Console.IsVisible() || TextInput.IsVisible()
          || Menu.IsVisible() || InventoryGui.IsVisible() || Minimap.IsOpen();
    }

    private void Update() {
      if (m_mech == null || m_nview == null || !m_nview.IsValid()) return;
      float dt = Time.deltaTime;
      // The timers run down before the piloting check, so cooldowns and heat keep recovering after
      // the pilot leaves.
      m_meltaCooldown -= dt; m_fistCooldown -= dt; m_slamCooldown -= dt; m_missileCooldown -= dt;
      m_cannonTimer -= dt; m_flamerTimer -= dt;
      if (m_cannonTimer <= 0f) {
        // Heat falls at Seconds/Cooldown per second, so a full bar of Seconds drains in Cooldown
        // seconds. Example: Seconds 5 and Cooldown 10 drop 0.5 per second and empty a full bar in
        // 10 s.
        m_cannonHeat = Mathf.Max(0, m_cannonHeat - dt * DreadCannonSeconds.Value / DreadCannonCooldown.Value);
        if (m_cannonHeat <= 0f) m_cannonOverheated = false;
      }
      if (m_flamerTimer <= 0f) {
        m_flamerHeat = Mathf.Max(0, m_flamerHeat - dt * DreadFlamerSeconds.Value / DreadFlamerCooldown.Value);
        if (m_flamerHeat <= 0f) m_flamerOverheated = false;
      }
      Player player = Player.m_localPlayer;
      if (!player || !m_mech.LocalPiloting) {
        // Leaving the seat clears the latched presses and hides the status line; hold flags keep
        // their last value until Input writes them again.
        m_pilot = null; m_attack = m_secondary = m_block = false; HideHud();
        return;
      }
      m_pilot = player;
      Watchdog.Crumb("dread.weapons");
      // Until Resolve succeeds, nothing fires and the status line is not refreshed.
      if (!Resolve()) return;
      if (m_mech.Hooked) { // the stick belongs to the hook while you're riding
        if (m_attack || m_secondary || m_block) {
          if (Time.time > m_lockMsg) { m_lockMsg = Time.time + 2f; Say("$oblefen_dread_hooked_locked"); }
        }
        m_attack = m_secondary = m_block = false;
        m_attackHold = m_blockHold = false; // consumed too — a block held through a ride must not fire a slam on landing
        UpdateHud(dt);
        return;
      }
      if (!InputBlocked()) {
        if (ZInput.GetKeyDown(KeyCode.Alpha1, true)) { Selected = Weapon.Cannon; Say("$oblefen_dread_cannon"); }
        if (ZInput.GetKeyDown(KeyCode.Alpha2, true)) { Selected = Weapon.Melta; Say("$oblefen_dread_melta"); }
        if (ZInput.GetKeyDown(KeyCode.Alpha3, true)) { Selected = Weapon.Fist; Say("$oblefen_dread_fist"); }
        if (ZInput.GetKeyDown(KeyCode.Alpha4, true)) { Selected = Weapon.Flamer; Say("$oblefen_dread_flamer"); }
        if (ZInput.GetKeyDown(KeyCode.Alpha5, true)) { Selected = Weapon.Missiles; Say("$oblefen_dread_rack"); }
        // Block and secondary presses are merged into one secondary action; only the fist uses it.
        bool atk = m_attack, hold = m_attackHold, sec = m_block || m_secondary;
        switch (Selected) {
          case Weapon.Cannon:
            // Hold attack: fire at the configured rate until overheated
            if ((atk || hold) && !m_cannonOverheated) {
              // The interval is 60/RPM with RPM clamped to at least 30. Example: 600 RPM gives 0.1
              // s; any lower setting caps at 2 s. If FireCannon finds no ammo, the timer is not
              // set and the shot is retried next frame.
              if (m_cannonTimer <= 0f && FireCannon()) m_cannonTimer = 60f / Mathf.Max(30f, DreadCannonRpm.Value);
              // Heat builds per frame the trigger is held, not per shot fired, so holding with no
              // ammo still heats the barrel.
              m_cannonHeat += dt;
              if (m_cannonHeat >= DreadCannonSeconds.Value) { m_cannonOverheated = true; Say("$oblefen_dread_overheat"); }
            }
            break;
          case Weapon.Melta:
            // The cooldown starts only if a shell actually left, so an empty grenade check costs
            // nothing.
            if (atk && m_meltaCooldown <= 0f && FireMelta()) m_meltaCooldown = DreadMeltaCooldown.Value;
            break;
          case Weapon.Fist:
            if (Airborne) {              // tucked away while flying
              if (atk || sec) Say("$oblefen_dread_nofist");
              // Flying cancels any pending fist press, so a press started on the ground cannot
              // finish as a punch in the air.
              m_fistHold = -1f;
              break;
            }
            // atk is a press edge, so this records when the current press began.
            if (atk) m_fistHold = Time.time;
            // A hold of 0.6 s turns into a slam. The pending press is cleared even if the slam is
            // on cooldown, so it does not become a punch on release.
            if (hold && m_fistHold >= 0f && Time.time - m_fistHold >= 0.6f) { // held attack → slam
              if (m_slamCooldown <= 0f) { Slam(); m_slamCooldown = DreadSlamCooldown.Value; }
              m_fistHold = -1f;
            } else if (!hold && m_fistHold >= 0f) { // released before the hold time → punch
              if (m_fistCooldown <= 0f) { Punch(); m_fistCooldown = DreadFistCooldown.Value; }
              m_fistHold = -1f;
            }
            // Block or secondary slams at once, regardless of any pending attack press.
            if (sec && m_slamCooldown <= 0f) { Slam(); m_slamCooldown = DreadSlamCooldown.Value; } // block/RMB
            break;
          case Weapon.Flamer:
            // Because && short-circuits, an overheated flamer does not call FlamerFuel and burns
            // no tank time.
            if ((hold || atk) && !m_flamerOverheated && FlamerFuel(dt)) {
              // Shots are 0.1 s apart, ten per second. The launch sound plays on shots 0, 5, 10
              // and so on.
              if (m_flamerTimer <= 0f) { FireFlame(); m_flamerTimer = 0.1f; if ((m_flamerShots++ % 5) == 0) Sfx.Play("sfx_firestaff_launch", m_mech.Muzzle("MuzzleFlamer", out _)); }
              m_flamerHeat += dt;
              if (m_flamerHeat >= DreadFlamerSeconds.Value) { m_flamerOverheated = true; Say("$oblefen_dread_overheat"); }
            }
            break;
          case Weapon.Missiles:
            if (atk) FireMissiles();
            break;
        }
      }
      // Press flags are cleared every frame, even while a menu or chat blocks input, so presses
      // made there are dropped.
      m_attack = m_secondary = m_block = false;
      UpdateHud(dt);
    }

    // ---- ammo: the cockpit box, then the pilot ----
    private Container m_cargo;
    private Inventory Cargo() {
      // Caches the first Container among the children, inactive ones included. Unity's null check
      // makes the cache retry while none is found.
      if (m_cargo == null) m_cargo = GetComponentInChildren<Container>(true);
      return m_cargo ? m_cargo.GetInventory() : null;
    }
    private ItemDrop.ItemData FindItem(Func<ItemDrop.ItemData, bool> pred, out Inventory owner) {
      // Search order: cockpit container, then pilot inventory, then one item pulled from the store
      // into the pilot's inventory. owner names the inventory that holds the returned item, so
      // callers remove it from the right place; on a null result owner may be null or the pilot's
      // inventory.
      owner = Cargo();
      if (owner != null) foreach (ItemDrop.ItemData item in owner.GetAllItems())
        if (item.m_stack > 0 && pred(item)) return item;
      owner = m_pilot != null ? m_pilot.GetInventory() : null;
      if (owner == null) return null;
      foreach (ItemDrop.ItemData item in owner.GetAllItems())
        if (item.m_stack > 0 && pred(item)) return item;
      // Still empty: pull one from the store into the pilot's inventory and look again.
      JumpPackUser.PullFromStore(m_pilot, pred, 1);
      foreach (ItemDrop.ItemData item in owner.GetAllItems())
        if (item.m_stack > 0 && pred(item)) return item;
      return null;
    }
    private static bool IsGrenade(ItemDrop.ItemData i) {
      return i != null && i.m_shared != null && i.m_shared.m_name == GrenadeToken;
    }
    // Tar first, resin as the fallback fuel
    private static bool IsTar(ItemDrop.ItemData i) { return i != null && i.m_shared != null && i.m_shared.m_name == "$item_tar"; }
    private static bool IsResin(ItemDrop.ItemData i) { return i != null && i.m_shared != null && i.m_shared.m_name == "$item_resin"; }
    /// <summary>
    /// Records which fuel filled the current tank; FireFlame uses it to scale damage.
    /// </summary>
    private bool m_flamerResin;
    private float m_flamerFuel; // seconds of the current tank left
    /// True while the tank has fuel; a fresh tank takes one tar, else one resin, from the cockpit box or the pilot.
    private bool FlamerFuel(float dt) {
      // A tank is refilled only once it is spent. Example: TarSeconds 30 gives 30 s of held fire
      // per tar, drained by dt only while firing. The value may dip below zero, and the next call
      // then loads a fresh item.
      if (m_flamerFuel <= 0f) {
        Inventory owner;
        ItemDrop.ItemData fuel = FindItem(IsTar, out owner);
        if (fuel != null) { owner.RemoveOneItem(fuel); m_flamerFuel = DreadFlamerTarSeconds.Value; m_flamerResin = false; }
        else {
          ItemDrop.ItemData resin = FindItem(IsResin, out owner);
          if (resin == null) { Say("$oblefen_dread_notar"); return false; }
          owner.RemoveOneItem(resin); m_flamerFuel = DreadFlamerResinSeconds.Value; m_flamerResin = true;
        }
      }
      m_flamerFuel -= dt;
      return true;
    }
    private int Count(Func<ItemDrop.ItemData, bool> pred) {
      // Sums stack sizes across the cockpit box and pilot, with no store pull, so the status line
      // can read lower than what FindItem could reach.
      int n = 0;
      Inventory cargo = Cargo();
      if (cargo != null) foreach (ItemDrop.ItemData item in cargo.GetAllItems()) if (pred(item)) n += item.m_stack;
      Inventory inv = m_pilot != null ? m_pilot.GetInventory() : null;
      if (inv != null) foreach (ItemDrop.ItemData item in inv.GetAllItems()) if (pred(item)) n += item.m_stack;
      return n;
    }
    private void Say(string token) {
      // One shared 0.7 s throttle covers every message, so a second message within that window is
      // dropped, not queued.
      if (Time.time - m_lastMessage < 0.7f || MessageHud.instance == null) return;
      m_lastMessage = Time.time;
      MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, Localization.instance.Localize(token));
    }

    /// HitData shell shared by everything this mech throws: toolTier 10, blockable, dodgeable, world-level stamped.
    private HitData BaseHit(ItemDrop.ItemData staff) {
      // Each firing routine adds its own damage, push and stagger on top of this; a missing staff
      // leaves the skill as ElementalMagic.
      return new HitData { m_toolTier = 10, m_hitType = HitData.HitType.Turret,
        m_itemWorldLevel = (byte)Game.m_worldLevel,
        m_skill = staff != null ? staff.m_shared.m_skillType : Skills.SkillType.ElementalMagic,
        m_blockable = true, m_dodgeable = true };
    }

    private GameObject Launch(GameObject prefab, Vector3 pos, Vector3 dir, float vel, HitData hit, ItemDrop.ItemData staff, bool melta) {
      // The shell component gets the mech's transform and the pilot. BaseDamage is set to the
      // hit's total damage only for melta shots; other rounds get 0.
      GameObject go = UnityEngine.Object.Instantiate(prefab, pos, Quaternion.LookRotation(dir));
      CorvetteShell sh = go.AddComponent<CorvetteShell>();
      sh.Ship = transform;
      sh.Gunner = m_pilot;
      sh.BaseDamage = melta ? hit.m_damage.GetTotalDamage() : 0f;
      sh.Skill = hit.m_skill;
      if (melta) go.AddComponent<MeltaShot>();
      // If the prefab has no IProjectile, the object spawns with no velocity or hit data.
      go.GetComponent<IProjectile>()?.Setup(m_pilot, dir * vel, 10f, hit, staff, null);
      return go;
    }
    private static Vector3 Spread(Vector3 dir, float degrees) {
      // The direction is tilted about its horizontal side axis, then turned about world up. Each
      // angle is drawn in ±degrees, so the cone is a square in angle space.
      Vector3 side = Vector3.Cross(dir, Vector3.up);
      dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-degrees, degrees), side) * dir;
      return Quaternion.AngleAxis(UnityEngine.Random.Range(-degrees, degrees), Vector3.up) * dir;
    }
    private bool FireCannon() {
      Inventory ammoBox;
      ItemDrop.ItemData ammo = FindItem(Bolter.IsAmmo, out ammoBox);
      if (ammo == null) { Say("$oblefen_dread_noammo"); return false; }
      ammoBox.RemoveOneItem(ammo);
      HitData hit = BaseHit(m_fireStaff);
      // Damage is the ammo item's damage plus 40 blunt and 40 fire times the percent setting.
      // Example: DreadCannonDamage 150 adds 60 blunt and 60 fire.
      hit.m_damage.Add(ammo.GetDamage());
      float scale = DreadCannonDamage.Value / 100f;
      hit.m_damage.m_blunt += 40f * scale;
      hit.m_damage.m_fire += 40f * scale;
      hit.m_pushForce = 40f; hit.m_staggerMultiplier = 2f;
      Vector3 pos = m_mech.Muzzle("MuzzleCannon", out Transform muzzle);
      // Flashes on shots 0, 2, 4 and so on, while the sound plays every round.
      if ((m_cannonShots++ & 1) == 0) ShootFx(pos, m_mech.AimDirection()); // muzzle flash every other round
      Sfx.Play("sfx_arbalest_fire", pos);
      // Spread is 3° while flying and 1.5° on the ground; the aim ray reaches 300 m past the
      // muzzle.
      Launch(m_boltPrefab, pos, Spread(AimFrom(pos, 300f), Airborne ? 3f : 1.5f), BolterVelocity.Value, hit, m_fireStaff, false);
      return true;
    }

    private bool FireMelta() {
      Inventory box;
      ItemDrop.ItemData orb = FindItem(IsGrenade, out box);
      if (orb == null) { Say("$oblefen_dread_nogrenade"); return false; }
      box.RemoveOneItem(orb);
      HitData hit = BaseHit(m_bombStaff);
      float total = DreadMeltaDamage.Value;
      // Example: total 200 gives 100 blunt, 100 fire, 100 pierce, and 200 each of pickaxe and
      // chop.
      hit.m_damage.m_blunt = total * 0.5f; hit.m_damage.m_fire = total * 0.5f; hit.m_damage.m_pierce = total * 0.5f;
      hit.m_damage.m_pickaxe = total; hit.m_damage.m_chop = total; // the grenade is explosive: structures take the brunt
      hit.m_pushForce = 120f; hit.m_staggerMultiplier = 4f;
      Vector3 pos = m_mech.Muzzle("MuzzleMelta", out _); Vector3 dir = AimFrom(pos, 100f);
      MeltaFx(pos, dir); Sfx.Play("sfx_catapult_shoot", pos);
      Launch(m_shellPrefab, pos, dir, DreadMeltaVelocity.Value, hit, m_bombStaff, true);
      return true;
    }

    private bool Airborne { get { return m_mech != null && m_mech.Flying; } }
    /// <summary>
    /// -1 means no fist press pending; otherwise it holds the Time.time the press began.
    /// </summary>
    private float m_fistHold = -1f;

    private void Punch() {
      // Hits a radius of 3.5× scale around the fist muzzle and also breaks destructibles. The push
      // direction is the mech's forward, not the camera's.
      Vector3 pos = m_mech.Muzzle("Fist", out _);
      Vector3 dir = transform.forward;
      ShockFx.Play(pos, 3f * m_mech.Scale); // the little burst at the fist
      Strike(pos, 3.5f * m_mech.Scale, DreadFistDamage.Value, 80f, 2f, dir, true);
    }
    private void Slam() {
      // Centred 3× scale ahead of the mech with radius 7× scale. Its stagger of 100 is far above
      // the punch's 2, and it damages characters only.
      Vector3 center = transform.position + transform.forward * (3f * m_mech.Scale);
      ShockFx.Play(center, 7f * m_mech.Scale);
      Strike(center, 7f * m_mech.Scale, DreadSlamDamage.Value, 60f, 100f, transform.forward, false);
    }
    // Area hit on non-player, untamed characters; with breakStuff also on unprotected destructibles
    private static readonly List<Character> s_strike = new List<Character>(); // strikes hit characters in range
    /// <summary>
    /// Characters get blunt damage only. Players, tamed and dead characters are skipped, so the
    /// pilot and allies' pets are never hit.
    /// </summary>
    private void Strike(Vector3 center, float radius, float damage, float push, float stagger, Vector3 dir, bool breakStuff) {
      // The static list is reused between calls, so it must be cleared before it is filled.
      s_strike.Clear();
      Character.GetCharactersInRange(center, radius, s_strike);
      foreach (Character ch in s_strike) {
        if (ch == null || ch.IsDead() || ch.IsPlayer() || ch.IsTamed()) continue;
        HitData h = new HitData();
        h.m_damage.m_blunt = damage;
        h.m_pushForce = push; h.m_staggerMultiplier = stagger;
        h.m_point = ch.GetCenterPoint();
        // Adding dir to the offset from the centre pushes targets outward with a bias along the
        // strike direction.
        h.m_dir = (ch.transform.position - center + dir).normalized;
        h.m_hitType = HitData.HitType.PlayerHit;
        h.m_skill = Skills.SkillType.Unarmed; h.m_toolTier = 10;
        h.SetAttacker(m_pilot);
        ch.Damage(h);
      }
      if (!breakStuff) return;
      // One object can own several colliders; the set makes each destructible take the hit once.
      HashSet<GameObject> hitSet = new HashSet<GameObject>();
      // Destructibles are searched in 0.8× the character radius, across all layers.
      foreach (var c in Physics.OverlapSphere(center, radius * 0.8f, -1, QueryTriggerInteraction.Ignore)) {
        GameObject go = Projectile.FindHitObject(c);
        if (!go || go.transform.IsChildOf(transform) || go.GetComponent<Character>() || hitSet.Contains(go)) continue;
        IDestructible d = go.GetComponent<IDestructible>();
        if (d == null || FriendlyFire.IsProtected(go, m_pilot, false)) continue;
        hitSet.Add(go);
        HitData h = new HitData();
        h.m_damage.m_blunt = damage; h.m_damage.m_chop = damage; h.m_damage.m_pickaxe = damage; h.m_toolTier = 10;
        h.m_point = c.ClosestPoint(center); h.m_dir = dir; h.m_hitCollider = c;
        h.m_hitType = HitData.HitType.PlayerHit;
        h.SetAttacker(m_pilot);
        d.Damage(h);
      }
    }

    private void FireFlame() {
      HitData hit = BaseHit(m_fireStaff);
      // Resin scales fire damage by its percent setting. Example: 20 damage at 50% gives 10.
      hit.m_damage.m_fire = DreadFlamerDamage.Value * (m_flamerResin ? DreadFlamerResinDamagePercent.Value / 100f : 1f);
      hit.m_pushForce = 5f;
      Vector3 pos = m_mech.Muzzle("MuzzleFlamer", out _);
      Launch(m_flamePrefab, pos, Spread(AimFrom(pos, 30f), 6f), 20f, hit, m_fireStaff, false);
    }
    // The rack: one click, four shells in quick succession — then a reload cooldown.
    private void FireMissiles() {
      // One grenade pays for the whole salvo. The reload cooldown starts at the click, so its
      // countdown runs while the four shells are still leaving.
      if (m_missileCooldown > 0f) { Say("$oblefen_dread_reloading"); return; }
      Inventory box;
      ItemDrop.ItemData orb = FindItem(IsGrenade, out box);
      if (orb == null) { Say("$oblefen_dread_nogrenade"); return; }
      box.RemoveOneItem(orb);
      m_missileCooldown = DreadMissileCooldown.Value;
      StartCoroutine(Salvo());
    }
    private IEnumerator Salvo() {
      // Four shells 0.15 s apart. Each one re-aims at the camera's current target, and the salvo
      // stops early if the pilot leaves.
      for (int i = 0; i < 4; i++) {
        if (m_pilot == null) yield break;
        HitData hit = BaseHit(m_bombStaff);
        float dmg = DreadMissileDamage.Value;
        hit.m_damage.m_fire = dmg; hit.m_damage.m_blunt = dmg * 0.5f;
        hit.m_pushForce = 80f; hit.m_staggerMultiplier = 2f;
        Vector3 pos = m_mech.Muzzle("MuzzleRack", out _); Vector3 dir = AimFrom(pos, 200f);
        ShootFx(pos, dir); Sfx.Play("sfx_catapult_shoot", pos);
        Launch(m_shellPrefab, pos, Spread(dir, 1.5f), DreadMissileVelocity.Value, hit, m_bombStaff, false);
        yield return new WaitForSeconds(0.15f);
      }
    }

    // ---- HUD: status line ----

    /// Throttled to 5 Hz; the text is assigned only on change.
    private void UpdateHud(float dt) {
      // dt accumulates even while the status line is hidden, so the first update after showing it
      // is immediate.
      m_hudTimer -= dt;
      if (m_hudTimer > 0f) return;
      m_hudTimer = 0.2f;
      if (Hud.instance == null || Hud.IsUserHidden()) { HideHud(); return; }
      if (m_hud == null && !BuildHud()) return;

      // Counted on every refresh, so ammo picked up or used shows within 0.2 s.
      int bolts = Count(Bolter.IsAmmo), grenades = Count(IsGrenade);
      string cannon = Bar(m_cannonHeat / DreadCannonSeconds.Value, m_cannonOverheated);
      // Shown rounded up: 2.1 s left reads "3s".
      string second = m_missileCooldown > 0f ? Mathf.CeilToInt(m_missileCooldown) + "s" :
        "<color=#9fd3ff>" + Loc("$oblefen_dread_ready") + "</color>";
      string missiles = Pick(Selected == Weapon.Missiles, "5", "$oblefen_dread_rack") + " " + second;
      WearNTear wear = m_mech.Wear;
      // Without a WearNTear component, armor reads 100%.
      int hp = wear != null ? Mathf.RoundToInt(wear.GetHealthPercentage() * 100f) : 100;
      string flying = m_mech.Flying
        ? "     <color=#9fd3ff>" + Loc("$oblefen_dread_alt") + " " + Mathf.RoundToInt(m_mech.Altitude) + " m  " +
          Loc("$oblefen_dread_fuel") + " " + Mathf.CeilToInt(Mathf.Max(0f, m_mech.FuelSeconds)) + "s</color>" : "";
      string hook = m_mech.Hooked ? "     <color=#9fd3ff>" + Loc("$oblefen_hook_hint_release") + "</color>" :
        m_mech.HookAvailable() ? "     <color=#9fd3ff>" + Loc("$oblefen_hook_hint") + "</color>" : "";
      string hud = Pick(Selected == Weapon.Cannon, "1", "$oblefen_dread_cannon") + " " + cannon + " x" + bolts +
        "   " + Pick(Selected == Weapon.Melta, "2", "$oblefen_dread_melta") + " x" + grenades +
        "     " + Pick(Selected == Weapon.Fist, "3", "$oblefen_dread_fist") +
        "   " + Pick(Selected == Weapon.Flamer, "4", "$oblefen_dread_flamer") + " " +
          Bar(m_flamerHeat / DreadFlamerSeconds.Value, m_flamerOverheated) + " x" + (Count(IsTar) + Count(IsResin)) +
        "     " + missiles +
        "     <color=#ffd27a>" + Loc("$oblefen_dread_armor") + " " + hp + "%</color>" + flying + hook;
      // Assigning the same text is skipped so TextMeshPro does not rebuild its mesh for nothing.
      if (hud != m_hud.text) m_hud.text = hud;
      if (!m_hud.gameObject.activeSelf) m_hud.gameObject.SetActive(true);
    }
    private static readonly Dictionary<string, string> s_loc = new Dictionary<string, string>();
    private static string Loc(string token) {
      // Localized strings are cached per token in a static dictionary that every instance shares.
      if (!s_loc.TryGetValue(token, out string s)) { s = Localization.instance.Localize(token); s_loc[token] = s; }
      return s;
    }
    private static string Pick(bool on, string key, string token) {
      return on ? "<color=#ffd27a>[" + key + "] " + Loc(token) + "</color>" : "<color=#8a8a8a>[" + key + "] " + Loc(token) + "</color>";
    }
    /// 0..1 → five segments; red while overheated.
    private static string Bar(float t, bool hot) {
      // Example: heat 3.1 of 5 seconds gives t 0.62, which rounds to 3 filled and 2 empty
      // segments. Values above 1 clamp to five.
      int n = Mathf.Clamp(Mathf.RoundToInt(t * 5f), 0, 5);
      string bar = new string('▰', n) + new string('▱', 5 - n);
      return hot ? "<color=#ff6a6a>" + bar + "</color>" : "<color=#ffb070>" + bar + "</color>";
    }

    /// Clone the game's own item-hover text into a second anchor near the top of the screen — the same font,
    /// size, and drop-shadow, none of its behaviour. Falls back out quietly if skinned away.
    private bool BuildHud() {
      // If the hover text is missing, no status line is built, and UpdateHud tries again on its
      // next refresh.
      if (Hud.instance.m_hoverName == null) return false;
      Transform root = Hud.instance.m_rootObject != null ? Hud.instance.m_rootObject.transform : Hud.instance.m_hoverName.transform.parent;
      // The clone is parented under the HUD's root, not this object, so it outlives the mech
      // unless OnDestroy removes it.
      GameObject go = UnityEngine.Object.Instantiate(Hud.instance.m_hoverName.gameObject, root);
      go.name = "OBLEFEN_DreadHud";
      m_hud = go.GetComponent<TextMeshProUGUI>();
      if (m_hud == null) { UnityEngine.Object.Destroy(go); return false; }
      RectTransform rt = go.GetComponent<RectTransform>();
      // Anchored at top centre, 44 px below the top edge, in a 1400×40 box wide enough for the
      // whole line.
      rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 1f);
      rt.anchoredPosition = new Vector2(0f, -44f);
      rt.sizeDelta = new Vector2(1400f, 40f);
      m_hud.alignment = TextAlignmentOptions.Center;
      // The cloned font size is kept unless it is below 20.
      m_hud.fontSize = Mathf.Max(20f, m_hud.fontSize);
      m_hud.text = "";
      return true;
    }
    private void HideHud() {
      if (m_hud != null && m_hud.gameObject.activeSelf) m_hud.gameObject.SetActive(false);
    }
    private void OnDestroy() {
      // Destroys the cloned text, since it lives under the HUD and not under this object.
      if (m_hud != null) UnityEngine.Object.Destroy(m_hud.gameObject);
    }
  }
}
