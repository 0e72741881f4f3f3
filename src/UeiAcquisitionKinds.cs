/// <summary>
/// The order of the members is the order in which routes and cards are sorted.
/// </summary>
internal enum UeiAcquisitionRouteKind
{
    FixedDrop,
    AlwaysDrop,
    RandomPool,
    Trade,
    WeaponTrade,
    FilledContainer
}

/// <summary>
/// How far the game's acquisition routes are read: Partial when a resource file or the registry
/// could not be read, Unavailable when the resource index itself could not.
/// </summary>
internal enum UeiAcquisitionLoadState
{
    Loading,
    Partial,
    Unavailable,
    Complete
}
