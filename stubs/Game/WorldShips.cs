// Stand-in for the game's ships: Ship (buoyancy toward the water level, sail force, rudder), ShipControlls (helm), Floating and WaterVolume.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Ship : MonoBehaviour, IMonoUpdater
{
    public enum Speed { Stop, Back, Slow, Half, Full }

    public static List<IMonoUpdater> Instances { get; } = new List<IMonoUpdater>();
    public GameObject m_sailObject;
    public GameObject m_mastObject;
    public ShipControlls m_shipControlls;
    public BoxCollider m_floatCollider;
    public float m_waterLevelOffset;
    public float m_forceDistance = 1f;
    public float m_force = 0.5f;
    public float m_disableLevel = -0.5f;
    public float m_sailForceOffset;
    public float m_sailForceFactor = 0.1f;
    public float m_rudderSpeed = 0.5f;
    public float m_stearForce = 0.5f;
    public float m_backwardForce = 50f;
    public bool m_hasSail = true;
    public GameObject m_sailCloth;
    public readonly List<Player> m_players = new List<Player>();
    private Rigidbody m_body;
    private ZNetView m_nview;
    private WaterVolume m_previousCenter;
    private Speed m_speed;
    private float m_rudderValue;
    private float m_sailSize;
    private Vector3 m_sailForce = Vector3.zero;
    private Vector3 m_windChangeVelocity = Vector3.zero;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        if (m_nview && m_nview.IsValid()) m_nview.Register<int>("SetSpeed", (sender, speed) => m_speed = (Speed)speed);
    }

    private void OnEnable() => Instances.Add(this);
    private void OnDisable() => Instances.Remove(this);
    private void FixedUpdate() => CustomFixedUpdate(Time.fixedDeltaTime);

    // Lifts the hull toward the water level at its float point and pushes it with the sail force.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        Vector3 center = m_floatCollider ? m_floatCollider.transform.position : transform.position;
        float depth = Floating.GetWaterLevel(center, ref m_previousCenter) + m_waterLevelOffset - center.y;
        // Slow and Back give zero sail here, and no other push is added for them (m_backwardForce
        // is never read). The game drives the ship forward or backward at those settings.
        m_sailSize = m_speed == Speed.Full ? 1f : m_speed == Speed.Half ? 0.5f : 0f;
        Vector3 sail = GetSailForce(m_sailSize, fixedDeltaTime);
        if (!m_body) return;
        // A single float point lifts the hull straight up, so the ship never tilts or rolls here.
        // The game applies buoyancy at several points around the hull.
        if (depth > m_disableLevel) m_body.AddForce(Vector3.up * (Mathf.Clamp(depth, -1f, 1f) * m_force * 50f * fixedDeltaTime), ForceMode.VelocityChange);
        m_body.AddForce(sail * fixedDeltaTime, ForceMode.VelocityChange);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Vector3 GetSailForce(float sailSize, float dt)
    {
        // The push follows the ship's heading, and its strength depends only on sail size. Wind
        // direction is ignored, whereas the game scales sail force by the wind's angle to the
        // sail.
        Vector3 target = transform.forward * (m_sailForceFactor * sailSize * 100f);
        m_sailForce = Vector3.SmoothDamp(m_sailForce, target, ref m_windChangeVelocity, 1f, 99f);
        return m_sailForce;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyControlls(Vector3 dir)
    {
        // The rudder value is stored, but nothing here turns the ship with it, and m_stearForce is
        // never read. The game steers the hull from this value.
        m_rudderValue = Mathf.Clamp(m_rudderValue + dir.x * m_rudderSpeed * Time.fixedDeltaTime, -1f, 1f);
        if (dir.z > 0.5f) Forward();
        else if (dir.z < -0.5f) Backward();
    }

    // Speed runs Back, Stop, Slow, Half, Full; the enum lists Back after Stop.
    public void Forward() => m_speed = m_speed == Speed.Back ? Speed.Stop : m_speed == Speed.Stop ? Speed.Slow : m_speed == Speed.Full ? Speed.Full : m_speed + 1;
    public void Backward() => m_speed = m_speed == Speed.Stop || m_speed == Speed.Back ? Speed.Back : m_speed == Speed.Slow ? Speed.Stop : m_speed - 1;
    public Speed GetSpeedSetting() => m_speed;

    // Aboard: listed, at the helm, or within the float collider's footprint up to 10 m above it.
    public bool IsPlayerInBoat(Player player)
    {
        if (!player) return false;
        if (m_players.Contains(player) || player.GetControlledShip() == this) return true;
        Vector3 local = transform.InverseTransformPoint(player.transform.position);
        Vector3 half = m_floatCollider ? m_floatCollider.size * 0.5f + Vector3.one : new Vector3(3f, 1f, 8f);
        return Mathf.Abs(local.x) < half.x && Mathf.Abs(local.z) < half.z && local.y > -2f && local.y < 10f;
    }
    public bool IsPlayerInBoat(long playerID) => Player.GetAllPlayers().Exists(p => p.GetPlayerID() == playerID && IsPlayerInBoat(p));
    public bool HasPlayerOnboard()
    {
        foreach (Player p in Player.GetAllPlayers()) if (IsPlayerInBoat(p)) return true;
        return false;
    }

    public static Ship GetLocalShip()
    {
        foreach (IMonoUpdater u in Instances) if (u is Ship s && s.IsPlayerInBoat(Player.m_localPlayer)) return s;
        return null;
    }
}

