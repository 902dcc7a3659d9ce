/*
 * Pulls a ship toward a mooring post and then holds it there. The post's ZDO stores a state (0
 * idle, 1 pulling, 2 moored) and the target ship's id, so every client sees the same state.
 * Interact writes these values, and FixedUpdate reads them each physics step to resolve the ship
 * and draw a rope; only the client that owns the ship pushes or damps its rigidbody. While a pull
 * is active the ship's impact threshold is raised, and it is restored when the pull ends or the
 * post is destroyed.
 */
using UnityEngine;

namespace Corvette;

// A bollard; use it and the boat you stand on (or the nearest one in range) is pulled over to it.
public class MooringPost : MonoBehaviour, Hoverable, Interactable
{
    /// <summary>
    /// ZDO keys of the ship being pulled and of the mooring state.
    /// </summary>
    private const string ShipKey = "oblefen_moor_ship", StateKey = "oblefen_moor_state";

    private ZNetView m_nview;
    private Ship m_ship;
    private float m_lookTimer;
    /// <summary>
    /// A value of -1 means no threshold is saved; any other value is the ship's original minimum
    /// impact velocity.
    /// </summary>
    private float m_impactMin = -1f;
    private float m_stuckTime;
    private LineRenderer m_rope;
    private ZNetView? m_shipView;
    private Rigidbody? m_shipBody;
    private ImpactEffect? m_impact;
    private Vector3 m_lastShipPos;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    // 0 = idle, 1 = pulling, 2 = moored (at the distance, or given up on a stall).
    private int State => m_nview && m_nview.IsValid() ? m_nview.GetZDO().GetInt(StateKey) : 0;

    private void SetState(int state, ZDOID ship)
    {
        if(!m_nview || !m_nview.IsValid()) return;
        // Both values live in the post's ZDO, so the writing client claims ownership before
        // setting them.
        if(!m_nview.IsOwner()) m_nview.ClaimOwnership();
        m_nview.GetZDO().Set(StateKey, state);
        // Going idle always clears the ship id, whatever ship is passed.
        m_nview.GetZDO().Set(ShipKey, state == 0 ? ZDOID.None : ship);
    }

