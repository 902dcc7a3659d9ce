/*
 * Helpers for pets made from bosses. DropEgg turns a boss character into an egg item whose custom
 * data records the boss prefab, display name and world-boss flag. SpawnPet instantiates a creature
 * and writes the pet fields into its ZDO. MakeItem and Get create and read item custom data, while
 * TrophyOf, CreatureName and RandomColor derive values from prefab names or seeds.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Corvette;

public static class Pets
{
    // Custom data keys for eggs and cores.
    public const string EggPrefabKey = "oblefen_egg_prefab", EggNameKey = "oblefen_egg_name", EggWorldKey = "oblefen_egg_world";
    public const string CorePrefabKey = "oblefen_core_prefab", CoreNameKey = "oblefen_core_name", CoreOwnerKey = "oblefen_core_owner", CoreWorldKey = "oblefen_core_world", CoreDeadKey = "oblefen_core_dead", CorePetNameKey = "oblefen_core_petname";
    public const string HatchStartKey = "oblefen_hatch_start";

    // World bosses, keyed by prefab name.
    public static readonly Dictionary<string, string> WorldBosses = new()
    {
        { "Eikthyr", "GP_Eikthyr" }, { "gd_king", "GP_TheElder" }, { "Bonemass", "GP_Bonemass" }, { "Dragon", "GP_Moder" },
        { "GoblinKing", "GP_Yagluth" }, { "SeekerQueen", "GP_Queen" }, { "Fader", "GP_Fader" }
    };
    /// <summary>
    /// World bosses are recognised by prefab name alone; this check reads only the dictionary's
    /// keys.
    /// </summary>
    public static bool IsWorldBoss(string prefab) => WorldBosses.ContainsKey(prefab);

    public static ItemDrop.ItemData? MakeItem(string prefab, Dictionary<string, string> data)
    {
        GameObject? go = PrefabManager.Instance.GetPrefab(prefab);
        ItemDrop? drop = go ? go!.GetComponent<ItemDrop>() : null;
        if(!drop) return null;
        // The prefab's item data is cloned, then set to a single quality-1 item with its own copy
        // of the data, so later edits to the passed dictionary do not reach the item.
        ItemDrop.ItemData it = drop!.m_itemData.Clone();
        it.m_dropPrefab = go;
        it.m_stack = 1;
        it.m_quality = 1;
        it.m_customData = new Dictionary<string, string>(data);
        return it;
    }
    /// <summary>
    /// Returns null when the item, its custom data or the key is missing.
    /// </summary>
    public static string? Get(ItemDrop.ItemData? item, string key) => item?.m_customData is not null && item.m_customData.TryGetValue(key, out string? v) ? v : null;
    /// <summary>
    /// Eggs and cores are recognised by their shared name token, not by their custom data.
    /// </summary>
    public static bool IsEgg(ItemDrop.ItemData? item) => item is not null && item.m_shared.m_name == "$item_oblefen_chaosegg";
    public static bool IsCore(ItemDrop.ItemData? item) => item is not null && item.m_shared.m_name == "$item_oblefen_soulcore";
    public static void DropEgg(Character boss, string bossName)
    {
        string prefab = Utils.GetPrefabName(boss.gameObject);
        // An empty boss name falls back to the creature's localized name, and the world flag is
        // stored as "1" or "0".
        Dictionary<string, string> data = new()
        {
            { EggPrefabKey, prefab },
            { EggNameKey, string.IsNullOrEmpty(bossName) ? CreatureName(prefab) : bossName },
            { EggWorldKey, IsWorldBoss(prefab) ? "1" : "0" }
        };
        ItemDrop.ItemData? egg = MakeItem("OBLEFEN_ChaosEgg", data);
        // The egg appears one unit above the boss's center point.
        if(egg is not null) ItemDrop.DropItem(egg!, 1, boss.GetCenterPoint() + Vector3.up, Quaternion.identity);
    }

    /// <summary>
    /// Spawns the creature and marks it as a pet in its ZDO.
    /// </summary>
    public static GameObject? SpawnPet(string prefab, string bossName, string owner, bool world, string petName, Vector3 pos, Color color)
    {
        GameObject? tpl = PrefabManager.Instance.GetPrefab(prefab);
        if(!tpl) return null;
        GameObject pet = UnityEngine.Object.Instantiate(tpl!, pos, Quaternion.identity);
        ZNetView? nview = pet.GetComponent<ZNetView>();
        // Pet fields are written only when the spawned object has a valid network view, and the
        // level always comes from the PetLevel setting.
        if(nview && nview!.IsValid())
        {
            ZDO z = nview.GetZDO();
            z.Set("oblefen_pet", 1);
            z.Set("oblefen_pet_prefab", prefab);
            z.Set("oblefen_pet_boss", bossName ?? "");
            z.Set("oblefen_pet_owner", owner ?? "");
            z.Set("oblefen_pet_world", world ? 1 : 0);
            z.Set("oblefen_pet_color", ColorUtility.ToHtmlStringRGB(color));
            z.Set(ZDOVars.s_level, CorvettePlugin.PetLevel.Value);
            if(!string.IsNullOrEmpty(petName)) z.Set(ZDOVars.s_tamedName, petName);
        }
        PetMark.Apply(pet, true);
        return pet;
    }

    /// <summary>
    /// The same seed string always gives the same hue, at saturation 0.75 and value 0.9.
    /// </summary>
    public static Color RandomColor(string seed) => Color.HSVToRGB((float)new System.Random(seed.GetStableHashCode()).NextDouble(), 0.75f, 0.9f);

    // The boss's trophy prefab name, if its drop table has one.
    public static string? TrophyOf(string prefab)
    {
        GameObject? go = PrefabManager.Instance.GetPrefab(prefab);
        CharacterDrop? cd = go ? go!.GetComponent<CharacterDrop>() : null;
        if(!cd) return null;
        // The first drop in table order whose prefab name starts with Trophy is returned.
        foreach(CharacterDrop.Drop drop in cd!.m_drops)
            if(drop.m_prefab && drop.m_prefab!.name.StartsWith("Trophy")) return drop.m_prefab!.name;
        return null;
    }

    // The creature's localized name, or the prefab name if there is no character on it.
    public static string CreatureName(string prefab)
    {
        GameObject? go = PrefabManager.Instance.GetPrefab(prefab);
        Character? chr = go ? go!.GetComponent<Character>() : null;
        return chr ? Localization.instance.Localize(chr!.m_name) : prefab;
    }
}
