/*
 * Tops up turrets this client owns from nearby chests, running after each turret attack update but
 * at most once every two seconds per turret. The postfix handles throttling, ownership and the
 * ammo count. TakeAmmo collects chests inside the configured radius. It keeps the nearest one that
 * is not in use, passes the guard-stone check and holds accepted ammo, claims that chest's
 * ownership and removes the items. On success the turret's ammo count and type are written to its
 * ZDO and the add-ammo effect plays.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Ballista auto-reload: a turret this client owns that is short of ammo pulls matching
    /// bolts (or, while empty, whatever its allowed-ammo list accepts) from the nearest
    /// accessible chest within range.
    /// </summary>
    [HarmonyPatch(typeof(Turret), nameof(Turret.UpdateAttack))]
    public static class BallistaReload
    {
        /// <summary>
        /// Next check time per turret. The whole map is cleared once it exceeds 512 entries, which
        /// makes every turret due at once.
        /// </summary>
        private static readonly Dictionary<Turret, float> s_nextCheck = new Dictionary<Turret, float>();
        /// <summary>
        /// Shared buffer; colliders beyond 256 in one query are ignored.
        /// </summary>
        private static readonly Collider[] s_colliders = new Collider[256];
        /// <summary>
        /// A chest with several colliders is considered only once.
        /// </summary>
        private static readonly HashSet<Container> s_seen = new HashSet<Container>();
        private const float CheckInterval = 2f;

        /// <summary>Layers searched for chests.</summary>
        private static int s_mask;

        private static void Postfix(Turret __instance)
        {
            if (!CorvettePlugin.BallistaAutoReload.Value || __instance.m_maxAmmo <= 0)
            {
                return;
            }
            float now = Time.time;
            // The throttle is stored before the ownership check, so turrets owned elsewhere are
            // also re-examined only every two seconds.
            if (s_nextCheck.TryGetValue(__instance, out float next) && now < next)
            {
                return;
            }
            if (s_nextCheck.Count > 512)
            {
                s_nextCheck.Clear();
            }
            s_nextCheck[__instance] = now + CheckInterval;

            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                return;
            }
            int ammo = __instance.GetAmmo();
            // Example: max 20 with 5 loaded gives 15 missing.
            int missing = __instance.m_maxAmmo - ammo;
            if (missing <= 0)
            {
                return;
            }
            // A partly loaded turret takes only its loaded type; an empty one takes anything in
            // its allowed list.
            string requiredType = ammo > 0 ? __instance.GetAmmoType() : null;
            if (!TakeAmmo(__instance, requiredType, missing, out string type, out int taken))
            {
                return;
            }
            ZDO zdo = nview.GetZDO();
            // Example: 5 loaded plus 10 taken writes 15; the rest is fetched on a later check.
            zdo.Set(ZDOVars.s_ammo, ammo + taken, false);
            zdo.Set(ZDOVars.s_ammoType, type);
            __instance.m_addAmmoEffect.Create(__instance.transform.position, __instance.transform.rotation, null, 1f, -1, default(ZDOID));
        }

        /// <summary>
        /// The search-and-take half: finds the nearest usable chest holding accepted ammo and
        /// removes up to the wanted count from it.
        /// </summary>
        private static bool TakeAmmo(Turret turret, string requiredType, int wanted, out string type, out int taken)
        {
            type = null;
            taken = 0;
            if (s_mask == 0)
            {
                // Layer mask is built once, on first use.
                s_mask = LayerMask.GetMask("piece", "piece_nonsolid", "item", "vehicle", "Default");
            }
            Vector3 origin = turret.transform.position;
            int count = Physics.OverlapSphereNonAlloc(origin, CorvettePlugin.BallistaReloadRange.Value, s_colliders, s_mask);
            Container best = null;
            ItemDrop.ItemData bestAmmo = null;
            float bestDistance = float.MaxValue;
            s_seen.Clear();
            for (int i = 0; i < count; i++)
            {
                Container container = s_colliders[i].GetComponentInParent<Container>();
                if (container == null || !s_seen.Add(container))
                {
                    continue;
                }
                float distance = Vector3.Distance(container.transform.position, origin);
                // The cheap distance test comes before the network and access checks; on equal
                // distance the first chest found is kept.
                if (distance >= bestDistance || container.IsInUse())
                {
                    continue;
                }
                ZNetView view = container.GetComponent<ZNetView>() ?? container.GetComponentInParent<ZNetView>();
                // Chests whose ZDO marks them as in use are skipped.
                if (view == null || !view.IsValid() || view.GetZDO().GetInt(ZDOVars.s_inUse, 0) == 1)
                {
                    continue;
                }
                // Chests flagged for guard stones need access at their position.
                if (container.m_checkGuardStone && !PrivateArea.CheckAccess(container.transform.position, 0f, false, false))
                {
                    continue;
                }
                Inventory inventory = container.GetInventory();
                if (inventory == null)
                {
                    continue;
                }
                ItemDrop.ItemData found = FindAmmo(turret, inventory, requiredType);
                if (found != null)
                {
                    best = container;
                    bestAmmo = found;
                    bestDistance = distance;
                }
            }
            if (best == null)
            {
                return false;
            }
            ZNetView owner = best.GetComponent<ZNetView>() ?? best.GetComponentInParent<ZNetView>();
            if (owner == null || !owner.IsValid())
            {
                return false;
            }
            // The chest's ownership is claimed before its inventory is edited.
            if (!owner.IsOwner())
            {
                owner.ClaimOwnership();
            }
            type = bestAmmo.m_dropPrefab.name;
            // Only the single stack found is used. Example: wanting 15 from a stack of 10 takes
            // 10.
            taken = Mathf.Min(wanted, bestAmmo.m_stack);
            // If the removal fails, the postfix writes nothing.
            return best.GetInventory().RemoveItem(bestAmmo, taken);
        }

        private static ItemDrop.ItemData FindAmmo(Turret turret, Inventory inventory, string requiredType)
        {
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item.m_dropPrefab == null)
                {
                    continue;
                }
                string name = item.m_dropPrefab.name;
                // A null requiredType accepts any allowed ammo.
                if (requiredType != null && name != requiredType)
                {
                    continue;
                }
                // Matches drop prefab names against the allowed ammo prefabs; the first match in
                // inventory order wins.
                foreach (Turret.AmmoType allowed in turret.m_allowedAmmo)
                {
                    if (allowed.m_ammo != null && allowed.m_ammo.name == name)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
    }
}
