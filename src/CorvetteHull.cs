using UnityEngine;

namespace Corvette
{
    // Float profile of a ship built by CreateShip: the centre of mass and the water level offset
    // are applied when the ship loads, so a changed WaterlineOffset or BowTrim reaches only ships
    // loaded after it. The helm camera and VehicleCache also use this component to tell these
    // ships apart.
    public class CorvetteHull : MonoBehaviour
    {
        public Vector3 CenterOfMass;
        public float BaseWaterLevelOffset;

        private void Awake()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            Ship ship = GetComponent<Ship>();
            // Airships steer their own height from the centre of mass less this offset, so the
            // Corvette's waterline and trim settings are left off them.
            bool corvette = GetComponent<Airship>() == null;
            if (body != null)
            {
                // Moving the centre of mass aft sinks the stern and lifts the bow: a BowTrim of
                // 1.5 puts it 1.5 m behind the hull's centre.
                body.centerOfMass = CenterOfMass + (corvette ? new Vector3(0f, 0f, -CorvettePlugin.BowTrim.Value) : Vector3.zero);
            }
            if (ship != null)
            {
                // A larger offset raises the water the hull floats on, so the ship sits higher.
                ship.m_waterLevelOffset = BaseWaterLevelOffset + (corvette ? CorvettePlugin.WaterlineOffset.Value : 0f);
            }
        }
    }
}
