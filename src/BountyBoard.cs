/*
 * Implements a placeable quest board and the panel for browsing it. The board's networked object
 * stores up to 20 shared quests, newest first, as one newline-separated string. Clients change
 * that list only by sending share or unshare RPCs, and the owner rereads, edits and rewrites the
 * string. Using the board opens the static QuestGui panel, which merges the board's list with the
 * player's own quests, shows eight per page and rebuilds its rows after each row action. A Harmony
 * postfix on Player.Update closes the panel on Escape or the inventory button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    public class BountyBoard : MonoBehaviour, Hoverable, Interactable
    {
        private const string SharedKey = "oblefen_shared";
        private const string ShareRpc = "OBLEFEN_ShareQuest";
        private const string UnshareRpc = "OBLEFEN_UnshareQuest";
        private ZNetView m_nview;

        /// <summary>
        /// RPCs are registered only when the view already has a ZDO, and Share and Unshare send
        /// nothing without a valid view.
        /// </summary>
        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            if (m_nview != null && m_nview.GetZDO() != null)
            {
                m_nview.Register<string>(ShareRpc, RPC_Share);
                m_nview.Register<string>(UnshareRpc, RPC_Unshare);
            }
        }

        /// <summary>
        /// Parses the stored string on every call, so each caller gets its own list to edit. Lines
        /// that Quest.Parse turns into null are dropped, and a missing or empty value gives an
        /// empty list.
        /// </summary>
        public List<Quest> Shared()
        {
            var result = new List<Quest>();
            if (m_nview == null || !m_nview.IsValid()) return result;
            string s = m_nview.GetZDO().GetString(SharedKey, "");
            if (string.IsNullOrEmpty(s)) return result;
            foreach (string line in s.Split(new[] { '\n' }))
            {
                var q = Quest.Parse(line);
                if (q != null) result.Add(q);
            }
            return result;
        }

        /// <summary>
        /// Sends a copy stamped with the sharer's name, so the player's own quest keeps its
        /// SharedBy. The confirmation is shown at once, before the owner has applied the change.
        /// </summary>
        public void Share(Player player, Quest q)
        {
            if (m_nview == null || !m_nview.IsValid()) return;
            var copy = q.Copy();
            copy.SharedBy = player.GetPlayerName();
            m_nview.InvokeRPC(ShareRpc, copy.Serialize());
            player.Message(MessageHud.MessageType.Center, "$oblefen_quest_shared_msg");
        }

        public void Unshare(string id)
        {
            if (m_nview == null || !m_nview.IsValid()) return;
            m_nview.InvokeRPC(UnshareRpc, id);
        }

        /// <summary>
        /// Only the owner writes the ZDO, so other receivers ignore the call. When no entry
        /// matches, the stored string is not rewritten.
        /// </summary>
        private void RPC_Unshare(long sender, string id)
        {
            if (!m_nview.IsOwner()) return;
            var shared = Shared();
            if (shared.RemoveAll(x => x.Id == id) == 0) return;
            m_nview.GetZDO().Set(SharedKey, string.Join("\n", shared.Select(x => x.Serialize()).ToArray()));
        }

        /// <summary>
        /// Sharing an id that is already listed moves that entry to the front instead of
        /// duplicating it. With 20 entries stored, a new share goes in at index 0 and the loop
        /// drops the last and oldest entry, so the count stays at 20.
        /// </summary>
        private void RPC_Share(long sender, string line)
        {
            if (!m_nview.IsOwner()) return;
            var shared = Shared();
            var q = Quest.Parse(line);
            if (q == null) return;
            shared.RemoveAll(x => x.Id == q.Id);
            shared.Insert(0, q);
            while (shared.Count > 20) shared.RemoveAt(shared.Count - 1);
            m_nview.GetZDO().Set(SharedKey, string.Join("\n", shared.Select(x => x.Serialize()).ToArray()));
        }

        public string GetHoverName()
        {
            return Localization.instance.Localize("$piece_oblefen_board");
        }

        public string GetHoverText()
        {
            return Localization.instance.Localize("$piece_oblefen_board\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");
        }

        public float GetHoverOffset() { return 0; }

        /// <summary>
        /// Held presses and anyone but the local player are refused, so the panel opens only on the
        /// client that pressed the key.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold) return false;
            var player = user as Player;
            if (player == null || player != Player.m_localPlayer) return false;
            QuestGui.Open(this, player);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }

    // Quest panel. 8 quests per page.

    public static class QuestGui
    {
        private const int PerPage = 8;
        /// <summary>
        /// The panel is built once and afterwards only shown or hidden. The board, player and page
        /// fields describe the current opening and are read by every button callback at click time.
        /// </summary>
        private static GameObject s_panel;
        private static BountyBoard s_board;
        private static Player s_player;
        private static int s_page;
        private static GameObject s_pageText;
        /// <summary>
        /// Holds every per-row text and button so Refresh can destroy them before drawing a page.
        /// </summary>
        private static readonly List<GameObject> s_rows = new List<GameObject>();

        public static bool IsOpen { get { return s_panel != null && s_panel.activeSelf; } }

        public static void Open(BountyBoard board, Player player)
        {
            s_board = board;
            s_player = player;
            s_page = 0;
            if (s_panel == null) Build();
            s_panel.SetActive(true);
            GUIManager.BlockInput(true);
            Refresh(false);
        }

        public static void Close()
        {
            if (s_panel == null) return;
            s_panel.SetActive(false);
            GUIManager.BlockInput(false);
        }

        private static void Build()
        {
            var gui = GUIManager.Instance;
            s_panel = gui.CreateWoodpanel(GUIManager.CustomGUIFront.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero,
                980, 640, false);
            s_panel.name = "OBLEFEN_QuestPanel";

            gui.CreateText(Localization.instance.Localize("$piece_oblefen_board"), s_panel.transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0, -32),
                gui.AveriaSerifBold, 28, gui.ValheimOrange, true, Color.black, 600, 40, false);

            Btn("$oblefen_quest_refresh", new Vector2(-300, -70), 180, () =>
            {
                Quests.Ensure(s_player, true);
                s_page = 0;
                Refresh(false);
            });
            Btn("$oblefen_quest_prev", new Vector2(-120, -70), 110, () =>
            {
                if (s_page > 0) s_page--;
                Refresh(false);
            });
            Btn("$oblefen_quest_next", new Vector2(10, -70), 110, () =>
            {
                // The page can pass the last page here, and Refresh clamps it back.
                s_page++;
                Refresh(false);
            });
            Btn("$oblefen_quest_close", new Vector2(360, -70), 140, Close);

            s_pageText = gui.CreateText("", s_panel.transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(190, -70),
                gui.AveriaSerifBold, 18, Color.white, true, Color.black, 160, 30, false);
        }

        private static void Btn(string token, Vector2 pos, float width, UnityEngine.Events.UnityAction onClick)
        {
            var gui = GUIManager.Instance;
            var b = gui.CreateButton(Localization.instance.Localize(token), s_panel.transform,
                new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), pos, width, 36);
            b.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(onClick);
        }

        /// <summary>
        /// Old rows are destroyed before the null check, so a panel with no board or player shows
        /// no rows.
        /// </summary>
        public static void Refresh(bool keepPage)
        {
            foreach (var ro in s_rows) UnityEngine.Object.Destroy(ro);
            s_rows.Clear();
            if (s_player == null || s_board == null) return;

            var mine = Quests.Ensure(s_player, false);
            // Board copies first, minus those already held; then personal quests.
            var entries = new List<Quest>(s_board.Shared().Where(sq => !mine.Any(m => m.Id == sq.Id)));
            entries.AddRange(mine.Where(q => q.Accepted && !q.Done));
            entries.AddRange(mine.Where(q => !q.Accepted && !q.Done));
            entries.AddRange(mine.Where(q => q.Done));

            // Seventeen entries give ceil(17 / 8) = 3 pages. An empty list still counts as one
            // page, so the label reads 1 / 1 and the clamp keeps page 0.
            int pages = Mathf.Max(1, Mathf.CeilToInt(entries.Count / (float)PerPage));
            s_page = Mathf.Clamp(s_page, 0, pages - 1);
            s_pageText.GetComponent<UnityEngine.UI.Text>().text = string.Format("{0} / {1}", s_page + 1, pages);

            var gui = GUIManager.Instance;
            // Rows step down 60 from -120, so the eighth row sits at -540, inside the 640-high
            // panel.
            float y = -120f;
            foreach (var q in entries.Skip(s_page * PerPage).Take(PerPage))
            {
                // Board entries the player already holds were filtered out above, so this is true
                // only for board copies not yet taken. A held quest that came from the board still
                // shows its sharer but counts as the player's own.
                bool fromBoard = !string.IsNullOrEmpty(q.SharedBy) && !mine.Any(m => m.Id == q.Id);
                string head = Quests.Stars(q.Stars) + "  " + Quests.Describe(q);
                if (!string.IsNullOrEmpty(q.SharedBy)) head += "   " + Localization.instance.Localize("$oblefen_quest_shared_by") + " " + q.SharedBy;
                string st = Quests.Status(q, s_player);
                Color c = q.Done ? Color.gray : (q.Accepted ? gui.ValheimOrange : Color.white);
                head += "\n<size=15><color=#c8c8c8>" + Localization.instance.Localize("$oblefen_quest_reward_label")
                        + " " + Quests.RewardText(q) + "</color></size>";
                var row = gui.CreateText(head + (st.Length > 0 ? "   [" + st + "]" : ""), s_panel.transform,
                    new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(30, y),
                    gui.AveriaSerifBold, 18, c, true, Color.black, 620, 56, false);
                row.GetComponent<UnityEngine.UI.Text>().alignment = TextAnchor.MiddleLeft;
                row.GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
                s_rows.Add(row);

                var captured = q;
                if (!q.Done)
                {
                    // Board copies always offer Accept, whatever their stored state. A completed
                    // boss quest is also removed from the board, but only when Quests.Complete
                    // returns true.
                    if (!q.Accepted || fromBoard)
                        s_rows.Add(RowButton("$oblefen_quest_accept", new Vector2(690f, y),
                            () => { Quests.Accept(s_player, captured); Refresh(true); }));
                    else if (Quests.CanComplete(q, s_player))
                        s_rows.Add(RowButton("$oblefen_quest_complete", new Vector2(690f, y),
                            () => { if (Quests.Complete(s_player, captured) && captured.Kind == QuestKind.Boss) s_board.Unshare(captured.Id); Refresh(true); }));
                    else
                        s_rows.Add(RowButton("$oblefen_quest_abandon", new Vector2(690f, y),
                            () => { Quests.Abandon(s_player, captured); Refresh(true); }));
                    // Only the player's own quests get a Share button, so board copies cannot be
                    // shared again.
                    if (!fromBoard)
                        s_rows.Add(RowButton("$oblefen_quest_share", new Vector2(830f, y),
                            () => { s_board.Share(s_player, captured); Refresh(true); }));
                }
                y -= 60f;
            }
        }

        /// <summary>
        /// Adds 60 to the x offset, so a button given 690 sits 750 from the panel's left edge.
        /// </summary>
        private static GameObject RowButton(string token, Vector2 pos, UnityEngine.Events.UnityAction onClick)
        {
            var b = GUIManager.Instance.CreateButton(Localization.instance.Localize(token), s_panel.transform,
                new Vector2(0f, 1f), new Vector2(0f, 1f), pos + new Vector2(60, 0), 120, 34);
            b.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(onClick);
            return b;
        }
    }

    // Escape / inventory = close.
    [HarmonyPatch(typeof(Player), "Update")]
    public static class QuestGuiClosePatch
    {
        /// <summary>
        /// Runs after every player's Update but acts only for the local player while the panel is
        /// open. Closing through Close also releases the input block.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (!QuestGui.IsOpen || __instance != Player.m_localPlayer) return;
            if (ZInput.GetKeyDown(KeyCode.Escape, true) || ZInput.GetButtonDown("Inventory"))
                QuestGui.Close();
        }
    }
}
