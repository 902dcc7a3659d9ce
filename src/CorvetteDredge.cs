using Jotunn.Managers;
using UnityEngine;

namespace Corvette
{
    // Reverse dredging: while the ship is in reverse, every half second the owner digs the
    // terrain that reaches the keel, so a ship run onto a shoal can back off it. The keel is the
    // bottom of the hull's collider boxes, sampled every 2 m from stern to bow on the centreline.
    public class CorvetteDredge : MonoBehaviour
    {
        private const string DigOp = "digg_v3";
        private const float Interval = 0.5f;
        private const float Spacing = 2f;

        private ZNetView m_nview;
        private Ship m_ship;
        private float m_keelY = float.MaxValue;
        private float m_aft = float.MaxValue;
        private float m_fore = float.MinValue;
        private float m_timer;

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_ship = GetComponent<Ship>();
            // The boxes sit directly under corvette/colliders, whose parents are unmoved, so their
            // local positions are in the ship's frame. Box yaw and pitch are ignored.
            Transform colliders = transform.Find("corvette/colliders");
            if (colliders == null) return;
            foreach (BoxCollider box in colliders.GetComponentsInChildren<BoxCollider>())
            {
                Vector3 c = box.transform.localPosition + box.center;
                m_keelY = Mathf.Min(m_keelY, c.y - box.size.y * 0.5f);
                m_aft = Mathf.Min(m_aft, c.z - box.size.z * 0.5f);
                m_fore = Mathf.Max(m_fore, c.z + box.size.z * 0.5f);
            }
        }

        private void Update()
        {
            // Only the owner digs, so each dig happens once for everyone.
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || m_ship == null) return;
            m_timer -= Time.deltaTime;
            if (m_timer > 0f) return;
            m_timer = Interval;
            if (!CorvettePlugin.ReverseDredge.Value || m_ship.GetSpeedSetting() != Ship.Speed.Back || ZoneSystem.instance == null) return;
            GameObject op = PrefabManager.Instance.GetPrefab(DigOp);
            if (op == null) return;
            // With no boxes found the aft end lies past the bow and nothing is sampled.
            for (float z = m_aft; z <= m_fore; z += Spacing)
            {
                Vector3 keel = transform.TransformPoint(new Vector3(0f, m_keelY, z));
                float ground = ZoneSystem.instance.GetGroundHeight(keel);
                // Ground below the keel is left alone, as is ground the player may not build on.
                if (ground < keel.y || !PrivateArea.CheckAccess(keel, 0f, false, false)) continue;
                Instantiate(op, new Vector3(keel.x, ground, keel.z), Quaternion.identity);
            }
        }
    }
}
