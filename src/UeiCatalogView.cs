/*
 * Keeps a sorted and filtered view of catalog entries so that repeated calls with unchanged inputs
 * cost nothing. GetEntries sorts the whole source again only when the list reference or either
 * revision number changes. It filters again when the category or the trimmed search text also
 * differs, compared case-insensitively. Callers get the same internal _filtered list each time,
 * and a later call that changes anything clears and refills it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class UeiCatalogView
{
    /// <summary>
    /// Holds every source entry in display order and is reused across calls; it is rebuilt only
    /// when the source or a revision changes.
    /// </summary>
    private readonly List<UeiEntry> _sorted = new List<UeiEntry>();
    private readonly List<UeiEntry> _filtered = new List<UeiEntry>();
    private IReadOnlyList<UeiEntry> _source;
    private int _catalogRevision = -1;
    private int _favoritesRevision = -1;
    private string _category = string.Empty;
    private string _search = string.Empty;

    internal IReadOnlyList<UeiEntry> GetEntries(IReadOnlyList<UeiEntry> source, int catalogRevision,
        int favoritesRevision, string category, string search)
    {
        string query = (search ?? string.Empty).Trim();
        // A favorites change forces a full sort because IsFavorite is the first sort key.
        bool rebuild = source != _source || catalogRevision != _catalogRevision
            || favoritesRevision != _favoritesRevision;
        if (!rebuild && string.Equals(category, _category, StringComparison.OrdinalIgnoreCase)
            && string.Equals(query, _search, StringComparison.OrdinalIgnoreCase))
            return _filtered;

        if (rebuild)
        {
            _sorted.Clear();
            // Favorites come first, then entries by Kind enum order, then by category label, name
            // and Id, all ignoring case; the Id gives a stable order between duplicate names.
            _sorted.AddRange(source.OrderByDescending(x => x.IsFavorite)
                .ThenBy(x => x.Kind)
                .ThenBy(x => x.CategoryLabel, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(x => x.Id, StringComparer.OrdinalIgnoreCase));
        }

        _filtered.Clear();
        foreach (UeiEntry entry in _sorted)
        {
            if (!MatchesCategory(entry, category)) continue;
            // An empty or whitespace-only search keeps every entry that passes the category check.
            if (query.Length > 0 && entry.SearchText.IndexOf(query, StringComparison.OrdinalIgnoreCase) < 0)
                continue;
            _filtered.Add(entry);
        }

        _source = source;
        _catalogRevision = catalogRevision;
        _favoritesRevision = favoritesRevision;
        // The category is stored as passed, while the search is stored trimmed, so "  sword " and
        // "sword" count as the same query.
        _category = category;
        _search = query;
        return _filtered;
    }

    private static bool MatchesCategory(UeiEntry entry, string category)
    {
        // "All", "Favorites", "Liquid" and "Entity" are reserved names; any other value is matched
        // against CategoryKey of Item entries only, so "tools" keeps Item entries keyed "Tools"
        // and drops every liquid and entity.
        if (string.Equals(category, "All", StringComparison.OrdinalIgnoreCase)) return true;
        if (string.Equals(category, "Favorites", StringComparison.OrdinalIgnoreCase)) return entry.IsFavorite;
        if (string.Equals(category, "Liquid", StringComparison.OrdinalIgnoreCase))
            return entry.Kind == UeiEntryKind.Liquid;
        if (string.Equals(category, "Entity", StringComparison.OrdinalIgnoreCase))
            return entry.Kind == UeiEntryKind.Entity;
        return entry.Kind == UeiEntryKind.Item
            && string.Equals(entry.CategoryKey, category, StringComparison.OrdinalIgnoreCase);
    }
}
