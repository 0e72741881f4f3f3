// Stand-ins for the optional mods that the plug-in binds by name: the CUCoreLib item registry,
// instantiation and multiplayer API, the ScavPrototypeSexMod item registry, and the multiplayer
// mod's command channel, client state and server settings. Each is a small registry or state
// that a host fills.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CUCoreLib.Data
{
    public sealed class CustomItemInfo
    {
        public string id = string.Empty;
        public ItemInfo info = new ItemInfo();
        public Sprite icon;
        public GameObject prefab;
    }
}

namespace CUCoreLib.Registries
{
    using CUCoreLib.Data;

    public static class ItemRegistry
    {
        private static readonly Dictionary<string, CustomItemInfo> Items = new Dictionary<string, CustomItemInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Registers the item and adds it to the game's item table.</summary>
        public static void Register(CustomItemInfo item)
        {
            Items[item.id] = item;
            Item.GlobalItems[item.id] = item.info;
        }

        public static bool TryGetCustomInfo(string id, out CustomItemInfo info) => Items.TryGetValue(id, out info);

        public static bool TryGetIcon(string id, out Sprite icon)
        {
            icon = Items.TryGetValue(id, out CustomItemInfo item) ? item.icon : null;
            return icon != null;
        }

        public static bool TryGetItemInfo(string id, out ItemInfo info)
        {
            info = Items.TryGetValue(id, out CustomItemInfo item) ? item.info : null;
            return info != null;
        }
    }
}

namespace CUCoreLib.Helpers
{
    using CUCoreLib.Data;
    using CUCoreLib.Registries;

    public static class CustomInstantiate
    {
        /// <summary>Makes the registered item's prefab at the point, with the given condition.</summary>
        public static GameObject InstantiateReturn(string id, Vector3 position, Quaternion rotation, float? condition)
        {
            if (!ItemRegistry.TryGetCustomInfo(id, out CustomItemInfo item) || item.prefab == null)
            {
                return null;
            }
            GameObject made = Object.Instantiate(item.prefab, position, rotation);
            Item component = made.GetComponent<Item>();
            if (component != null && condition.HasValue)
            {
                component.condition = condition.Value;
            }
            return made;
        }
    }
}

namespace CUCoreLib.Networking
{
    public static class MultiplayerApi
    {
        public static bool IsAvailable => true;
        public static bool IsRunning => Together.Session.Mode != "none";
        public static bool IsClient => Together.Session.Mode.StartsWith("client", StringComparison.Ordinal);
        public static bool IsServer => Together.Session.Mode.StartsWith("server", StringComparison.Ordinal);
    }
}

namespace ScavPrototypeSexMod.Registers
{
    public static class ItemRegistry
    {
        private static readonly Dictionary<string, (Sprite icon, GameObject prefab)> Items =
            new Dictionary<string, (Sprite, GameObject)>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Registers the item and adds it to the game's item table.</summary>
        public static void Register(string id, ItemInfo info, Sprite icon, GameObject prefab)
        {
            Items[id] = (icon, prefab);
            Item.GlobalItems[id] = info;
        }

        public static bool IsRegistered(string id) => Items.ContainsKey(id);
        public static Sprite GetIcon(string id) => Items.TryGetValue(id, out var item) ? item.icon : null;

        public static GameObject CreateInstance(string id, Vector2 position, float rotation) =>
            Items.TryGetValue(id, out var item) && item.prefab != null
                ? Object.Instantiate(item.prefab, position, Quaternion.Euler(0f, 0f, rotation))
                : null;
    }
}

namespace Together
{
    /// <summary>The session as a game sets it: none, client, clientadmin, server or servercheats.</summary>
    public static class Session
    {
        public static string Mode { get; private set; } = "none";

        public static void Set(string mode)
        {
            if (Array.IndexOf(new[] { "none", "client", "clientadmin", "server", "servercheats" }, mode) < 0)
            {
                throw new ArgumentException("Unknown session mode: " + mode);
            }
            Mode = mode;
        }
    }

    public static class ClientState
    {
        public static bool AdminGranted => Session.Mode == "clientadmin";
    }

    public static class ServerTuner
    {
        public static bool CheatsEnabled => Session.Mode == "servercheats";
    }

    /// <summary>Records each command sent in a running session.</summary>
    public static class Commands
    {
        public static readonly List<string> Sent = new List<string>();

        public static void Send(string command)
        {
            if (Session.Mode == "none")
            {
                throw new InvalidOperationException("No session is running.");
            }
            Sent.Add(command);
        }
    }
}
