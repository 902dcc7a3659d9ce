using Jotunn.Managers;
using UnityEngine;

namespace Corvette;

/// <summary>
/// The captain's seat: a player who interacts with it takes control of the mech
/// and sits at the attach point while driving.
/// </summary>
public class DreadnoughtControls : MonoBehaviour, Interactable, Hoverable, IDoodadController
{
	public Transform m_attachPoint; // where the captain is glued to the chair
	public Vector3 m_detachOffset = new Vector3(0f, -1.6f, 1.6f);
	public Transform m_cameraPoint;
	public float m_maxUseRange = 12f;

	private ZNetView m_nview;

	// Same RPC shape as the saddle (Player.ControlSaddle): the user claim rides the ZDO,
	// Interact hands the stick to the server, ownership flips on grant.
	private const string RpcRequest = "OBLEFEN_DreadRequestControl";
	private const string RpcRelease = "OBLEFEN_DreadReleaseControl";
	private const string RpcRespons = "OBLEFEN_DreadRequestRespons";

	public Dreadnought Mech { get; private set; }
	public Vector3 MoveDir { get; private set; }
	public bool Run { get; private set; }

	private void Awake()
	{
		Mech = GetComponentInParent<Dreadnought>();
		m_nview = GetComponentInParent<ZNetView>();
		if (m_nview != null && m_nview.GetZDO() != null)
		{
			m_nview.Register<long>(RpcRequest, RPC_RequestControl);
			m_nview.Register<long>(RpcRelease, RPC_ReleaseControl);
			m_nview.Register<bool>(RpcRespons, RPC_RequestRespons);
		}
	}

	public bool IsValid() => this != null && m_nview != null && m_nview.IsValid();

	public Component GetControlledComponent() => this;

	/// <summary>
	/// Zero means nobody holds the seat, both when the ZDO field is unset and when the view is
	/// invalid.
	/// </summary>
	private long Driver => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_user, 0L) : 0L;

	// True when the local player is the one driving from this seat.
	public bool IsLocalUser
	{
		get
		{
			Player p = Player.m_localPlayer;
			return p != null && p.GetDoodadController() == (IDoodadController)this;
		}
	}

	public Vector3 GetPosition() => m_attachPoint != null ? m_attachPoint.position : transform.position;
	public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

	private bool InUseDistance(Humanoid human) => human != null
		&& Vector3.Distance(human.transform.position, GetPosition()) < m_maxUseRange;

	public string GetHoverName() => Localization.instance.Localize("$piece_oblefen_dreadnought");

	public float GetHoverOffset() => 0f;

	public string GetHoverText()
	{
		if (!InUseDistance(Player.m_localPlayer)) return Localization.instance.Localize("<color=#888888>$piece_toofar</color>");
		return Localization.instance.Localize("[<color=yellow><b>$KEY_Use</b></color>] $oblefen_dread_board");
	}

	public bool Interact(Humanoid character, bool repeat, bool alt)
	{
		if (repeat || !IsValid()) return false;
		Player player = character as Player;
		// Encumbered players can't take the seat
		if (player == null || player.IsEncumbered() || !InUseDistance(player)) return false;
		m_nview.InvokeRPC(RpcRequest, player.GetPlayerID());
		// Returns false even on success; seating happens only when the grant response arrives.
		return false;
	}

	private bool HaveValidUser()
	{
		long user = Driver;
		if (user == 0 || ZNet.instance == null) return false;
		// A claim counts only while that player's character is online and within twice the use
		// range; otherwise a new request takes the seat over.
		foreach (ZDO zdo in ZNet.instance.GetAllCharacterZDOS())
			if (zdo.m_uid.UserID == user) return Vector3.Distance(zdo.GetPosition(), transform.position) < m_maxUseRange * 2f;
		return false; // user not online / not found
	}

	private void RPC_RequestControl(long sender, long playerID)
	{
		// Only the ZDO owner decides, so two requests cannot both be granted by different peers.
		if (!m_nview.IsOwner()) return;
		// The current driver re-requesting is always granted, so a repeat interact does not lock a
		// player out.
		if (Driver == playerID || !HaveValidUser())
		{
			m_nview.GetZDO().Set(ZDOVars.s_user, playerID);
			m_nview.InvokeRPC(sender, RpcRespons, true);
			// Ownership goes to the requester after the grant, so that client runs the mech and
			// later requests are decided there.
			m_nview.GetZDO().SetOwner(sender); // put the piece in the hands of the man at the stick
		}
		else
			m_nview.InvokeRPC(sender, RpcRespons, false);
	}

	private void RPC_ReleaseControl(long sender, long playerID)
	{
		// Only the recorded driver can clear the claim; a stale release from someone else is
		// ignored.
		if (m_nview.IsOwner() && Driver == playerID) m_nview.GetZDO().Set(ZDOVars.s_user, 0L);
	}

	private void RPC_RequestRespons(long sender, bool granted)
	{
		Player lp = Player.m_localPlayer;
		if (lp == null) return;

		if (!granted) { lp.Message(MessageHud.MessageType.Center, "$msg_inuse"); return; }
		lp.StartDoodadControl(this);
		if (m_attachPoint != null) lp.AttachStart(m_attachPoint, Mech != null ? Mech.gameObject : gameObject, true, false, false, "attach_chair", m_detachOffset, null);
	}

	public void OnUseStop(Player player)
	{
		// Release is sent before detaching, and input is zeroed so the mech stops once nobody
		// drives.
		if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC(RpcRelease, player.GetPlayerID());
		if (m_attachPoint != null) player.AttachStop();
		MoveDir = Vector3.zero;
		Run = false;
	}

	public void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block)
	{
		MoveDir = moveDir;
		Run = run;
	}
}
