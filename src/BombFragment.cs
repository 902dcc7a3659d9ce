using UnityEngine;

namespace Corvette
{
    // Lives on thermite/dread debris projectiles. On hit it starts a blaze if FireSeconds is set and
    // splits once into the next generation of fragments, until MaxGeneration is reached.
    public class BombFragment : MonoBehaviour
    {
        public int Generation;
        public int SplitCount;
        public int MaxGeneration;
        public bool Split;
        public float FireSeconds;
    }

    [HarmonyLib.HarmonyPatch(typeof(Projectile), "OnHit")]
    public static class BombFragmentSplitPatch
    {
        static void Postfix(Projectile __instance)
        {
            BombFragment frag = __instance.GetComponent<BombFragment>();
            // The Split flag makes a fragment act once; a projectile that reports several hits
            // spawns neither a second blaze nor a second generation.
            if (frag == null || frag.Split) return;
            frag.Split = true;

            if (frag.FireSeconds > 0f)
                DreadFireField.Ignite(__instance.transform.position, null, frag.FireSeconds, true);

            // Each generation spawns SplitCount fragments, so with SplitCount 3 and MaxGeneration
            // 2 one split yields 3, then 9, before spawning stops.
            if (frag.Generation >= frag.MaxGeneration) return;
            // Raised half a unit so the new fragments do not start inside the surface that was
            // just hit.
            ThermiteBomb.SpawnFragments(__instance.transform.position + Vector3.up * 0.5f, frag.Generation + 1,
                frag.SplitCount, 10f, 20f, frag.SplitCount, frag.MaxGeneration, 0f);
        }
    }
}