// The helm: use asks the ship's owner for control; granted control makes the user steer the ship.
public class ShipControlls : MonoBehaviour, Hoverable, Interactable, IDoodadController
{
    public string m_hoverText = "$piece_ship_rudder";
    public float m_maxUseRange = 10f;
    public Transform m_attachPoint;
    public Vector3 m_detachOffset = new Vector3(0f, 0.5f, 0f);
    public string m_attachAnimation = "attach_chair";
    public Ship m_ship;
    private ZNetView m_nview;

    private void Awake()
    {
        m_ship ??= GetComponentInParent<Ship>();
        m_nview = m_ship ? m_ship.GetComponent<ZNetView>() : null;
        if (!m_nview || !m_nview.IsValid()) return;
        m_nview.Register<long>("RequestControl", (sender, playerID) => RPC_RequestControl(sender, playerID));
        m_nview.Register<long>("ReleaseControl", (sender, playerID) => { if (GetUser() == playerID) m_nview.GetZDO().Set(ZDOVars.s_user, 0L); });
        m_nview.Register<bool>("RequestRespons", (sender, granted) => { if (granted && Player.m_localPlayer) Player.m_localPlayer.StartDoodadControl(this); });
    }

    private void RPC_RequestControl(long sender, long playerID)
    {
        bool free = GetUser() == 0L || GetUser() == playerID;
        if (free) m_nview.GetZDO().Set(ZDOVars.s_user, playerID);
        m_nview.InvokeRPC(sender, "RequestRespons", free);
    }

    public long GetUser() => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_user, 0L) : 0L;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool repeat, bool alt)
    {
        Player player = character as Player;
        if (repeat || !player || !m_nview || !m_nview.IsValid()) return false;
        if (m_attachPoint && Vector3.Distance(player.transform.position, m_attachPoint.position) > m_maxUseRange) return false;
        m_nview.InvokeRPC("RequestControl", player.GetPlayerID());
        return false;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
    public string GetHoverText() => Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] " + m_hoverText);
    public string GetHoverName() => Localization.instance.Localize(m_hoverText);
    public bool IsValid() => this && m_ship;
    public Component GetControlledComponent() => m_ship;
    public Vector3 GetPosition() => transform.position;
    public void OnUseStop(Player player) { if (m_nview && m_nview.IsValid()) m_nview.InvokeRPC("ReleaseControl", player.GetPlayerID()); }
    public void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block) { if (m_ship) m_ship.ApplyControlls(moveDir); }
}

public class Floating : MonoBehaviour
{
    public float m_waterLevelOffset;

    // The sea level of the zone system, or a water volume's surface; -10000 where there is no water.
    public static float GetWaterLevel(Vector3 p, ref WaterVolume previousAndOut)
    {
        if (previousAndOut) return previousAndOut.GetWaterSurface(p);
        return ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : -10000f;
    }
}

public class WaterVolume : MonoBehaviour
{
    public float m_surfaceOffset;

    /// <summary>
    /// Point and wave factor are ignored, so the surface is flat at this height with no waves,
    /// unlike the game's water.
    /// </summary>
    public float GetWaterSurface(Vector3 point, float waveFactor = 1f) => transform.position.y + m_surfaceOffset;
}
