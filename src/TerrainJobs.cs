using System.Collections;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    // Host for the short-lived coroutines the mining charges start. Lives on its own object that
    // survives scene loads and is created on first use.
    public class TerrainJobs : MonoBehaviour
    {
        static TerrainJobs s_instance;

        public static void Run(IEnumerator job)
        {
            // Unity's overloaded null check also catches a host object that was destroyed, so a
            // fresh one is created then.
            if (s_instance == null)
            {
                GameObject go = new GameObject("OBLEFEN_TerrainJobs");
                // Without this, coroutines would stop when a scene unloads mid-job.
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<TerrainJobs>();
            }
            s_instance.StartCoroutine(job);
        }
    }
}
