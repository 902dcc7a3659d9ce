using System.Collections.Generic;
using UnityEngine;

namespace Corvette
{
    // Process-lifetime cache of per-vehicle component lookups that would otherwise run every
    // frame/tick. Ship is the parent of every vehicle type, so one cache serves corvette/skiff/
    // airship/dreadnought/stormraven alike. Dead entries are purged (at most every 30s, once the
    // cache holds more than 32) so long sessions stay bounded.
    public static class VehicleCache
    {
        static readonly Dictionary<Ship, Info> s_map = new Dictionary<Ship, Info>();
        static float s_purge;

        public sealed class Info
        {
            public Airship Airship;
            public Dreadnought Dreadnought;
            public Stormraven Stormraven;
            public CorvetteHull Hull;
            public IFloatPlane Plane;
        }

        public static Info Get(Ship ship)
        {
            if (ship == null) return null;
            // Lookups of a known ship return the first result unchanged, even if components are
            // added later.
            if (s_map.TryGetValue(ship, out Info info)) return info;

            // Purges run only on a miss, so a cache that stops growing is never swept.
            if (Time.time > s_purge && s_map.Count > 32)
            {
                s_purge = Time.time + 30f;
                List<Ship> dead = new List<Ship>();
                // Destroyed Unity objects compare equal to null, which is how dead keys are found.
                foreach (Ship key in s_map.Keys) if (key == null) dead.Add(key);
                foreach (Ship key in dead) s_map.Remove(key);
            }

            info = new Info();
            info.Airship = ship.GetComponent<Airship>();
            info.Dreadnought = ship.GetComponent<Dreadnought>();
            info.Stormraven = ship.GetComponent<Stormraven>();
            info.Hull = ship.GetComponent<CorvetteHull>();
            info.Plane = ship.GetComponent<IFloatPlane>();
            s_map[ship] = info;
            return info;
        }
    }
}
