using HarmonyLib;

namespace Corvette
{
    // Charges and blasting jelly are piece traps; when the config asks for it, traps no longer
    // trigger on players.
    [HarmonyPatch(typeof(Trap), "Awake")]
    public static class TrapSafetyPatch
    {
        static void Postfix(Trap __instance)
        {
            // Applied at Awake, so traps that already exist keep their setting until they are
            // loaded again.
            if (CorvettePlugin.TrapsIgnorePlayers.Value)
                __instance.m_triggeredByPlayers = false;
        }
    }
}
