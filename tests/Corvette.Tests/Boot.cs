// The names every test file uses, and the shared helpers below.
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using BepInEx.Configuration;
global using Corvette.Example;
global using UnityEngine;
global using Xunit;
global using Object = UnityEngine.Object;
global using static Corvette.Tests.Shared;
using System.Reflection;

// Every test boots the one game of the process through the example host's start-up class, so
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Corvette.Tests;

// Helpers the test classes share; every test file sees them by the global using above. A class's
// own member of the same name comes first.
public static class Shared
{
    // ---- Undo ----

    // Sets the config entry and adds to the undo list what puts its old value back.
    public static void Set<T>(List<Action> undo, ConfigEntry<T> entry, T value)
    {
        T old = entry.Value;
        undo.Add(() => entry.Value = old);
        entry.Value = value;
    }

    // Runs the undo list, the last added first.
    public static void Undo(List<Action> undo)
    {
        for (int i = undo.Count - 1; i >= 0; i--) undo[i]();
    }

    // The object, destroyed when the undo list runs.
    public static GameObject Track(List<Action> undo, GameObject go)
    {
        undo.Add(() => Object.DestroyImmediate(go));
        return go;
    }

    // ---- Placing and clearing up ----

    public static GameObject Place(string prefab, Vector3 pos) => Place(prefab, pos, Quaternion.identity);

