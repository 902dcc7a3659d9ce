// Stand-in for the Jotunn mod library's configs: item, piece and requirement settings resolved against the game stand-in by name.
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Configs;

public class ItemConfig
{
    public string Name { get; set; }
    public string Description { get; set; }
    public int Amount { get; set; } = 1;
    public string CraftingStation { get; set; } = "";
    public RequirementConfig[] Requirements { get; set; } = [];
    public Sprite[] Icons { get; set; }

    public void Apply(ItemDrop item)
    {
        ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
        if (Name != null) shared.m_name = Name;
        if (Description != null) shared.m_description = Description;
        if (Icons is { Length: > 0 }) shared.m_icons = Icons;
    }

    /// <summary>
    /// The recipe gets only item, amount and enabled. Requirements and CraftingStation are not
    /// copied into it, whereas Jotunn sets the recipe's resources and station from them.
    /// </summary>
    public Recipe GetRecipe(ItemDrop item)
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + item.name;
        recipe.m_item = item;
        recipe.m_amount = Amount;
        recipe.m_enabled = true;
        return recipe;
    }
}

public class PieceConfig
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string PieceTable { get; set; } = "";
    public string Category { get; set; } = "";
    public string CraftingStation { get; set; } = "";
    public Sprite Icon { get; set; }
    public RequirementConfig[] Requirements { get; set; } = [];

    /// <summary>
    /// Only name, description and icon are set; Jotunn also applies the requirements, crafting
    /// station and category.
    /// </summary>
    public void Apply(Piece piece)
    {
        if (Name != null) piece.m_name = Name;
        if (Description != null) piece.m_description = Description;
        if (Icon) piece.m_icon = Icon;
    }
}

public class RequirementConfig
{
    public RequirementConfig() { }

    public RequirementConfig(string item, int amount = 1, int amountPerLevel = 0, bool recover = false)
    {
        Item = item;
        Amount = amount;
        AmountPerLevel = amountPerLevel;
        Recover = recover;
    }

    public string Item { get; set; }
    public int Amount { get; set; } = 1;
    public int AmountPerLevel { get; set; }
    public bool Recover { get; set; }

    // Null while no item prefab of that name exists.
    public Piece.Requirement GetRequirement()
    {
        GameObject prefab = string.IsNullOrEmpty(Item) ? null : PrefabManager.Instance.GetPrefab(Item);
        ItemDrop item = prefab ? prefab.GetComponent<ItemDrop>() : null;
        if (!item) return null;
        return new Piece.Requirement { m_resItem = item, m_amount = Amount, m_amountPerLevel = AmountPerLevel, m_recover = Recover };
    }

    public static Piece.Requirement[] Resolve(RequirementConfig[] configs, out bool complete)
    {
        var found = new List<Piece.Requirement>();
        complete = true;
        foreach (RequirementConfig config in configs ?? [])
        {
            Piece.Requirement requirement = config.GetRequirement();
            if (requirement != null) found.Add(requirement);
            else complete = false;
        }
        return found.ToArray();
    }
}

public static class CraftingStations
{
    public const string Workbench = "piece_workbench";
    public const string BlackForge = "blackforge";
    public const string Forge = "forge";

    public static CraftingStation Find(string name)
    {
        GameObject prefab = string.IsNullOrEmpty(name) ? null : PrefabManager.Instance.GetPrefab(name);
        return prefab ? prefab.GetComponent<CraftingStation>() : null;
    }
}

public static class PieceTables
{
    public const string Hammer = "Hammer";
}

public static class PieceCategories
{
    public const string Misc = "Misc";
    public const string Crafting = "Crafting";
}

public class ConfigurationManagerAttributes
{
    public bool IsAdminOnly;
}
