using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Rebuild the merged table before the game checks which of its pieces are available.
    [HarmonyPatch(typeof(PieceTable), "UpdateAvailable")]
    public static class UniversalHammerTablePatch
    {
        static void Prefix(PieceTable __instance)
        {
            if (UniversalHammer.Table != null && __instance == UniversalHammer.Table)
                UniversalHammer.Refresh();
        }
    }

    // All requirement gates (resources, station, workbench level) report satisfied under the hammer.
    [HarmonyPatch(typeof(Player), "HaveRequirements",
        new System.Type[] { typeof(Piece), typeof(Player.RequirementMode) })]
    public static class UniversalHammerRequirementsPatch
    {
        static bool Prefix(Player __instance, Piece piece, Player.RequirementMode mode, ref bool __result)
        {
            // Known-checks keep their normal answer, so only the usability gates are bypassed.
            if (mode == Player.RequirementMode.IsKnown || !UniversalHammer.Using(__instance)) return true;
            // Pieces of a DLC that isn't installed stay gated.
            if (piece != null && piece.m_dlc.Length > 0 && !DLCMan.instance.IsDLCInstalled(piece.m_dlc))
                return true;
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "ConsumeResources",
        new System.Type[] { typeof(Piece.Requirement[]), typeof(int), typeof(int), typeof(int) })]
    public static class UniversalHammerConsumePatch
    {
        // Resources are still consumed outside place mode, such as for crafting, and for other
        // tools.
        static bool Prefix(Player __instance) =>
            !__instance.InPlaceMode() || !UniversalHammer.Using(__instance); // free placement only
    }

    // Pieces can be removed anywhere with the hammer.
    [HarmonyPatch(typeof(Player), "CheckCanRemovePiece")]
    public static class UniversalHammerStationPatch
    {
        static bool Prefix(Player __instance, ref bool __result)
        {
            if (!UniversalHammer.Using(__instance)) return true;
            __result = true; // remove anywhere
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), "Repair")]
    public static class UniversalHammerRepairPatch
    {
        /// <summary>
        /// Private player fields are reached by reflection; the names must match the game's fields.
        /// </summary>
        static readonly AccessTools.FieldRef<Player, int> RayMask = AccessTools.FieldRefAccess<Player, int>("m_removeRayMask");
        static readonly AccessTools.FieldRef<Player, float> MaxDist = AccessTools.FieldRefAccess<Player, float>("m_maxPlaceDistance");
        static readonly AccessTools.FieldRef<Player, Transform> Eye = AccessTools.FieldRefAccess<Player, Transform>("m_eye");
        static readonly MethodInfo BuildStamina = AccessTools.Method(typeof(Player), "GetBuildStamina");
        // When no piece is hovered, casts the repair ray from the camera itself and repairs the WearNTear
        // it hits within placing range and private-area access - no station required.
        static bool Prefix(Player __instance, ItemDrop.ItemData toolItem)
        {
            // A hovered piece goes through the normal repair path instead.
            if (!UniversalHammer.Using(__instance) || __instance.GetHoveringPiece() != null) return true;
            if (GameCamera.instance == null) return true;
            if (!Physics.Raycast(GameCamera.instance.transform.position, GameCamera.instance.transform.forward,
                    out RaycastHit hit, 50f, RayMask(__instance)))
            {
                return true;
            }
            // Ray length is 50, but the hit must still lie within the player's own placing
            // distance, measured from the eye.
            if (Vector3.Distance(Eye(__instance).position, hit.point) > MaxDist(__instance)) return true;

            WearNTear wnt = hit.collider.GetComponentInParent<WearNTear>();
            // Returning true on no piece or no access lets the normal repair run and report.
            if (wnt == null || !PrivateArea.CheckAccess(wnt.transform.position, 0f, true, false)) return true;
            if (wnt.Repair())
            {
                __instance.Message(MessageHud.MessageType.TopLeft,
                    Localization.instance.Localize("$msg_repaired", wnt.name.Replace("(Clone)", "")));
                // Stamina is charged only on a successful repair, and only if the method was
                // found.
                if (BuildStamina != null)
                    __instance.UseStamina((float)BuildStamina.Invoke(__instance, null));
            }
            else
            {
                __instance.Message(MessageHud.MessageType.TopLeft,
                    wnt.name.Replace("(Clone)", "") + " $msg_doesnotneedrepair");
            }
            return false;
        }
    }

}