    public static GameObject Place(string prefab, Vector3 pos, Quaternion rotation) =>
        Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), pos, rotation);

    // Places the prefab and keeps it in the list, for DestroyAll.
    public static GameObject Place(List<GameObject> made, string prefab, Vector3 pos)
    {
        GameObject go = Place(prefab, pos);
        made.Add(go);
        return go;
    }

    // A creature of the prefab with 10000 health, kept in the list.
    public static Character SpawnSturdy(List<GameObject> made, string prefab, Vector3 pos)
    {
        Character c = Place(made, prefab, pos).GetComponent<Character>();
        c.SetMaxHealth(10000f);
        c.SetHealth(10000f);
        return c;
    }

    public static void DestroyAll(List<GameObject> made)
    {
        foreach (GameObject go in made) if (go) Object.DestroyImmediate(go);
    }

    // Every root object within 500 m (in x) of the region's x, but the player.
    public static void ClearRegion(float x, Player player)
    {
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
            if (go && go.transform.parent == null && go != player.gameObject && Mathf.Abs(go.transform.position.x - x) < 500f) Object.DestroyImmediate(go);
    }

    // ---- The player ----

    // What the player may wear or hold, slot by slot (empty slots are null).
    public static ItemDrop.ItemData[] Worn(Player p) =>
        new[] { p.m_rightItem, p.m_leftItem, p.m_chestItem, p.m_legItem, p.m_helmetItem, p.m_shoulderItem, p.m_utilityItem, p.m_trinketItem, p.m_ammoItem };

    // Empty hands, no tool, nothing hovered, no station, no seat and no open inventory.
    public static void Free(Player player)
    {
        foreach (ItemDrop.ItemData item in Worn(player)) player.UnequipItem(item);
        player.SetPlaceMode(null);
        player.SetHover(null);
        player.m_doodadController = null;
        player.AttachStop();
        player.m_currentStation = null;
        if (InventoryGui.instance) InventoryGui.instance.Hide();
    }

    // Takes off and drops everything, leaves any seat and build mode, and ends a charge.
    public static Player Strip(Player p)
    {
        foreach (ItemDrop.ItemData i in p.GetInventory().GetAllItems().Concat(Worn(p)).ToArray())
            if (i != null && i.m_equipped) p.UnequipItem(i);
        if (p.IsAttached()) p.StopDoodadControl();
        p.AttachStop();
        p.SetPlaceMode(null);
        p.GetInventory().RemoveAll();
        p.GetSEMan().m_statusEffects.Clear();
        NoControls(p);
        Custodes.ChargeMult = 1f;
        Custodes.ChargeUntil = 0f;
        return p;
    }

    // Takes off what the inventory has equipped, then empties it and ends every status effect.
    public static void Bare(Player p)
    {
        foreach (ItemDrop.ItemData i in p.GetInventory().GetAllItems().ToArray()) if (i.m_equipped) p.UnequipItem(i);
        p.GetInventory().RemoveAll();
        p.GetSEMan().m_statusEffects.Clear();
    }

    // The player at the point facing +z, with no attack under way, carrying and wearing nothing.
    public static Player Unarmed(Vector3 at)
    {
        Player p = Host.Boot();
        p.m_currentAttack = null;
        foreach (ItemDrop.ItemData i in Worn(p)) p.UnequipItem(i);
        p.GetInventory().RemoveAll();
        p.transform.position = at;
        p.transform.rotation = Quaternion.identity;
        return p;
    }

    // Leaves the seat or vehicle the player controls (a mech's seat keeps its pilot through a plain leave).
    public static void Leave(Player p)
    {
        if (p.GetDoodadController() == null) return;
        Dreadnought.AllowLeave = true;
        p.StopDoodadControl();
        Dreadnought.AllowLeave = false;
    }

    // Walks up to the ship's helm, takes it and waits out the moment after taking it.
    public static void TakeHelm(Player p, Ship ship)
    {
        p.transform.position = ship.m_shipControlls.m_attachPoint.position;
        ship.m_shipControlls.Interact(p, false, false);
        Frame.Run(20);
    }

    public static ItemDrop.ItemData Give(Player p, string prefab, int amount) => p.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(prefab), amount);

    // ---- Input ----

    public static void Controls(Player p, bool attack, bool hold, bool secondary = false, bool secondaryHold = false, bool block = false) =>
        p.SetControls(Vector3.zero, attack, hold, secondary, secondaryHold, block, block, false, false, false, false);

    // Lets go of every button.
    public static void NoControls(Player p) => Controls(p, false, false);

    // One attack, pressed and held for a frame.
    public static void Swing(Player p)
    {
        Controls(p, true, true);
        Frame.Step();
        NoControls(p);
    }

    // Holds the attack button as the game's input does every frame, then lets go.
    public static void HoldAttack(Player p, float seconds)
    {
        float t0 = Time.time;
        bool first = true;
        do { Controls(p, first, true); first = false; Frame.Step(); }
        while (Time.time - t0 < seconds - 0.001f);
        NoControls(p);
    }

    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Frame.Step();
        Input.SetKey(key, false);
        Frame.Step();
    }

    // No window open that takes the keys away from the game.
    public static void CloseWindows()
    {
        if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        if (global::Console.IsVisible()) global::Console.instance.m_visible = false;
        if (Chat.instance) Chat.instance.m_focus = false;
    }

    // ---- Messages ----

    public static void EnsureHud()
    {
        if (!MessageHud.instance) new GameObject("MessageHud").AddComponent<MessageHud>();
    }

    public static string L(string token) => Localization.instance.Localize(token);
    public static string Shown => MessageHud.instance.m_lastMessage;
    public static bool Said(string token) => Shown.Contains(L(token));

    // ---- Health ----

    public static float Lost(Character c, Action act)
    {
        float before = c.GetHealth();
        act();
        return before - c.GetHealth();
    }

    // Sets the piece's saved health to the percent of its full health.
    public static void SetHealth(GameObject go, float percent) =>
        go.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_health, go.GetComponent<WearNTear>().m_health * percent / 100f);

    // ---- Private members, by reflection ----

    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // Calls the method of that name on the object (of its class or a base class), whatever its access.
    public static object Call(object target, string method, params object[] args) =>
        Member(target.GetType(), t => t.GetMethod(method, Any)).Invoke(target, args);

    public static object Get(object target, string field) => Member(target.GetType(), t => t.GetField(field, Any)).GetValue(target);

    public static void SetStatic(Type type, string field, object value) => Member(type, t => t.GetField(field, Any)).SetValue(null, value);

    // The physics engine's contact call, which the stand-in does not simulate.
    public static void Collide(Component body, Collider other) => Call(body, "OnCollisionEnter", new Collision { collider = other });

    private static T Member<T>(Type type, Func<Type, T> find) where T : MemberInfo
    {
        for (Type t = type; t != null; t = t.BaseType)
            if (find(t) is T found) return found;
        throw new MissingMemberException(type.Name);
    }
}
