/*
 * Immutable data types for items, buildings with their drop tables, a snapshot holding them, and
 * the routes by which an entry is obtained. Card building reads route fields and the id, name,
 * context and Animal values of buildings and items. The item and building constructors copy the
 * arrays they receive into read-only lists, so later changes to the caller's arrays do not reach
 * them; null arrays become empty lists.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One drop-table entry: the id dropped, its chance, and a condition range that defaults to 1 to 1.
/// </summary>
readonly struct UeiAcquisitionDrop
{
    public readonly string Id;
    public readonly double Chance, ConditionMin, ConditionMax;

    public UeiAcquisitionDrop(string id, double chance, double conditionMin = 1d, double conditionMax = 1d)
    { Id = id; Chance = chance; ConditionMin = conditionMin; ConditionMax = conditionMax; }
}

readonly struct UeiAcquisitionLiquidContent
{
    public readonly string Id;
    public readonly double Amount;

    public UeiAcquisitionLiquidContent(string id, double amount)
    { Id = id; Amount = amount; }
}

/// <summary>Game-independent acquisition topology. No Unity object is required.</summary>
sealed class UeiAcquisitionItem
{
    public readonly string Id;
    public readonly string Name;
    public readonly double Value;
    public readonly bool Untradeable;
    public readonly IReadOnlyList<UeiAcquisitionLiquidContent> Contents;

    public UeiAcquisitionItem(string id, string name, double value,
        bool untradeable = false, UeiAcquisitionLiquidContent[] contents = null)
    {
        Id = id;
        Name = name;
        Value = value;
        Untradeable = untradeable;
        // A shallow clone is enough because each element is a struct of a string and a double.
        Contents = Array.AsReadOnly(contents == null
            ? Array.Empty<UeiAcquisitionLiquidContent>() : (UeiAcquisitionLiquidContent[])contents.Clone());
    }
}

sealed class UeiAcquisitionBuilding
{
    public readonly string Key;
    /// <summary>
    /// ContextId and ContextName default to empty; cards treat a blank ContextId as a standalone
    /// building.
    /// </summary>
    public readonly string Id, Name, ContextId, ContextName;
    public readonly bool Animal, Indestructible;
    public readonly double Multiplier;
    public readonly int RandomDraws;
    public readonly IReadOnlyList<string> Categories;
    public readonly IReadOnlyList<UeiAcquisitionDrop> Drops, Always;

    public UeiAcquisitionBuilding(string key, string id, string name, int randomDraws = 0,
        string[] categories = null, UeiAcquisitionDrop[] drops = null,
        UeiAcquisitionDrop[] always = null, double multiplier = 1d, bool indestructible = false,
        bool animal = false, string contextId = "", string contextName = "")
    {
        Key = key;
        Id = id;
        Name = name;
        ContextId = contextId;
        ContextName = contextName;
        Animal = animal;
        Indestructible = indestructible;
        Multiplier = multiplier;
        RandomDraws = randomDraws;
        Categories = Array.AsReadOnly(categories == null ? Array.Empty<string>() : (string[])categories.Clone());
        Drops = Array.AsReadOnly(drops == null ? Array.Empty<UeiAcquisitionDrop>() : (UeiAcquisitionDrop[])drops.Clone());
        Always = Array.AsReadOnly(always == null ? Array.Empty<UeiAcquisitionDrop>() : (UeiAcquisitionDrop[])always.Clone());
    }
}

/// <summary>
/// Stores the given collections without copying, unlike the item and building constructors, so
/// changes made through the caller's references stay visible.
/// </summary>
sealed class UeiAcquisitionSnapshot
{
    public readonly IReadOnlyDictionary<string, UeiAcquisitionItem> Items;
    public readonly IReadOnlyDictionary<string, string[]> Pools;
    public readonly IReadOnlyCollection<string> Liquids;
    public readonly IReadOnlyList<UeiAcquisitionBuilding> Buildings;

    public UeiAcquisitionSnapshot(IReadOnlyDictionary<string, UeiAcquisitionItem> items,
        IReadOnlyDictionary<string, string[]> pools, IReadOnlyCollection<string> liquids,
        IReadOnlyList<UeiAcquisitionBuilding> buildings)
    {
        Items = items;
        Pools = pools;
        Liquids = liquids;
        Buildings = buildings;
    }
}

/// <summary>One acquisition fact at one game source.</summary>
sealed class UeiAcquisitionRoute
{
    /// <summary>
    /// Decides the card's wording and is the first sort key, in enum order.
    /// </summary>
    public readonly UeiAcquisitionRouteKind Kind;
    public readonly UeiAcquisitionBuilding Building;
    public readonly UeiAcquisitionItem Container;
    public readonly double ProbabilityPerDraw;
    /// <summary>
    /// When false the card shows an unknown-chance pool line and the route never merges.
    /// </summary>
    public readonly bool ProbabilityKnown;
    public readonly int Draws;
    /// <summary>
    /// Amount is the liquid amount that AddCard and Build use for filled-container routes.
    /// </summary>
    public readonly double ConditionMin, ConditionMax, Amount;

    /// <summary>
    /// Chance of at least one hit over Draws independent draws, e.g. 0.25 per draw and 2 draws
    /// gives 1 - 0.75² = 0.4375, and 0 draws gives 0.
    /// </summary>
    public double AtLeastOnce => 1d - Math.Pow(1d - ProbabilityPerDraw, Draws);

    /// <summary>
    /// Defaults describe one certain draw with condition 1 to 1 and no amount.
    /// </summary>
    public UeiAcquisitionRoute(UeiAcquisitionRouteKind kind,
        UeiAcquisitionBuilding building = null, UeiAcquisitionItem container = null,
        double probability = 1d, int draws = 1, double conditionMin = 1d, double conditionMax = 1d,
        bool probabilityKnown = true, double amount = 0d)
    {
        Kind = kind;
        Building = building;
        Container = container;
        ProbabilityPerDraw = probability;
        ProbabilityKnown = probabilityKnown;
        Draws = draws;
        ConditionMin = conditionMin;
        ConditionMax = conditionMax;
        Amount = amount;
    }
}
