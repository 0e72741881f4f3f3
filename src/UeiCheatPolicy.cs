/// <summary>
/// Maps the networking state to cheat permission and to the delivery route for spawning or giving
/// things. When the networking layer is absent or offline, access is always allowed and everything
/// goes through the local factory. Online, access depends on a flag for the role: admin grant for a
/// client, server cheats for a server, and a null flag counts as denied. Any unlisted state denies
/// access and makes every route Unavailable.
/// </summary>
internal static class UeiCheatPolicy
{
    internal static bool HasTogetherAccess(TogetherNetworkState state, bool? adminGranted, bool? serverCheats)
    {
        switch (state)
        {
            case TogetherNetworkState.NotInstalled:
            case TogetherNetworkState.Offline:
                return true;
            case TogetherNetworkState.Client:
                // A null admin grant, such as one not yet known, is treated as no access.
                return adminGranted == true;
            case TogetherNetworkState.Server:
                return serverCheats == true;
            default:
                return false;
        }
    }

    internal static UeiGiveRoute WorldRoute(TogetherNetworkState state)
    {
        switch (state)
        {
            case TogetherNetworkState.NotInstalled:
            case TogetherNetworkState.Offline:
                return UeiGiveRoute.LocalFactory;
            case TogetherNetworkState.Client:
            case TogetherNetworkState.Server:
                return UeiGiveRoute.ServerCommand;
            default:
                return UeiGiveRoute.Unavailable;
        }
    }

    /// <summary>
    /// Items that are neither custom nor resource are Unavailable in every state. If an item is
    /// both, the custom route wins: a server sends ServerCommand and a client sends
    /// OperatorCommand. Resource-only items use LocalOnline in either online role.
    /// </summary>
    internal static UeiGiveRoute GiveRoute(TogetherNetworkState state, bool customItem, bool resourceItem)
    {
        if (!customItem && !resourceItem) return UeiGiveRoute.Unavailable;
        switch (state)
        {
            case TogetherNetworkState.Server:
                return customItem ? UeiGiveRoute.ServerCommand : UeiGiveRoute.LocalOnline;
            case TogetherNetworkState.Client:
                return customItem ? UeiGiveRoute.OperatorCommand : UeiGiveRoute.LocalOnline;
            case TogetherNetworkState.NotInstalled:
            case TogetherNetworkState.Offline:
                return UeiGiveRoute.LocalFactory;
            default:
                return UeiGiveRoute.Unavailable;
        }
    }
}
