/*
 * Turns the acquisition routes of one entry into display cards, merging routes that describe the
 * same fact. Build asks the index for the entry's routes. Where a filled container has routes of
 * its own, Build expands it into one card per container route, then sorts the cards. AddCard keys
 * each route with CreateKey; routes with an equal mergeable key share one card, whose Routes keeps
 * every member and whose Route is the representative read by the text properties. Those properties
 * turn the representative into localized title, method, facts, badge, tooltip and icon fallback
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>A normalized, UI-independent acquisition fact.</summary>
sealed class UeiAcquisitionCard
{
    /// <summary>
    /// Set only on cards built from a container's own route; that route says how to get the
    /// container, and LiquidAmount is how much of the entry it holds.
    /// </summary>
    public readonly UeiAcquisitionItem ViaContainer;
    public readonly double LiquidAmount;
    public readonly string Key;
    readonly List<UeiAcquisitionRoute> _routes = new List<UeiAcquisitionRoute>();

    /// <summary>
    /// Representative route; AddCard may swap it for a later merged route whose building has no
    /// context.
    /// </summary>
    public UeiAcquisitionRoute Route { get; private set; }
    public IReadOnlyList<UeiAcquisitionRoute> Routes { get; }

    UeiAcquisitionCard(string key, UeiAcquisitionRoute route,
        UeiAcquisitionItem viaContainer, double liquidAmount)
    {
        Route = route;
        _routes.Add(route);
        Routes = _routes.AsReadOnly();
        ViaContainer = viaContainer;
        LiquidAmount = liquidAmount;
        Key = key;
    }

    public string Title
    {
        get
        {
            if (Route.Container != null)
                return UeiI18n.ItemText(Route.Container.Id, Route.Container.Name);
            var building = Route.Building;
            if (building == null) return UeiI18n.T("acquisition.card.trader");
            var buildingName = UeiI18n.BuildingText(building.Id, building.Name);
            // Merging ignores context, so a merged card may span several contexts; the title names
            // a context only for a single route, and the tooltip lists the rest.
            if (Routes.Count <= 1 && !string.IsNullOrWhiteSpace(building.ContextId))
                return UeiI18n.Format("acquisition.context", buildingName,
                    UeiI18n.BuildingText(building.ContextId, building.ContextName));
            return buildingName;
        }
    }

    public string Method
    {
        get
        {
            // FixedDrop, AlwaysDrop, RandomPool and FilledContainer have their own wording; every
            // other kind, WeaponTrade included, falls back to the trade wording.
            var methodKey = Route.Kind == UeiAcquisitionRouteKind.FixedDrop ? "independent"
                : Route.Kind == UeiAcquisitionRouteKind.AlwaysDrop ? "guaranteed"
                : Route.Kind == UeiAcquisitionRouteKind.RandomPool ? "randomPool"
                : Route.Kind == UeiAcquisitionRouteKind.FilledContainer ? "initialContents" : "trade";
            var method = UeiI18n.T("acquisition.card." + methodKey);
            // Building routes are prefixed with the defeat text for animals and the break text
            // otherwise.
            return Route.Building == null ? method :
                UeiI18n.Format("acquisition.card.method",
                    UeiI18n.T(Route.Building.Animal ? "acquisition.defeat" : "acquisition.break"), method);
        }
    }

    public string Facts
    {
        get
        {
            if (Route.Kind == UeiAcquisitionRouteKind.Trade)
                return UeiI18n.T("acquisition.card.randomStock");
            if (Route.Kind == UeiAcquisitionRouteKind.WeaponTrade)
                return UeiI18n.T("acquisition.card.weaponStock");
            if (Route.Kind == UeiAcquisitionRouteKind.FilledContainer)
                return UeiI18n.T("acquisition.card.amountVaries");

            // Fixed drops show draws and per-draw chance, and guaranteed drops show the count.
            // Random pools show the chance of at least one hit when known, e.g. 0.25 per draw over
            // 2 draws gives AtLeastOnce 0.4375.
            var probability = Route.Kind == UeiAcquisitionRouteKind.FixedDrop
                ? UeiI18n.Format("acquisition.card.fixedRolls", Route.Draws,
                    UeiAcquisitionText.Percent(Route.ProbabilityPerDraw))
                : Route.Kind == UeiAcquisitionRouteKind.AlwaysDrop
                    ? UeiI18n.Format("acquisition.card.guaranteedCount", Route.Draws)
                    : Route.ProbabilityKnown
                        ? UeiI18n.Format("acquisition.card.poolRolls", Route.Draws, UeiAcquisitionText.Percent(Route.AtLeastOnce))
                        : UeiI18n.Format("acquisition.card.poolUnknown", Route.Draws);
            return probability + "\n" + UeiAcquisitionText.Condition(Route);
        }
    }

    public string ResultBadge
    {
        get
        {
            // Container-based cards show the liquid amount, guaranteed drops show ×Draws such as
            // ×3, and the rest show nothing.
            if (ViaContainer != null || Route.Kind == UeiAcquisitionRouteKind.FilledContainer)
                return UeiI18n.Format("acquisition.card.defaultAmount", UeiAcquisitionText.Number(LiquidAmount));
            if (Route.Kind == UeiAcquisitionRouteKind.AlwaysDrop)
                return "×" + Route.Draws.ToString(CultureInfo.InvariantCulture);
            return string.Empty;
        }
    }

    public string Tooltip
    {
        get
        {
            var builder = new StringBuilder(UeiAcquisitionText.Format(Route));
            if (Routes.Count > 1) {
                builder.Append('\n').Append(UeiI18n.T("acquisition.card.mergedSources"));
                // Sources are de-duplicated by their displayed text, and routes without a building
                // add no line.
                var seen = new HashSet<string>(StringComparer.Ordinal);
                foreach (var alternative in Routes) {
                    var building = alternative.Building;
                    if (building == null) continue;
                    var name = UeiI18n.BuildingText(building.Id, building.Name);
                    var sourceName = string.IsNullOrWhiteSpace(building.ContextId)
                        ? UeiI18n.Format("acquisition.card.standalone", name)
                        : UeiI18n.Format("acquisition.context", name, UeiI18n.BuildingText(building.ContextId, building.ContextName));
                    if (seen.Add(sourceName)) builder.Append("\n• ").Append(sourceName);
                }
            }
            if (ViaContainer != null)
                builder.Append('\n').Append(UeiI18n.Format("acquisition.container",
                    UeiI18n.ItemText(ViaContainer.Id, ViaContainer.Name), UeiAcquisitionText.Number(LiquidAmount)));
            return builder.ToString();
        }
    }

    public string SourceFallback =>
        UeiI18n.T(Route.Container != null ? "acquisition.card.containerIcon"
            : Route.Building == null ? "acquisition.card.tradeIcon"
            : Route.Building.Animal ? "acquisition.card.entityIcon" : "acquisition.card.buildingIcon");

    public static List<UeiAcquisitionCard> Build(
        UeiAcquisitionIndex index, UeiEntryKind kind, string id)
    {
        var cards = new List<UeiAcquisitionCard>();
        var groups = new Dictionary<string, UeiAcquisitionCard>(StringComparer.Ordinal);
        foreach (var route in index.Get(kind, id)) {
            // A filled container that can itself be obtained is shown through each of the
            // container's routes, carrying the liquid amount it starts with; a container without
            // routes keeps the plain filled-container card.
            if (route.Kind == UeiAcquisitionRouteKind.FilledContainer && route.Container != null) {
                var containerRoutes = index.Get(UeiEntryKind.Item, route.Container.Id);
                if (containerRoutes.Count > 0) {
                    foreach (var containerRoute in containerRoutes)
                        AddCard(groups, cards, containerRoute, route.Container, route.Amount);
                    continue;
                }
            }
            AddCard(groups, cards, route);
        }
        // Orders by Kind's enum value, then by building id (container id when there is no
        // building) ignoring case, then by key, which is unique per card, so the order is fixed.
        cards.Sort(delegate(UeiAcquisitionCard a, UeiAcquisitionCard b) {
            int kindOrder = ((int)a.Route.Kind).CompareTo((int)b.Route.Kind);
            if (kindOrder != 0) return kindOrder;
            var comparison = StringComparer.OrdinalIgnoreCase.Compare(
                a.Route.Building?.Id ?? a.Route.Container?.Id ?? string.Empty,
                b.Route.Building?.Id ?? b.Route.Container?.Id ?? string.Empty);
            return comparison == 0
                ? StringComparer.Ordinal.Compare(a.Key, b.Key)
                : comparison;
        });
        return cards;
    }

    static void AddCard(Dictionary<string, UeiAcquisitionCard> groups,
        List<UeiAcquisitionCard> cards, UeiAcquisitionRoute route,
        UeiAcquisitionItem viaContainer = null, double liquidAmount = 0d)
    {
        // A direct filled-container route carries its own amount. A route reached through a
        // container keeps the amount of liquid in that container.
        if (viaContainer == null && route.Kind == UeiAcquisitionRouteKind.FilledContainer)
            liquidAmount = route.Amount;

        bool canMerge;
        var key = CreateKey(route, viaContainer, liquidAmount, out canMerge);
        UeiAcquisitionCard existing;
        // Merging only appends to Routes; an equal key already means the same kind, building id,
        // probability, draws, condition range and amounts.
        if (canMerge && groups.TryGetValue(key, out existing)) {
            existing._routes.Add(route);
            // Prefers a route whose building has no context as the representative, so the title
            // shows the standalone name.
            if (existing.Route.Building != null
                && !string.IsNullOrWhiteSpace(existing.Route.Building.ContextId)
                && route.Building != null
                && string.IsNullOrWhiteSpace(route.Building.ContextId))
                existing.Route = route;
            return;
        }
        // An unmergeable route always gets its own card; a clashing key gets :record:1, :record:2
        // and so on appended until it is free.
        if (!canMerge) {
            var uniqueKey = key;
            for (int collision = 1; groups.ContainsKey(key); ++collision)
                key = uniqueKey + ":record:" + collision.ToString(CultureInfo.InvariantCulture);
        }

        var card = new UeiAcquisitionCard(key, route, viaContainer, liquidAmount);
        groups.Add(key, card);
        cards.Add(card);
    }

    static string CreateKey(UeiAcquisitionRoute route,
        UeiAcquisitionItem viaContainer, double liquidAmount, out bool canMerge)
    {
        var building = route.Building;
        // A route merges only with a known, finite probability, finite condition range and
        // amounts, and non-blank ids for every building and container it names; otherwise it keeps
        // its own card.
        canMerge = route.ProbabilityKnown && IsFinite(route.ProbabilityPerDraw)
            && IsFinite(route.ConditionMin) && IsFinite(route.ConditionMax)
            && IsFinite(route.Amount) && IsFinite(liquidAmount)
            && (building == null || !string.IsNullOrWhiteSpace(building.Id))
            && (route.Container == null || !string.IsNullOrWhiteSpace(route.Container.Id))
            && (viaContainer == null || !string.IsNullOrWhiteSpace(viaContainer.Id));
        // Mergeable routes group by lower-cased building id, so one building in different contexts
        // merges; unmergeable ones use the building's Key.
        var buildingKey = building == null ? string.Empty :
            (canMerge ? "id:" + NormalizeId(building.Id) : "prefab:" + building.Key);
        // Text parts are length-prefixed, so an id containing a colon cannot shift the fields
        // after it, and doubles use round-trip formatting so distinct values never print alike.
        return route.Kind + ":" + KeyPart(buildingKey)
            + ":" + (building != null && building.Animal ? "1" : "0")
            + ":" + KeyPart(NormalizeId(route.Container?.Id)) + ":"
            + (route.ProbabilityKnown ? "1" : "0") + ":"
            + route.ProbabilityPerDraw.ToString("R", CultureInfo.InvariantCulture) + ":"
            + route.Draws.ToString(CultureInfo.InvariantCulture) + ":"
            + route.ConditionMin.ToString("R", CultureInfo.InvariantCulture) + ":"
            + route.ConditionMax.ToString("R", CultureInfo.InvariantCulture) + ":"
            + route.Amount.ToString("R", CultureInfo.InvariantCulture) + ":"
            + KeyPart(NormalizeId(viaContainer?.Id)) + ":"
            + liquidAmount.ToString("R", CultureInfo.InvariantCulture);
    }

    static string NormalizeId(string id) => (id ?? string.Empty).ToLowerInvariant();
    /// <summary>
    /// Example: ab becomes 2:ab, and a null id becomes 0:.
    /// </summary>
    static string KeyPart(string value) =>
        value.Length.ToString(CultureInfo.InvariantCulture) + ":" + value;
    static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
}
