/*
 * Builds the acquisition text for a catalog entry: one line per indexed route, the container's own
 * routes under each filled-container route, then leftover annotation clauses and a load-state
 * note. Wording comes from UeiI18n keys filled with place names, percentages and draw counts
 * formatted here.
 */
using System.Text;

internal static class UeiAcquisitionText
{
    public static string Compose(UeiAcquisitionIndex index, UeiEntryKind kind, string id, string annotation,
        UeiAcquisitionLoadState state)
        => Compose(index, kind, id, annotation, state, out _);

    public static string Compose(UeiAcquisitionIndex index, UeiEntryKind kind, string id, string annotation,
        UeiAcquisitionLoadState state, out string supplement)
    {
        // Computed before the routes are listed and also handed back through the out parameter.
        supplement = UeiAcquisitionSupplement.Filter(index, kind, id, annotation);
        var text = new StringBuilder();
        foreach (var route in index.Get(kind, id))
        {
            Append(text, Format(route));
            // A filled container is followed by the container item's own routes, indented with an
            // arrow, so the reader sees where to get the container. Empty texts get no bare arrow.
            if (route.Kind == UeiAcquisitionRouteKind.FilledContainer && route.Container != null)
                foreach (var containerRoute in index.Get(UeiEntryKind.Item, route.Container.Id)) { var line = Format(containerRoute); if (!string.IsNullOrWhiteSpace(line)) Append(text, "  → " + line); }
        }
        if (!string.IsNullOrWhiteSpace(supplement)) { Append(text, UeiI18n.T("acquisition.supplement")); Append(text, supplement); }
        // Only Loading, Partial and Unavailable add a closing note.
        if (state == UeiAcquisitionLoadState.Loading) Append(text, UeiI18n.T("acquisition.loading"));
        else if (state == UeiAcquisitionLoadState.Partial || state == UeiAcquisitionLoadState.Unavailable) Append(text, UeiI18n.T("acquisition.incomplete"));
        return text.ToString();
    }

    /// <summary>
    /// A building-less route that is neither trade nor a filled container formats as empty, which
    /// Append skips.
    /// </summary>
    public static string Format(UeiAcquisitionRoute route)
    {
        if (route.Kind == UeiAcquisitionRouteKind.Trade) return UeiI18n.T("acquisition.trade");
        if (route.Kind == UeiAcquisitionRouteKind.WeaponTrade) return UeiI18n.T("acquisition.weaponTrade");
        if (route.Kind == UeiAcquisitionRouteKind.FilledContainer && route.Container != null)
            return UeiI18n.Format("acquisition.container", UeiI18n.ItemText(route.Container.Id, route.Container.Name), Number(route.Amount));
        var building = route.Building;
        if (building == null) return string.Empty;
        var place = UeiI18n.BuildingText(building.Id, building.Name);
        if (!string.IsNullOrWhiteSpace(building.ContextId))
            place = UeiI18n.Format("acquisition.context", place, UeiI18n.BuildingText(building.ContextId, building.ContextName));
        // Animal buildings are worded as defeated, others as broken.
        var method = UeiI18n.T(building.Animal ? "acquisition.defeat" : "acquisition.break");
        var condition = Condition(route);
        if (route.Kind == UeiAcquisitionRouteKind.AlwaysDrop) return UeiI18n.Format("acquisition.always", method, place, route.Draws, condition);
        if (route.Kind == UeiAcquisitionRouteKind.FixedDrop) return UeiI18n.Format("acquisition.fixed", method, place, Percent(route.ProbabilityPerDraw), route.Draws, condition);
        // Without a known probability the pool line drops the percentage and condition.
        return route.ProbabilityKnown
            ? UeiI18n.Format("acquisition.pool", method, place, route.Draws, Percent(route.AtLeastOnce), condition)
            : UeiI18n.Format("acquisition.poolUnknown", method, place, route.Draws);
    }

    /// <summary>
    /// NaN or infinite bounds give the unknown wording, equal bounds one percentage, otherwise a
    /// range.
    /// </summary>
    public static string Condition(UeiAcquisitionRoute route)
        => double.IsNaN(route.ConditionMin) || double.IsNaN(route.ConditionMax) ||
           double.IsInfinity(route.ConditionMin) || double.IsInfinity(route.ConditionMax) ? UeiI18n.T("acquisition.conditionUnknown")
        : route.ConditionMin == route.ConditionMax ? UeiI18n.Format("acquisition.conditionSingle", Percent(route.ConditionMin))
        : UeiI18n.Format("acquisition.condition", Percent(route.ConditionMin), Percent(route.ConditionMax));

    public static string Number(double number) => number.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// Nonzero fractions under 0.0001 would round to 0% at two decimals, so they print as
    /// &lt;0.01%; 0.125 prints as 12.5%.
    /// </summary>
    public static string Percent(double fraction) => fraction > 0 && fraction < .0001 ? "<0.01%" : Number(fraction * 100) + "%";

    /// <summary>
    /// Skips blank lines and puts one newline between lines, so no leading or doubled breaks
    /// appear.
    /// </summary>
    private static void Append(StringBuilder text, string line)
    {
        if (string.IsNullOrWhiteSpace(line)) return;
        if (text.Length > 0) text.Append('\n');
        text.Append(line);
    }
}
