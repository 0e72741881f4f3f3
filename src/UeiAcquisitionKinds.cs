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

internal enum UeiAcquisitionLoadState
{
    Loading,
    Partial,
    Unavailable,
    Complete
}
