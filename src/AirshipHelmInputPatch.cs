using HarmonyLib;

namespace Corvette
{
    // At an airship's helm, jump and crouch drive climbing and descending, so the player does not act on them.
    [HarmonyPatch(typeof(Player), "SetControls")]
    public static class AirshipHelmInputPatch
    {
        private static void Prefix(Player __instance, ref bool jump, ref bool crouch)
        {
            // The inputs are only cleared at an airship helm. Airship.Update reads the raw buttons
            // through ZInput, not these flags.
            if (!jump && !crouch) return;
            var ship = __instance.GetControlledShip();
            if (ship == null || ship.GetComponent<Airship>() == null) return;
            jump = false;
            crouch = false;
        }
    }
}
