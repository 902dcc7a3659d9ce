// Stand-in for the Jotunn mod library's entities: the custom content objects handed to the managers.
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities;

public class CustomItem
{
    public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
    {
        ItemConfig = itemConfig;
        ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefabName);
        ItemDrop = ItemPrefab ? ItemPrefab.GetComponent<ItemDrop>() : null;
        if (!ItemDrop) return;
        // The clone drops as itself, not as the item it was cloned from.
        ItemDrop.m_itemData.m_dropPrefab = ItemPrefab;
        itemConfig.Apply(ItemDrop);
        if (itemConfig.Requirements is { Length: > 0 }) Recipe = new CustomRecipe(itemConfig.GetRecipe(ItemDrop), true, true);
    }

    public GameObject ItemPrefab { get; }
    public ItemDrop ItemDrop { get; }
    public CustomRecipe Recipe { get; set; }
    public ItemConfig ItemConfig { get; }
    public bool Resolved { get; private set; }

    // Looks up the recipe's requirement items and station by name; true once all were found.
    public bool Resolve()
    {
        if (Recipe == null || !Recipe.Recipe) return Resolved = true;
        Recipe.Recipe.m_resources = RequirementConfig.Resolve(ItemConfig.Requirements, out bool complete);
        Recipe.Recipe.m_craftingStation = CraftingStations.Find(ItemConfig.CraftingStation);
        return Resolved = complete;
    }
}

public class CustomRecipe
{
    /// <summary>
    /// Both flags are ignored in this stub, while in Jotunn they have the manager replace the
    /// recipe's mock references, and its requirements' mocks, with the real game objects.
    /// </summary>
    public CustomRecipe(Recipe recipe, bool fixReference, bool fixRequirementReferences) { Recipe = recipe; }

    public Recipe Recipe { get; }
}

public class CustomPiece
{
    /// <summary>
    /// In this stub fixReference is ignored, unlike Jotunn, which uses it to resolve mock
    /// references on the piece at runtime.
    /// </summary>
    public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
    {
        PiecePrefab = piecePrefab;
        PieceConfig = pieceConfig;
        PieceTable = pieceConfig.PieceTable;
        Category = pieceConfig.Category;
        Piece = piecePrefab.GetOrAddComponent<Piece>();
        pieceConfig.Apply(Piece);
    }

    public GameObject PiecePrefab { get; }
    public Piece Piece { get; }
    public PieceConfig PieceConfig { get; }
    public string PieceTable { get; set; }
    public string Category { get; set; }
    public bool Resolved { get; private set; }

    public bool Resolve()
    {
        Piece.m_resources = RequirementConfig.Resolve(PieceConfig.Requirements, out bool complete);
        Piece.m_craftingStation = CraftingStations.Find(PieceConfig.CraftingStation);
        return Resolved = complete;
    }
}

public class CustomPrefab
{
    /// <summary>
    /// In this stub fixReference is ignored, unlike Jotunn, where true has the mock references in
    /// the prefab resolved at runtime.
    /// </summary>
    public CustomPrefab(GameObject prefab, bool fixReference) { Prefab = prefab; }

    public GameObject Prefab { get; }
}

public class CustomStatusEffect
{
    public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) { StatusEffect = statusEffect; }

    public StatusEffect StatusEffect { get; }
}

// Token tables per language; the game's Localization gets them at once and whenever it loads a language.
public class CustomLocalization
{
    private readonly Dictionary<string, Dictionary<string, string>> m_tables = new();

    public void AddTranslation(string language, Dictionary<string, string> tokens)
    {
        if (!m_tables.TryGetValue(language, out Dictionary<string, string> table)) m_tables[language] = table = new();
        foreach (KeyValuePair<string, string> token in tokens) table[token.Key] = token.Value;
        Apply(Localization.instance);
    }

    // The English table first, then the selected language's over it, so a missing word shows in English.
    public void Apply(Localization localization)
    {
        foreach (string language in new[] { "English", localization.GetSelectedLanguage() })
            foreach (KeyValuePair<string, string> token in GetTranslations(language)) localization.AddWord(token.Key, token.Value);
    }

    public IReadOnlyDictionary<string, string> GetTranslations(string language) =>
        m_tables.TryGetValue(language, out Dictionary<string, string> table) ? table : new Dictionary<string, string>();
}

public abstract class ConsoleCommand
{
    public abstract string Name { get; }
    public abstract string Help { get; }
    public virtual bool IsCheat => false;
    public abstract void Run(string[] args);
}
