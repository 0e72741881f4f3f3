/*
 * Turns an acquisition snapshot into a lookup from catalog entry key to the ways an item or liquid
 * is obtained: breaking or defeating buildings (fixed drops, guaranteed drops, random category
 * pools), trading, and finding a liquid already inside a container item. Build fills private
 * lists, sorts each, then publishes read-only views that Get serves. UeiAcquisitionIndexCache
 * keeps the latest index and rebuilds it through a caller-supplied snapshot reader only when the
 * revision or stamp passed in differs from the last build.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

internal sealed class UeiAcquisitionIndex
{
    /// <summary>
    /// Pools whose items count as trader stock; only ids here with a positive value that are not
    /// untradeable get a Trade route.
    /// </summary>
    internal static readonly string[] TraderCategories = { "medical", "food", "water", "tool", "drug", "container", "utility", "custom" };
    /// <summary>
    /// These ids get a WeaponTrade route whenever they exist in the snapshot, with no value or
    /// tradeability check.
    /// </summary>
    internal static readonly string[] WeaponTraderItems = { "smallmagazine", "riflemagazine", "boxof12gauge", "pistol", "rifle", "shotgun" };
    public static UeiAcquisitionIndex Empty { get; } = new UeiAcquisitionIndex();
    private readonly Dictionary<string, List<UeiAcquisitionRoute>> _routes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, IReadOnlyList<UeiAcquisitionRoute>> _views = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyList<UeiAcquisitionRoute> Get(UeiEntryKind kind, string id)
        => _views.TryGetValue(UeiCatalog.EntryKey(kind, id), out var routes) ? routes : Array.Empty<UeiAcquisitionRoute>();

    public static UeiAcquisitionIndex Build(UeiAcquisitionSnapshot snapshot)
    {
        var index = new UeiAcquisitionIndex();
        foreach (var building in snapshot.Buildings)
        {
            if (building.Indestructible) continue;
            foreach (var drop in building.Drops)
            {
                // Chance is scaled by the building multiplier and clamped to 0..1, e.g. 0.4 with
                // multiplier 3 gives 1.2, stored as 1. A NaN product passes through the clamp,
                // hence the NaN test below.
                var probability = Math.Min(1, Math.Max(0, drop.Chance * building.Multiplier));
                if (probability > 0 && !double.IsNaN(probability) && !string.IsNullOrEmpty(drop.Id) && snapshot.Items.ContainsKey(drop.Id))
                    index.AddFixed(drop, building, probability, UeiAcquisitionRouteKind.FixedDrop);
            }
            foreach (var drop in building.Always)
                if (!string.IsNullOrEmpty(drop.Id) && snapshot.Items.ContainsKey(drop.Id))
                    index.AddFixed(drop, building, 1, UeiAcquisitionRouteKind.AlwaysDrop);
            index.AddPool(building, snapshot);
        }
        var trades = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var category in TraderCategories)
            if (snapshot.Pools.TryGetValue(category, out var ids)) foreach (var id in ids)
                    if (!string.IsNullOrEmpty(id) && snapshot.Items.TryGetValue(id, out var item) && item.Value > 0 && !item.Untradeable) trades.Add(id);
        foreach (var id in trades) index.Add(UeiEntryKind.Item, id, new UeiAcquisitionRoute(UeiAcquisitionRouteKind.Trade, null, null, 1, 1, 1, 1, true, 0));
        foreach (var id in WeaponTraderItems) if (snapshot.Items.ContainsKey(id)) index.Add(UeiEntryKind.Item, id, new UeiAcquisitionRoute(UeiAcquisitionRouteKind.WeaponTrade, null, null, 1, 1, 1, 1, true, 0));
        var known = new HashSet<string>(snapshot.Liquids, StringComparer.OrdinalIgnoreCase);
        foreach (var container in snapshot.Items.Values)
        {
            // Contents naming one liquid twice are summed, e.g. 0.5 and 0.25 of water give one
            // route with amount 0.75; non-positive, infinite and NaN amounts fail the checks.
            var amounts = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            foreach (var content in container.Contents)
                if (!string.IsNullOrEmpty(content.Id) && known.Contains(content.Id) && content.Amount > 0 && !double.IsInfinity(content.Amount))
                    amounts[content.Id] = (amounts.TryGetValue(content.Id, out var current) ? current : 0) + content.Amount;
            foreach (var entry in amounts) index.Add(UeiEntryKind.Liquid, entry.Key, new UeiAcquisitionRoute(UeiAcquisitionRouteKind.FilledContainer, null, container, 1, 1, 1, 1, true, entry.Value));
        }
        // Order is kind number, then building key or container id, compared as one
        // case-insensitive string.
        foreach (var routes in index._routes.Values)
            routes.Sort((a, b) => StringComparer.OrdinalIgnoreCase.Compare(SortKey(a), SortKey(b)));
        foreach (var routes in index._routes)
            index._views.Add(routes.Key, routes.Value.AsReadOnly());
        return index;
    }

    private static string SortKey(UeiAcquisitionRoute route)
        => ((int)route.Kind).ToString(CultureInfo.InvariantCulture) + ":" + (route.Building?.Key ?? route.Container?.Id ?? string.Empty);

    /// <summary>
    /// Identical entries (same kind, same building instance, probability and condition range) merge
    /// into one route whose Draws counts them, e.g. two equal 25% drops give one route with 2
    /// draws.
    /// </summary>
    private void AddFixed(UeiAcquisitionDrop drop, UeiAcquisitionBuilding building, double probability, UeiAcquisitionRouteKind kind)
    {
        var bucket = Bucket(UeiEntryKind.Item, drop.Id);
        for (var i = 0; i < bucket.Count; i++)
        {
            var existing = bucket[i];
            if (existing.Kind == kind && ReferenceEquals(existing.Building, building) && existing.ProbabilityPerDraw == probability &&
                existing.ConditionMin == drop.ConditionMin && existing.ConditionMax == drop.ConditionMax)
            {
                bucket[i] = new UeiAcquisitionRoute(kind, building, null, probability, existing.Draws + 1, drop.ConditionMin, drop.ConditionMax, true, 0);
                return;
            }
        }
        bucket.Add(new UeiAcquisitionRoute(kind, building, null, probability, 1, drop.ConditionMin, drop.ConditionMax, true, 0));
    }

    /// <summary>
    /// Each category is treated as equally likely and each id in it too, so an id's per-draw chance
    /// is 1 / category count / pool size, summed over categories listing it; e.g. 2 categories with
    /// pools of 4 and 5, id in both: 0.125 + 0.1 = 0.225.
    /// </summary>
    private void AddPool(UeiAcquisitionBuilding building, UeiAcquisitionSnapshot snapshot)
    {
        if (building.RandomDraws <= 0 || building.Categories.Count == 0) return;
        var chances = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        // Cleared by any missing or empty category or unknown pooled id; then every route from
        // this building is marked as having no reliable probability.
        var known = true;
        foreach (var category in building.Categories)
        {
            if (string.IsNullOrEmpty(category) || !snapshot.Pools.TryGetValue(category, out var ids) || ids.Length == 0) { known = false; continue; }
            // Missing categories still count in Categories.Count, so the shares that remain sum to
            // less than 1.
            var each = 1d / building.Categories.Count / ids.Length;
            foreach (var id in ids)
            {
                if (string.IsNullOrEmpty(id) || !snapshot.Items.ContainsKey(id)) { known = false; continue; }
                chances[id] = chances.TryGetValue(id, out var current) ? current + each : each;
            }
        }
        foreach (var selected in chances)
        {
            // An id repeated inside pools can push the sum past 1, so it is capped.
            var perDraw = Math.Min(1, selected.Value);
            Add(UeiEntryKind.Item, selected.Key, new UeiAcquisitionRoute(UeiAcquisitionRouteKind.RandomPool, building, null, perDraw, building.RandomDraws, 1, 1, known, 0));
        }
    }

    private void Add(UeiEntryKind kind, string id, UeiAcquisitionRoute route) => Bucket(kind, id).Add(route);
    private List<UeiAcquisitionRoute> Bucket(UeiEntryKind kind, string id)
    {
        var key = UeiCatalog.EntryKey(kind, id);
        if (!_routes.TryGetValue(key, out var routes)) { routes = new List<UeiAcquisitionRoute>(); _routes.Add(key, routes); }
        return routes;
    }
}

internal sealed class UeiAcquisitionIndexCache
{
    public UeiAcquisitionIndex Current { get; private set; } = UeiAcquisitionIndex.Empty;
    /// <summary>
    /// Forces the first call to build even when revision and stamp are both zero.
    /// </summary>
    private bool _built;
    private int _sourceRevision;
    private ulong _registryStamp;

    /// <summary>
    /// Returns true only when it rebuilt, and readSnapshot is called only then; if Build throws,
    /// Current and the stored stamps keep their old values, so the next call tries again.
    /// </summary>
    public bool Ensure(int sourceRevision, ulong registryStamp, Func<UeiAcquisitionSnapshot> readSnapshot)
    {
        if (_built && _sourceRevision == sourceRevision && _registryStamp == registryStamp) return false;
        var index = UeiAcquisitionIndex.Build(readSnapshot());
        Current = index;
        _sourceRevision = sourceRevision;
        _registryStamp = registryStamp;
        _built = true;
        return true;
    }
}
