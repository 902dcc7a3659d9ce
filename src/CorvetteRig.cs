using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // The square rig CreateShip builds (a YardPivot per yard line, each holding its SailFull): the
    // sails drop with the ship's sail state, half at half sail and whole at full, and the yards
    // brace round to the wind while sail is set. The ship's own Drakkar sail is removed, so this is
    // the only sail shown.
    public class CorvetteRig : MonoBehaviour
    {
        private const float DropRate = 0.5f;   // share of the sail let out or taken in per second
        private const float BraceRate = 30f;   // degrees per second the yards turn
        private const float MaxBrace = 45f;

        private Ship m_ship;
        private readonly List<Transform> m_yards = new List<Transform>();
        private readonly List<Transform> m_sails = new List<Transform>();
        private readonly List<Vector3> m_sailScales = new List<Vector3>();
        private float m_drop;

        private void Awake()
        {
            m_ship = GetComponent<Ship>();
            Transform corvette = transform.Find("corvette");
            if (corvette == null) return;
            foreach (Transform pivot in corvette)
            {
                if (pivot.name != "YardPivot") continue;
                Transform sail = pivot.Find("SailFull");
                if (sail == null) continue;
                m_yards.Add(pivot);
                m_sails.Add(sail);
                // The built scale is the sail fully let out; the drop scales its height.
                m_sailScales.Add(sail.localScale);
            }
        }

        private void Update()
        {
            if (m_ship == null || m_yards.Count == 0) return;
            Ship.Speed speed = m_ship.GetSpeedSetting();
            float want = speed == Ship.Speed.Full ? 1f : speed == Ship.Speed.Half ? 0.5f : 0f;
            m_drop = Mathf.MoveTowards(m_drop, want, DropRate * Time.deltaTime);

            // With sail set the yards turn their face toward the wind's heading, at most 45° off
            // square; furled they come back square.
            float yaw = 0f;
            if (want > 0f && EnvMan.instance != null)
            {
                Vector3 wind = transform.InverseTransformDirection(EnvMan.instance.GetWindDir());
                yaw = Mathf.Clamp(Mathf.Atan2(wind.x, wind.z) * Mathf.Rad2Deg, -MaxBrace, MaxBrace);
            }
            Quaternion brace = Quaternion.Euler(0f, yaw, 0f);
            for (int i = 0; i < m_yards.Count; i++)
            {
                m_yards[i].localRotation = Quaternion.RotateTowards(m_yards[i].localRotation, brace, BraceRate * Time.deltaTime);
                Vector3 full = m_sailScales[i];
                m_sails[i].localScale = new Vector3(full.x, full.y * m_drop, full.z);
                bool shown = m_drop > 0.01f;
                if (m_sails[i].gameObject.activeSelf != shown) m_sails[i].gameObject.SetActive(shown);
            }
        }
    }

    // Downwind the Corvette outsails the Drakkar: with the wind dead astern its sail force is
    // scaled so its speed is DownwindSpeed times the Drakkar's, fading to unchanged at a beam wind
    // and staying unchanged upwind. Airships are left to their own steam thrust.
    [HarmonyPatch(typeof(Ship), "GetSailForce")]
    public static class CorvetteRigSailPatch
    {
        private static void Postfix(Ship __instance, ref Vector3 __result)
        {
            var v = VehicleCache.Get(__instance);
            if (v.Hull == null || v.Airship != null || EnvMan.instance == null) return;
            float astern = Mathf.Max(0f, Vector3.Dot(EnvMan.instance.GetWindDir(), __instance.transform.forward));
            float speed = Mathf.Lerp(1f, CorvettePlugin.DownwindSpeed.Value, astern);
            // Water drag grows with the square of speed, so the force is scaled by the square of
            // the speed multiple, as the airship's thrust is: 2x the speed astern takes 4x the
            // force.
            __result *= speed * speed;
        }
    }
}
