using System;
using System.IO;
using System.Reflection;
using System.Threading;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace Corvette
{
    /// <summary>
    /// Freeze watchdog. The main thread marks progress once a frame (Tick) and leaves crumbs of
    /// where it is (Crumb). A background thread notices when the ticks stop for longer than
    /// FreezeMs and writes to BepInEx/Corvette-watchdog.log what the main thread was last inside:
    /// the last crumb and, with Trace, the callback or patch it entered and has not left.
    /// </summary>
    public static class Watchdog
    {
        /// <summary>
        /// Milliseconds without a Tick that count as a freeze.
        /// </summary>
        private const int FreezeMs = 3000;
        private const int PollMs = 250;

        /// <summary>
        /// Unity messages of the assembly's MonoBehaviours that Trace wraps.
        /// </summary>
        private static readonly string[] s_callbacks =
        {
            "Awake", "Start", "OnEnable", "OnDisable", "OnDestroy", "Update", "FixedUpdate", "LateUpdate", "OnGUI",
            "OnCollisionEnter", "OnCollisionStay", "OnCollisionExit", "OnTriggerEnter", "OnTriggerStay", "OnTriggerExit"
        };
        private static readonly string[] s_patchMethods = { "Prefix", "Postfix", "Finalizer" };

        // Written by the main thread, read by the watch thread; plain volatile writes keep Crumb
        // and the trace marks cheap enough for every frame and physics step.
        private static volatile string s_crumb = "";
        private static volatile MethodBase s_inside;
        private static volatile int s_tick;
        private static volatile string s_path;
        private static Thread s_thread;

        /// <summary>
        /// Starts a fresh log under the BepInEx root and the watch thread (once per process).
        /// </summary>
        public static void Start(string root)
        {
            s_path = Path.Combine(root, "Corvette-watchdog.log");
            File.WriteAllText(s_path, Stamp() + " watchdog started, freeze threshold " + FreezeMs + " ms" + Environment.NewLine);
            s_tick = Environment.TickCount;
            if (s_thread != null) return;
            s_thread = new Thread(Watch) { IsBackground = true, Name = "Corvette watchdog" };
            s_thread.Start();
        }

        /// <summary>
        /// Called by the main thread once a frame: it is alive.
        /// </summary>
        public static void Tick()
        {
            s_tick = Environment.TickCount;
        }

        /// <summary>
        /// Remembers where the main thread is; the last crumb is what a freeze report names.
        /// </summary>
        public static void Crumb(string where)
        {
            s_crumb = where;
        }

        /// <summary>
        /// Wraps the assembly's MonoBehaviour callbacks and Harmony patch methods with enter/leave
        /// marks. Methods Harmony cannot patch are skipped and counted.
        /// </summary>
        public static void Trace(Harmony harmony, Assembly assembly, ManualLogSource log)
        {
            HarmonyMethod enter = new HarmonyMethod(AccessTools.Method(typeof(Watchdog), nameof(Enter)));
            HarmonyMethod leave = new HarmonyMethod(AccessTools.Method(typeof(Watchdog), nameof(Leave)));
            int traced = 0;
            int skipped = 0;
            foreach (Type type in AccessTools.GetTypesFromAssembly(assembly))
            {
                string[] names = typeof(MonoBehaviour).IsAssignableFrom(type) ? s_callbacks
                    : type.IsDefined(typeof(HarmonyPatch), false) ? s_patchMethods : null;
                if (names == null) continue;
                foreach (MethodInfo method in type.GetMethods(AccessTools.allDeclared))
                {
                    if (Array.IndexOf(names, method.Name) < 0) continue;
                    try
                    {
                        harmony.Patch(method, prefix: enter, finalizer: leave);
                        traced++;
                    }
                    catch (Exception)
                    {
                        skipped++;
                    }
                }
            }
            log.LogInfo("Watchdog traces " + traced + " callbacks and patches (" + skipped + " could not be patched).");
        }

        /// <summary>
        /// The previous mark is kept in __state, so a traced call inside another one hands the
        /// outer mark back when it leaves.
        /// </summary>
        private static void Enter(MethodBase __originalMethod, out MethodBase __state)
        {
            __state = s_inside;
            s_inside = __originalMethod;
        }

        /// <summary>
        /// A finalizer, so the mark is also left when the traced method throws.
        /// </summary>
        private static void Leave(MethodBase __state)
        {
            s_inside = __state;
        }

        private static void Watch()
        {
            bool frozen = false;
            while (true)
            {
                Thread.Sleep(PollMs);
                int stalled = Environment.TickCount - s_tick;
                if (!frozen && stalled > FreezeMs)
                {
                    // One report per freeze; the names are read only here, off the main thread.
                    frozen = true;
                    MethodBase inside = s_inside;
                    Write("main thread frozen for " + stalled + " ms; last crumb: " + s_crumb
                        + (inside != null ? "; inside: " + inside.DeclaringType.FullName + "." + inside.Name : ""));
                }
                else if (frozen && stalled <= FreezeMs)
                {
                    frozen = false;
                    Write("main thread running again");
                }
            }
        }

        private static void Write(string line)
        {
            // An exception escaping this thread would end the process, so a failed write is dropped.
            try
            {
                File.AppendAllText(s_path, Stamp() + " " + line + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        private static string Stamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }
}
