/*
 * Tracks workshops in a static list, so a caller can find the nearest one to a point or the one a
 * player is using. It counts and removes materials across the player's inventory and the
 * workshop's chest. A separate interactable forwards use to the workshop's crafting station.
 * Instances join the list in Awake only when they have a ZDO, and leave it when destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Corvette
{
    // A crafting station on a ship with a chest beside it. Materials are counted and taken
    // from the player first and then from the chest.
    public class ShipWorkshop : MonoBehaviour
    {
        /// <summary>
        /// Localization key used for the hover name and text.
        /// </summary>
        public const string Token = "$oblefen_shipworkshop";
        public const int Level = 10;
        public static readonly List<ShipWorkshop> All = new List<ShipWorkshop>();

        public CraftingStation Station;
        public Container Chest;

        private void Awake()
        {
            Station = GetComponent<CraftingStation>();
            // The chest must be a child named piece_chest; without one, Chest stays null and only
            // the player's inventory is used.
            Transform c = transform.Find("piece_chest");
            Chest = c ? c.GetComponent<Container>() : null;
            ZNetView nview = GetComponent<ZNetView>();
            // Objects without a ZDO are kept out of the list, so Nearest only sees networked
            // workshops.
            if (nview == null || nview.GetZDO() == null)
            {
                return;
            }
            All.Add(this);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        public static ShipWorkshop Of(CraftingStation station)
        {
            return station != null ? station.GetComponent<ShipWorkshop>() : null;
        }

        /// <summary>
        /// Returns null when none is in range; a workshop exactly at the range distance is excluded
        /// because the test is strict.
        /// </summary>
        public static ShipWorkshop Nearest(Vector3 point)
        {
            // The closest workshop within range.
            float range = CorvettePlugin.WorkshopRange.Value;
            ShipWorkshop best = null;
            float bestDist = float.MaxValue;
            foreach (ShipWorkshop ws in All)
            {
                // Entries whose object has been destroyed compare equal to null in Unity and are
                // skipped.
                if (ws == null || ws.Station == null)
                {
                    continue;
                }
                float d = Vector3.Distance(ws.transform.position, point);
                if (d < range && d < bestDist)
                {
                    best = ws;
                    bestDist = d;
                }
            }
            return best;
        }

        public static ShipWorkshop Current(Player player)
        {
            return player ? Of(player.GetCurrentCraftingStation()) : null;
        }

        public Inventory ChestInventory => Chest ? Chest.GetInventory() : null;

        /// <summary>
        /// Sums both inventories, the same sources Consume draws from.
        /// </summary>
        public int CountAll(Player player, string itemName)
        {
            int n = player.GetInventory().CountItems(itemName);
            Inventory chest = ChestInventory;
            if (chest != null)
            {
                n += chest.CountItems(itemName);
            }
            return n;
        }

        /// <summary>
        /// Takes from the player up to what they carry, then the rest from the chest. Example: for
        /// 10 items with 6 carried, it removes 6 from the player and 4 from the chest.
        /// </summary>
        public void Consume(Player player, string itemName, int amount, int itemQuality)
        {
            int fromPlayer = Mathf.Min(amount, player.GetInventory().CountItems(itemName));
            if (fromPlayer > 0)
            {
                player.GetInventory().RemoveItem(itemName, fromPlayer, itemQuality);
            }
            int fromChest = amount - fromPlayer;
            Inventory chest = ChestInventory;
            if (fromChest <= 0 || chest == null)
            {
                return;
            }
            ZNetView nview = Chest.GetComponentInParent<ZNetView>();
            // Claims the chest's network object when another peer owns it, before changing its
            // inventory.
            if (nview != null && nview.IsValid() && !nview.IsOwner())
            {
                nview.ClaimOwnership();
            }
            chest.RemoveItem(itemName, fromChest, itemQuality);
        }
    }

    // Its own Interactable on the workshop, passing use on to the ship's crafting station.
    public class ShipWorkshopInteract : MonoBehaviour, Hoverable, Interactable
    {
        private ShipWorkshop m_workshop;

        private void Awake()
        {
            m_workshop = GetComponentInParent<ShipWorkshop>();
        }

        public string GetHoverName() => Localization.instance.Localize(ShipWorkshop.Token);

        public string GetHoverText() => Localization.instance.Localize(ShipWorkshop.Token + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");

        public float GetHoverOffset() => 0f;

        /// <summary>
        /// Holding the key is ignored; otherwise the station's own Interact result is returned.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold || m_workshop == null || m_workshop.Station == null)
            {
                return false;
            }
            return m_workshop.Station.Interact(user, hold, alt);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}