    public string GetHoverName() => Localization.instance.Localize("$piece_oblefen_mooring");
    public string GetHoverText()
    {
        int st = State;
        string action = st == 0 ? "$oblefen_mooring_pull" : "$oblefen_mooring_release";
        string state = st == 2 ? "\n$oblefen_mooring_moored" : (st == 0 ? "" : "\n$oblefen_mooring_pulling");
        return Localization.instance.Localize("$piece_oblefen_mooring" + state + "\n[<color=yellow><b>$KEY_Use</b></color>] " + action);
    }
    public float GetHoverOffset() => 0f;
    public bool UseItem(Humanoid user, ItemDrop.ItemData? item) => false;
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if(hold || !m_nview || !m_nview.IsValid()) return false;
        Player? player = user as Player;
        // Only the local player's own interaction starts or stops a pull.
        if(!player || player != Player.m_localPlayer) return false;
        // Any active state, whether pulling or moored, toggles to idle on use.
        if(State != 0)
        {
            SetState(0, ZDOID.None);
            m_ship = null!;
            RestoreImpact();
            if(m_rope) m_rope.enabled = false;
            user.Message(MessageHud.MessageType.Center, "$oblefen_mooring_released");
            return true;
        }
        // The boat under the player, or failing that the nearest one in range.
        Ship? ship = player!.GetStandingOnShip();
        if(!ship)
        {
            // Distances are compared squared, so a ship counts only when it is strictly closer
            // than MooringRange, and the closest such ship wins.
            float best = CorvettePlugin.MooringRange.Value * CorvettePlugin.MooringRange.Value;
            foreach(IMonoUpdater inst in Ship.Instances)
            {
                Ship? candidate = inst as Ship;
                if(!candidate) continue;
                float d = (candidate!.transform.position - transform.position).sqrMagnitude;
                if(d < best) { best = d; ship = candidate; }
            }
        }
        ZNetView? shipView = ship ? ship!.GetComponent<ZNetView>() : null;
        if(!shipView || !shipView!.IsValid()) { user.Message(MessageHud.MessageType.Center, "$oblefen_mooring_noship"); return false; }
        m_ship = ship!;
        m_stuckTime = 0;
        m_lastShipPos = ship!.transform.position;
        SetState(1, shipView.GetZDO().m_uid);
        user.Message(MessageHud.MessageType.Center, "$oblefen_mooring_pulling");
        return true;
    }

    private Ship? ResolveShip()
    {
        if(!m_nview || !m_nview.IsValid() || State == 0) return null;
        // The cached ship is used first; otherwise the id in the ZDO is looked up, which covers
        // clients that did not start the pull.
        if(m_ship) return m_ship;
        ZDOID uid = m_nview.GetZDO().GetZDOID(ShipKey);
        if(uid == ZDOID.None || !ZNetScene.instance) return null;
        GameObject go = ZNetScene.instance.FindInstance(uid);
        m_ship = go ? go.GetComponent<Ship>() : null!;
        if(m_ship) m_lastShipPos = m_ship.transform.position;
        return m_ship;
    }

    private void FixedUpdate()
    {
        if(!m_nview || !m_nview.IsValid()) return;
        int st = State;
        if(st == 0) { if(m_rope && m_rope.enabled) m_rope.enabled = false; m_ship = null!; RestoreImpact(); return; }
        // Without a boat in hand, look it up again only once a second.
        m_lookTimer -= Time.fixedDeltaTime;
        // While a ship is held the timer is reset every step, so the lookup runs every step.
        if(!m_ship && m_lookTimer > 0) return;
        m_lookTimer = 1;
        Ship? ship = ResolveShip();
        if(!ship) { if(m_rope) m_rope.enabled = false; return; }
        Watchdog.Crumb("mooring");
        UpdateRope(ship!);
        // Components are cached per ship; when the resolved ship changes, the old ship's threshold
        // is restored and the components are fetched again.
        if(!m_shipView || m_shipView!.gameObject != ship!.gameObject)
        {
            RestoreImpact();
            m_shipView = ship!.GetComponent<ZNetView>();
            m_shipBody = ship!.GetComponent<Rigidbody>();
            m_impact = ship!.GetComponent<ImpactEffect>() ?? ship!.GetComponentInChildren<ImpactEffect>();
        }
        // A force held every FixedUpdate would trip the ship's ImpactEffect, so for the duration
        // of the pull its threshold is set out of reach and put back when the pull ends.
        if(m_impact != null && m_impactMin < 0) { m_impactMin = m_impact.m_minVelocity; m_impact.m_minVelocity = 999; }
        ZNetView? shipView = m_shipView;
        Rigidbody? body = m_shipBody;
        // Forces act only on the client that owns the ship's network view; other clients just draw
        // the rope.
        if(!shipView || !shipView!.IsValid() || !body || !shipView.IsOwner()) return;
        Vector3 d = transform.position - ship!.transform.position;
        d.y = 0;
        float dist = d.magnitude;
        // Example: with MooringRange at 20, the pull is dropped once the horizontal distance
        // passes 30.
        if(dist > CorvettePlugin.MooringRange.Value * 1.5f) { SetState(0, ZDOID.None); m_ship = null!; RestoreImpact(); return; }
        float dt = Time.fixedDeltaTime;
        // A moored ship that drifts past 1.6 times MooringDistance is pulled again, while the
        // state stays 2.
        if(st == 1 || dist > CorvettePlugin.MooringDistance.Value * 1.6f)
        {
            float moved = (ship!.transform.position - m_lastShipPos).magnitude;
            m_lastShipPos = ship!.transform.position;
            // Stuck time grows on every step where the ship moves less than 0.02; after more than
            // 3 seconds of it, the ship counts as moored.
            m_stuckTime = moved < 0.02f ? m_stuckTime + dt : 0;
            if(dist < CorvettePlugin.MooringDistance.Value || m_stuckTime > 3)
            {
                if(st != 2) SetState(2, shipView.GetZDO().m_uid);
                m_stuckTime = 0;
                return;
            }
            Vector3 dir = d / Mathf.Max(0.01f, dist);
            float along = Vector3.Dot(body!.linearVelocity, dir);
            // Target speed grows by 0.25 per unit beyond MooringDistance and is capped at
            // MooringSpeed; at distance 20 with MooringDistance 4 it is 0.5 + 16 × 0.25 = 4.5.
            // Below the target, a force of 1.5 × mass gives an acceleration of about 1.5. More
            // than 0.30 above it, the velocity along the pull is cut back to the target.
            float want = Mathf.Min(CorvettePlugin.MooringSpeed.Value, 0.5f + (dist - CorvettePlugin.MooringDistance.Value) * 0.25f);
            if(along < want) body.AddForce(dir * (body.mass * 1.5f), ForceMode.Force);
            else if(along > want + 0.30f) body.linearVelocity -= dir * (along - want);
        }
        else
        {
            // Inside the band, horizontal velocity loses 20% and spin loses 10% each step.
            Vector3 vel = body!.linearVelocity;
            body.linearVelocity = new Vector3(vel.x * 0.8f, vel.y, vel.z * 0.8f);
            body.angularVelocity *= 0.90f;
        }
    }

    private void RestoreImpact()
    {
        if(m_impact != null && m_impactMin >= 0) m_impact.m_minVelocity = m_impactMin;
        m_impactMin = -1;
    }
    private void OnDestroy() => RestoreImpact();

    private void UpdateRope(Ship ship)
    {
        if(!m_rope)
        {
            GameObject go = new GameObject("rope") { layer = gameObject.layer };
            go.transform.SetParent(transform, false);
            m_rope = go.AddComponent<LineRenderer>();
            m_rope!.useWorldSpace = true;
            m_rope!.positionCount = 2;
            m_rope!.startWidth = m_rope!.endWidth = 0.06f;
            Material mat = new Material(Shader.Find("Sprites/Default") ?? Shader.Find("Standard")) { hideFlags = HideFlags.DontUnloadUnusedAsset };
            Color rope = new Color(0.55f, 0.45f, 0.30f); // hemp
            if(mat.HasProperty("_Color")) mat.SetColor("_Color", rope);
            m_rope!.material = mat;
            m_rope!.startColor = rope;
            m_rope!.endColor = rope;
            m_rope!.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            m_rope!.receiveShadows = false;
        }
        m_rope!.enabled = true;
        m_rope!.SetPosition(0, transform.position + Vector3.up * 1.2f);
        // The rope runs in world space from 1.2 above the post to a point 2 ahead of and 1.5 above
        // the ship's origin, and is refreshed on every step the ship resolves.
        m_rope!.SetPosition(1, ship.transform.position + ship.transform.forward * 2.0f + Vector3.up * 1.5f);
    }
}
