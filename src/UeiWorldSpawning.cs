using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

internal enum UeiGiveRoute
{
    Unavailable,
    /// <summary>Made here by the item's factory or prefab.</summary>
    LocalFactory,
    /// <summary>Online, a resource item is still made here.</summary>
    LocalOnline,
    /// <summary>The server runs the command itself.</summary>
    ServerCommand,
    /// <summary>A client asks the server as an operator.</summary>
    OperatorCommand
}

internal enum TogetherNetworkState
{
    Unknown,
    NotInstalled,
    Offline,
    Client,
    Server
}

/// <summary>
/// The cheat actions: an item made at the player's body and an entity made at a point, either here
/// or by a command sent through the multiplayer mod.
/// </summary>
internal static class UeiWorldSpawning
{
    /// <summary>
    /// Where the game keeps each item's prefab among its resources.
    /// </summary>
    internal const string ItemResourcePrefix = "items/";

    internal static bool IsFinite(float value)
    {
        return !float.IsNaN(value) && !float.IsInfinity(value);
    }

    /// <summary>
    /// True for an id that goes into a command as one token: printable ASCII with no space, quote,
    /// backslash or ';'.
    /// </summary>
    internal static bool IsSafeToken(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return false;
        }
        foreach (char character in id)
        {
            if (character <= ' ' || character >= 127 || character == '"' || character == '\'' ||
                character == '\\' || character == ';')
            {
                return false;
            }
        }
        return true;
    }

    internal static UeiPanel.CheatActionResult GiveItem(string id)
    {
        Type commands, client, server;
        TogetherNetworkState state = UeiPanel.GetTogetherNetworkState(out commands, out client, out server);
        // A mod's item has no prefab among the resources: its mod's factory makes it here, and online
        // the policy has the server make it by a command instead.
        bool customItem = CuCoreLibHelper.IsCustomItem(id) || SexModHelper.IsRegistered(id);
        GameObject prefab = Resources.Load<GameObject>(ItemResourcePrefix + id);
        switch (UeiCheatPolicy.GiveRoute(state, customItem, prefab != null))
        {
            case UeiGiveRoute.LocalFactory:
            case UeiGiveRoute.LocalOnline:
                Body body = PlayerCamera.main != null ? PlayerCamera.main.body : null;
                if (body == null)
                {
                    return UeiPanel.CheatActionResult.Rejected;
                }
                Vector3 at = body.transform.position;
                // CUCoreLib is asked first; an id it doesn't make may still be the other mod's.
                GameObject made = customItem ? CuCoreLibHelper.CreateInstance(id, at, 0f) : Object.Instantiate(prefab, at, Quaternion.identity);
                if (made == null && customItem)
                {
                    made = SexModHelper.CreateInstance(id, at, 0f);
                }
                return made != null ? UeiPanel.CheatActionResult.Completed : UeiPanel.CheatActionResult.Rejected;
            case UeiGiveRoute.ServerCommand:
            case UeiGiveRoute.OperatorCommand:
                // Nothing checked the id before: it must stay one token of the command.
                return IsSafeToken(id) ? Send(commands, "give " + id) : UeiPanel.CheatActionResult.Rejected;
            default:
                return UeiPanel.CheatActionResult.Rejected;
        }
    }

    /// <summary>
    /// The placement's spawn action: the entity's resource made at the point, or the spawn command.
    /// </summary>
    internal static UeiPanel.CheatActionResult SpawnEntity(UeiEntry entry, Vector2 position)
    {
        Type commands, client, server;
        TogetherNetworkState state = UeiPanel.GetTogetherNetworkState(out commands, out client, out server);
        switch (UeiCheatPolicy.WorldRoute(state))
        {
            case UeiGiveRoute.LocalFactory:
                // Offline nothing else shares the world, so the entity is made here; its id is its
                // resource path. Online the policy sends every spawn to the server.
                GameObject prefab = Resources.Load<GameObject>(entry.Id);
                if (prefab == null)
                {
                    return UeiPanel.CheatActionResult.Rejected;
                }
                Object.Instantiate(prefab, new Vector3(position.x, position.y, 0f), Quaternion.identity);
                return UeiPanel.CheatActionResult.Completed;
            case UeiGiveRoute.ServerCommand:
                // The placement already refused an unsafe id and a point that isn't finite; "R" keeps
                // the point exact and the invariant culture keeps '.' as the separator on any locale.
                return Send(commands, "spawn " + entry.Id + " " +
                    position.x.ToString("R", CultureInfo.InvariantCulture) + " " +
                    position.y.ToString("R", CultureInfo.InvariantCulture));
            default:
                return UeiPanel.CheatActionResult.Rejected;
        }
    }

    private static UeiPanel.CheatActionResult Send(Type commands, string command)
    {
        MethodInfo send = UeiOptionalTypes.StaticMethod(commands, "Send", typeof(void), typeof(string));
        if (send == null)
        {
            return UeiPanel.CheatActionResult.Rejected;
        }
        try
        {
            send.Invoke(null, new object[] { command });
            return UeiPanel.CheatActionResult.RequestSent;
        }
        catch (Exception ex)
        {
            UeiPlugin.LogWarning("UEI command failed: " + command + ": " + (ex.InnerException ?? ex).Message);
            return UeiPanel.CheatActionResult.Rejected;
        }
    }
}
