/*
 * Holds the plug-in's English texts in one table and looks them up by key. T returns a text as is,
 * Format fills its numbered slots with invariant-culture formatting, and CategoryLabel maps a
 * category key to its label. A key that isn't in the table shows as the key itself, and ItemText
 * lets a custom item's text from CuCoreLibHelper override the game's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The plug-in's English texts. A key missing from the table shows as itself.
/// </summary>
internal static class UeiI18n
{
    /// <summary>
    /// Keys match exactly, case included; a placeholder such as {2} needs at least three arguments
    /// when the text is formatted.
    /// </summary>
    private static readonly Dictionary<string, string> English = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        { "acquisition.always", "{0} {1}: always ×{2}, {3}" },
        { "acquisition.fixed", "{0} {1}: {2} per roll, {3} roll(s), {4}" },
        { "acquisition.pool", "{0} {1}: {2} random draw(s), {3} at least once, {4}" },
        { "acquisition.poolUnknown", "{0} {1}: {2} random draw(s), chance unknown" },
        { "acquisition.break", "Break" },
        { "acquisition.defeat", "Defeat" },
        { "acquisition.context", "{0} ({1})" },
        { "acquisition.container", "Filled in {0}: {1}" },
        { "acquisition.condition", "condition {0}–{1}" },
        { "acquisition.conditionSingle", "condition {0}" },
        { "acquisition.conditionUnknown", "condition unknown" },
        { "acquisition.trade", "Sold by traders" },
        { "acquisition.weaponTrade", "Sold by the weapon trader" },
        { "acquisition.supplement", "Other notes:" },
        { "acquisition.loading", "Sources are still loading…" },
        { "acquisition.incomplete", "Some sources could not be read." },
        { "acquisition.card.trader", "Trader" },
        { "acquisition.card.independent", "independent drop" },
        { "acquisition.card.guaranteed", "guaranteed drop" },
        { "acquisition.card.randomPool", "random pool" },
        { "acquisition.card.initialContents", "initial contents" },
        { "acquisition.card.trade", "trade" },
        { "acquisition.card.method", "{0} · {1}" },
        { "acquisition.card.randomStock", "Random stock" },
        { "acquisition.card.weaponStock", "Weapon trader stock" },
        { "acquisition.card.amountVaries", "Amount varies" },
        { "acquisition.card.fixedRolls", "{0} roll(s) at {1}" },
        { "acquisition.card.guaranteedCount", "{0} guaranteed" },
        { "acquisition.card.poolRolls", "{0} draw(s), {1} at least once" },
        { "acquisition.card.poolUnknown", "{0} draw(s), chance unknown" },
        { "acquisition.card.defaultAmount", "{0} units" },
        { "acquisition.card.mergedSources", "Also from:" },
        { "acquisition.card.standalone", "{0}" },
        { "acquisition.card.containerIcon", "Container" },
        { "acquisition.card.tradeIcon", "Trader" },
        { "acquisition.card.entityIcon", "Creature" },
        { "acquisition.card.buildingIcon", "Building" },
        { "entity.traderVariant", "{0} #{1}" },
        { "placement.started", "Placing {0}: left click places, right click or Escape cancels." },
        { "placement.cancelled", "Placement cancelled." },
        { "placement.interrupted", "Placement interrupted." },
        { "status.cheatEntityFailed", "The entity could not be placed." },
        { "status.cheatSpawnRequestSent", "Spawn request sent." },
        { "status.cheatEntitySpawned", "{0} placed." },
        { "status.cheatItemGiven", "{0} given." },
        { "status.cheatGiveRequestSent", "Give request sent for {0}." },
        { "status.cheatItemFailed", "{0} could not be given." },
        { "status.cheatDenied", "Cheats are not allowed in this session." },
        { "category.All", "All" },
        { "category.Favorites", "Favorites" },
        { "category.Liquid", "Liquids" },
        { "category.Entity", "Entities" },
        { "panel.search", "Search…" },
        { "panel.clearFavorites", "Clear favorites" },
        { "panel.cheatsOn", "Cheats: on" },
        { "panel.cheatsOff", "Cheats: off" },
        { "panel.page", "{0}/{1}" },
        { "recipe.makes", "Made from {0}" },
        { "recipe.uses", "Used for {0}" },
        { "recipe.made", " ✓" }
    };

    internal static string T(string key)
    {
        // T("panel.search") gives "Search…", and an unknown key such as "panel.missing" gives
        // "panel.missing".
        return English.TryGetValue(key, out string text) ? text : key;
    }

    internal static string Format(string key, params object[] args)
    {
        // Format("panel.page", 2, 5) gives "2/5"; numbers use a '.' decimal point whatever the
        // machine's culture, and too few arguments for a text's slots throw a FormatException.
        return string.Format(CultureInfo.InvariantCulture, T(key), args);
    }

    /// <summary>
    /// A custom item's own text wins over the game's.
    /// </summary>
    internal static string ItemText(string key, string fallback)
    {
        string custom = CuCoreLibHelper.GetItemText(key);
        // An empty custom text counts as missing, and a null fallback becomes "", so the result is
        // never null.
        return string.IsNullOrEmpty(custom) ? fallback ?? string.Empty : custom;
    }

    /// <summary>
    /// Buildings and entities have no texts of the plug-in's own, so the game's text is shown.
    /// </summary>
    internal static string BuildingText(string key, string fallback)
    {
        // The key is not used; the result is the fallback, or "" for null.
        return fallback ?? string.Empty;
    }

    internal static string CategoryLabel(string category)
    {
        // CategoryLabel("Liquid") gives "Liquids", while a category without a label, such as
        // "food", shows as "food".
        return English.TryGetValue("category." + category, out string label) ? label : category;
    }
}
