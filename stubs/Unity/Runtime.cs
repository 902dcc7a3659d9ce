// Stand-in for the game engine (UnityEngine): time, key input, application, debug log, and the frame runner (Frame, stand-in only).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public static class Time
{
    // The clock runs in double, as the engine's does; time is its float reading.
    public static double timeAsDouble;
    public static float time => (float)timeAsDouble;
    public static float deltaTime = 0.02f, fixedDeltaTime = 0.02f;
    public static int frameCount;
}

public enum KeyCode
{
    None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse0, Mouse1, Mouse2
}

// Key state is set by the host or a test with SetKey (stand-in only); Down/Up compare with the previous frame.
public static class Input
{
    static readonly HashSet<KeyCode> s_down = new(), s_last = new();
    public static void SetKey(KeyCode key, bool down) => _ = down ? s_down.Add(key) : s_down.Remove(key);
    public static bool GetKey(KeyCode key) => s_down.Contains(key);
    public static bool GetKeyDown(KeyCode key) => s_down.Contains(key) && !s_last.Contains(key);
    public static bool GetKeyUp(KeyCode key) => !s_down.Contains(key) && s_last.Contains(key);

    internal static void EndFrame()
    {
        s_last.Clear();
        s_last.UnionWith(s_down);
    }

    internal static void Reset()
    {
        s_down.Clear();
        s_last.Clear();
    }
}

public static class Application
{
    public static string dataPath = "";
}

public static class Debug
{
    public static void Log(object message) => System.Console.WriteLine(message);
    public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => System.Console.Error.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => System.Console.Error.WriteLine(exception);
}

// Runs frames (stand-in only): Start once, FixedUpdate, Update, LateUpdate, coroutines, deferred destroys, then time advances.
public static class Frame
{
    internal static readonly List<MonoBehaviour> s_behaviours = new();
    internal static readonly List<Coroutine> s_coroutines = new();
    static readonly string[] s_phases = ["FixedUpdate", "Update", "LateUpdate"];
    static bool s_inStep;

    public static void Run(int frames, float deltaTime = 0.02f)
    {
        for (int i = 0; i < frames; i++) Step(deltaTime);
    }

    public static void Step(float deltaTime = 0.02f)
    {
        Time.deltaTime = Time.fixedDeltaTime = deltaTime;
        s_inStep = true;
        var all = s_behaviours.ToArray();
        foreach (var b in all)
        {
            if (b.uStarted || b.uDead || !b.uAwoken || !b.isActiveAndEnabled) continue;
            b.uStarted = true;
            Object.uCall(b, "Start");
        }
        foreach (var phase in s_phases)
            foreach (var b in all)
                if (b.uStarted && !b.uDead && b.isActiveAndEnabled) Object.uCall(b, phase);
        foreach (var co in s_coroutines.ToArray())
        {
            if (!co.owner || !co.owner.gameObject.activeInHierarchy) co.done = true;
            else if (co.frame != Time.frameCount) Advance(co);
        }
        s_coroutines.RemoveAll(c => c.done);
        s_inStep = false;
        Time.timeAsDouble += deltaTime;
        Time.frameCount++;
        Object.uFlush();
        Input.EndFrame();
    }

    public static void Reset()
    {
        foreach (var g in GameObject.s_all.ToArray()) if (g && g.transform.uParent is null) Object.DestroyImmediate(g);
        GameObject.s_all.Clear();
        s_behaviours.Clear();
        s_coroutines.Clear();
        Object.s_pending.Clear();
        (Time.timeAsDouble, Time.frameCount, Time.deltaTime, Time.fixedDeltaTime) = (0d, 0, 0.02f, 0.02f);
        Input.Reset();
    }

    // Runs a coroutine until it yields something that waits: null/other yields wait a frame, WaitForSeconds waits for
    // Time.time, a Coroutine waits for it to finish, a nested IEnumerator runs in place.
    internal static void Advance(Coroutine co)
    {
        co.frame = s_inStep ? Time.frameCount : -1;
        while (!co.done && (co.wait is null || co.wait.done) && Time.time >= co.until)
        {
            co.wait = null;
            var top = co.stack.Peek();
            bool moved;
            try { moved = top.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e);
                co.done = true;
                return;
            }
            if (!moved)
            {
                co.stack.Pop();
                co.done = co.stack.Count == 0;
                continue;
            }
            switch (top.Current)
            {
                case WaitForSeconds w: co.until = Time.time + w.seconds; return;
                case Coroutine c: co.wait = c; break;
                case IEnumerator e: co.stack.Push(e); break;
                default: return;
            }
        }
    }
}
