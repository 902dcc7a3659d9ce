/*
 * Stores, per local player ID, the ship a player picked as a respawn point, with that spot's last
 * known position and the world name. The data lives in a pipe-separated text file in the BepInEx
 * config folder. The mast interactable toggles the entry, the FindSpawnPoint prefix reads it after
 * death, and that prefix drops the entry when the ship cannot be found; setting a bed spawn drops
 * it too. The file is read once into a static dictionary and rewritten whole after each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Each player's chosen ship respawn point, kept per world in a small file in the config folder.
    public static class ShipSpawns
    {
        /// <summary>
        /// One stored point: the ship's ZDOID split into its UserID and ID parts, the last known
        /// world position of the spawn spot, and the world it was set in.
        /// </summary>
        private class Entry
        {
            public long UserId;
            public uint Id;
            public Vector3 Position;
            public string World = "";
        }

        /// <summary>
        /// Null until the first Load; keyed by player ID, so each player holds at most one ship
        /// point.
        /// </summary>
        private static Dictionary<long, Entry> s_entries;

        /// <summary>
        /// Empty when there is no network instance; an entry with an empty World matches any world
        /// in TryGet.
        /// </summary>
        private static string CurrentWorld => ZNet.instance != null ? ZNet.instance.GetWorldName() ?? "" : "";

        private static string FilePath => Path.Combine(BepInEx.Paths.ConfigPath, "com.oblefen.corvette.spawns.txt");

        /// <summary>
        /// Reads the file at most once; every later call returns at once because the dictionary is
        /// no longer null.
        /// </summary>
        private static void Load()
        {
            if (s_entries != null)
            {
                return;
            }
            // Created before reading, so a missing or unreadable file leaves an empty map rather
            // than a null one.
            s_entries = new Dictionary<long, Entry>();
            try
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    // Line format is playerId|userId|id|x|y|z|world; the world field is optional,
                    // so six-field lines load with an empty world.
                    string[] parts = line.Split('|');
                    if (parts.Length < 6)
                    {
                        continue;
                    }
                    // The invariant culture on both read and write keeps the decimal separator the
                    // same whatever the system locale.
                    CultureInfo c = CultureInfo.InvariantCulture;
                    // A repeated player ID later in the file overwrites the earlier entry.
                    s_entries[long.Parse(parts[0], c)] = new Entry
                    {
                        UserId = long.Parse(parts[1], c),
                        Id = uint.Parse(parts[2], c),
                        Position = new Vector3(float.Parse(parts[3], c), float.Parse(parts[4], c), float.Parse(parts[5], c)),
                        World = parts.Length > 6 ? parts[6] : ""
                    };
                }
            }
            catch (Exception e)
            {
                // A malformed number ends reading at that line; entries parsed before it stay
                // loaded.
                CorvettePlugin.Log.LogWarning("Ship spawn points: could not read file: " + e.Message);
            }
        }

        private static void Save()
        {
            try
            {
                CultureInfo c = CultureInfo.InvariantCulture;
                var lines = new List<string>();
                foreach (KeyValuePair<long, Entry> e in s_entries)
                {
                    Entry v = e.Value;
                    // Pipes in the world name become spaces, so the name cannot add fields when
                    // read back.
                    lines.Add(string.Join("|", e.Key.ToString(c), v.UserId.ToString(c), v.Id.ToString(c), v.Position.x.ToString(c), v.Position.y.ToString(c), v.Position.z.ToString(c), (v.World ?? "").Replace('|', ' ')));
                }
                File.WriteAllLines(FilePath, lines.ToArray());
            }
            catch (Exception e)
            {
                CorvettePlugin.Log.LogWarning("Ship spawn points: could not write file: " + e.Message);
            }
        }

        /// <summary>
        /// Replaces any earlier entry for this player, so one ship at a time, and stamps it with
        /// the current world.
        /// </summary>
        public static void Set(long playerId, ZDOID ship, Vector3 position)
        {
            Load();
            s_entries[playerId] = new Entry { UserId = ship.UserID, Id = ship.ID, Position = position, World = CurrentWorld };
            Save();
        }

        public static void Remove(long playerId)
        {
            Load();
            // Writes the file only when an entry was actually removed.
            if (s_entries.Remove(playerId))
            {
                Save();
            }
        }

        public static bool IsSet(long playerId, ZDOID ship)
        {
            Load();
            // True only when the stored entry names exactly this ship; the world is not compared.
            // The mast uses this to choose between setting and clearing.
            return s_entries.TryGetValue(playerId, out Entry e) && e.UserId == ship.UserID && e.Id == ship.ID;
        }

        /// <summary>
        /// Returns false when there is no entry or it belongs to another world. Otherwise it
        /// returns true, and shipLoaded tells whether the ship's ZDO was found. If it was, the
        /// point is recomputed from the ship's current position and rotation; if not, the last
        /// cached position is used.
        /// </summary>
        public static bool TryGet(long playerId, out Vector3 point, out bool shipLoaded)
        {
            Load();
            point = Vector3.zero;
            shipLoaded = false;
            if (!s_entries.TryGetValue(playerId, out Entry e))
            {
                return false;
            }
            if (!string.IsNullOrEmpty(e.World) && e.World != CurrentWorld)
            {
                return false;
            }
            ZDO z = ZDOMan.instance != null ? ZDOMan.instance.GetZDO(new ZDOID(e.UserId, e.Id)) : null;
            if (z != null)
            {
                // The local spot is rotated into the ship's frame: a ship at (100,0,50) with no
                // rotation gives (100, 2.2, 56.8).
                point = z.GetPosition() + z.GetRotation() * SpawnLocal();
                // Updated only in memory; it reaches the file at the next Set or Remove.
                e.Position = point;
                shipLoaded = true;
            }
            else
            {
                point = e.Position;
            }
            return true;
        }

        // Just above the deck, a little behind the mast.
        private static readonly Vector3 Offset = new Vector3(0f, 0.3f, -1.2f);

        /// <summary>
        /// Ship-local spot (0, 2.2, 6.8), used both by the mast when setting and by TryGet when the
        /// ship is loaded, so both give the same place.
        /// </summary>
        public static Vector3 SpawnLocal() => ShipSpawnPoint.MastLocal + Offset;
    }

    // Press E at the mast and the ship becomes where you come back; press again to clear it.
    public class ShipSpawnPoint : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Public and static, so changing it moves the spawn spot on every ship.
        /// </summary>
        public static Vector3 MastLocal = new Vector3(0f, 1.9f, 8f);
        private ZNetView m_nview;

        private void Awake()
        {
            // GetComponentInParent searches this object and its parents, so the ship's view is
            // found when the mast is a child of the ship.
            m_nview = GetComponentInParent<ZNetView>();
        }

        private bool Mine()
        {
            if (m_nview == null || !m_nview.IsValid() || Game.instance == null)
            {
                return false;
            }
            return ShipSpawns.IsSet(Game.instance.GetPlayerProfile().GetPlayerID(), m_nview.GetZDO().m_uid);
        }

        public string GetHoverName() => Localization.instance.Localize("$oblefen_spawn_mast");

        /// <summary>
        /// Shows the clear prompt when this ship is already the player's point, otherwise the set
        /// prompt.
        /// </summary>
        public string GetHoverText() => Localization.instance.Localize("$oblefen_spawn_mast\n[<color=yellow><b>$KEY_Use</b></color>] " + (Mine() ? "$oblefen_spawn_current" : "$oblefen_spawn_set"));

        public float GetHoverOffset() => 0f;

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Only a plain press by the local player acts; holding the key does nothing.
            if (hold || !(user is Player player) || player != Player.m_localPlayer)
            {
                return false;
            }
            if (m_nview == null || !m_nview.IsValid() || Game.instance == null)
            {
                return false;
            }
            long id = Game.instance.GetPlayerProfile().GetPlayerID();
            ZDOID ship = m_nview.GetZDO().m_uid;
            if (ShipSpawns.IsSet(id, ship))
            {
                ShipSpawns.Remove(id);
                player.Message(MessageHud.MessageType.Center, "$oblefen_spawn_cleared");
            }
            else
            {
                // A world position is stored now, so a respawn still has a point when the ship is
                // out of loaded range.
                Vector3 point = m_nview.transform.TransformPoint(ShipSpawns.SpawnLocal());
                ShipSpawns.Set(id, ship, point);
                player.Message(MessageHud.MessageType.Center, "$oblefen_spawn_done");
            }
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }

    // After death the player respawns on their ship when one is set; a logout point still wins
    // otherwise. Waits for the area to load, and falls back to the default spawn if the ship is gone.
    [HarmonyPatch(typeof(Game), "FindSpawnPoint")]
    public static class ShipSpawnFindPatch
    {
        /// <summary>
        /// Returning true hands over to the game's own search. When it takes over, each call adds
        /// dt to the respawn wait and keeps the network reference position at the ship point so
        /// that area loads. It returns false, with __result false, until the load duration has
        /// passed and the area is ready.
        /// </summary>
        private static bool Prefix(Game __instance, ref Vector3 point, ref bool usedLogoutPoint, float dt, ref bool __result, ref float ___m_respawnWait, bool ___m_respawnAfterDeath, PlayerProfile ___m_playerProfile)
        {
            if (___m_playerProfile == null)
            {
                return true;
            }
            // A logout point wins only when this is not a respawn after death.
            if (!___m_respawnAfterDeath && ___m_playerProfile.HaveLogoutPoint())
            {
                return true;
            }
            long playerId = ___m_playerProfile.GetPlayerID();
            if (!ShipSpawns.TryGet(playerId, out Vector3 ship, out bool shipLoaded))
            {
                return true;
            }
            ___m_respawnWait += dt;
            usedLogoutPoint = false;
            ZNet.instance.SetReferencePosition(ship);
            if (___m_respawnWait > __instance.m_respawnLoadDuration && ZNetScene.instance.IsAreaReady(ship))
            {
                // If the ship's ZDO is still not found once the area is loaded, the entry is
                // dropped and the wait reset, and the game's own search runs this frame.
                if (!shipLoaded)
                {
                    CorvettePlugin.Log.LogInfo("Ship spawn point: ship not found, falling back to the default spawn.");
                    ShipSpawns.Remove(playerId);
                    ___m_respawnWait = 0f;
                    return true;
                }
                point = ship;
                __result = true;
                return false;
            }
            point = Vector3.zero;
            __result = false;
            return false;
        }
    }

    // Setting a bed as the spawn point clears the ship spawn point.
    [HarmonyPatch(typeof(PlayerProfile), "SetCustomSpawnPoint")]
    public static class ShipSpawnBedPatch
    {
        /// <summary>
        /// Runs after the game stores a bed spawn, so a bed and a ship point never both apply.
        /// </summary>
        private static void Postfix(PlayerProfile __instance)
        {
            ShipSpawns.Remove(__instance.GetPlayerID());
        }
    }
}
