/*
 * Binds by reflection to static methods of optional item registries and a multiplayer API that may
 * not be loaded, and wraps them so callers get null, false or empty results when a target is
 * missing or throws. UeiOptionalTypes resolves types by full name across loaded assemblies and
 * caches hits and misses until an assembly load bumps a generation counter. Each helper's
 * EnsureBindings rebinds its MethodInfo fields when that generation differs from the one it last
 * bound at, so a registry loaded later is picked up on the next call. Out parameters are read back
 * from the argument array after Invoke.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

internal static class UeiOptionalTypes
{
    /// <summary>
    /// Guards Types, _assemblies and _cachedGeneration so concurrent Find calls see one consistent
    /// cache.
    /// </summary>
    private static readonly object Gate = new object();
    /// <summary>
    /// Maps a full name to its Type, or to null when not found, so misses are not rescanned until
    /// the generation changes.
    /// </summary>
    private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(
        StringComparer.Ordinal
    );
    private static Assembly[] _assemblies = Array.Empty<Assembly>();
    /// <summary>
    /// _generation is bumped by each assembly load; _cachedGeneration is the value the cache was
    /// built at, starting at -1 so the first Find rebuilds.
    /// </summary>
    private static int _generation;
    private static int _cachedGeneration = -1;

    static UeiOptionalTypes()
    {
        // Incremented with Interlocked and read with Volatile.Read, since the load event and
        // readers need not share a lock.
        AppDomain.CurrentDomain.AssemblyLoad += delegate
        {
            System.Threading.Interlocked.Increment(ref _generation);
        };
    }

    internal static int Generation
    {
        get { return System.Threading.Volatile.Read(ref _generation); }
    }

    internal static Type Find(string fullName)
    {
        lock (Gate)
        {
            int generation = Generation;
            // A new assembly may define names cached as missing, so the whole cache and assembly
            // snapshot are rebuilt.
            if (_cachedGeneration != generation)
            {
                Types.Clear();
                _assemblies = AppDomain.CurrentDomain.GetAssemblies();
                _cachedGeneration = generation;
            }

            Type cached;
            if (Types.TryGetValue(fullName, out cached))
            {
                return cached;
            }

            Type found = null;
            foreach (Assembly assembly in _assemblies)
            {
                // An assembly whose lookup throws is skipped and the scan continues.
                try
                {
                    found = assembly.GetType(fullName, throwOnError: false);
                }
                catch
                {
                    continue;
                }
                if (found != null)
                {
                    break;
                }
            }

            // The first assembly defining the name wins; a null result is cached as well.
            Types[fullName] = found;
            return found;
        }
    }

    /// <summary>
    /// Yields a public static method with exactly these parameter types, or null when the type is
    /// null or not visible, the lookup throws, or the return type differs.
    /// </summary>
    internal static MethodInfo StaticMethod(Type type, string name, Type returnType, params Type[] parameters)
    {
        if (type?.IsVisible != true)
        {
            return null;
        }
        try
        {
            MethodInfo method = type.GetMethod(
                name,
                BindingFlags.Public | BindingFlags.Static,
                null,
                parameters,
                null
            );
            // Return types are compared exactly, so a method returning a derived type is rejected.
            return method?.ReturnType == returnType ? method : null;
        }
        catch
        {
            return null;
        }
    }
}

internal static class CuCoreLibHelper
{
    /// <summary>
    /// Generation these bindings were resolved at; -1 forces resolution on first use. Each
    /// MethodInfo stays null when its target is absent.
    /// </summary>
    private static int _generation = -1;
    private static MethodInfo _tryGetIcon;
    private static MethodInfo _tryGetCustomInfo;
    private static MethodInfo _tryGetItemInfo;
    private static MethodInfo _instantiate;
    private static MethodInfo _isAvailable;
    private static MethodInfo _isRunning;
    private static MethodInfo _isClient;
    private static MethodInfo _isServer;

    /// <summary>
    /// _generation is written only after all bindings are resolved.
    /// </summary>
    private static void EnsureBindings()
    {
        int generation = UeiOptionalTypes.Generation;
        if (_generation == generation)
        {
            return;
        }

        // A null registry makes each StaticMethod lookup below return null.
        Type registry = UeiOptionalTypes.Find("CUCoreLib.Registries.ItemRegistry");
        _tryGetIcon = UeiOptionalTypes.StaticMethod(
            registry,
            "TryGetIcon",
            typeof(bool),
            typeof(string),
            typeof(Sprite).MakeByRefType()
        );
        Type customInfo = UeiOptionalTypes.Find("CUCoreLib.Data.CustomItemInfo");
        // The out parameter is a by-ref of a registry-defined type, so it can only be matched once
        // that type is found.
        _tryGetCustomInfo = customInfo == null
            ? null
            : UeiOptionalTypes.StaticMethod(
            registry,
            "TryGetCustomInfo",
            typeof(bool),
            typeof(string),
            customInfo.MakeByRefType()
        );
        _tryGetItemInfo = UeiOptionalTypes.StaticMethod(
            registry,
            "TryGetItemInfo",
            typeof(bool),
            typeof(string),
            typeof(ItemInfo).MakeByRefType()
        );
        _instantiate = UeiOptionalTypes.StaticMethod(
            UeiOptionalTypes.Find("CUCoreLib.Helpers.CustomInstantiate"),
            "InstantiateReturn",
            typeof(GameObject),
            typeof(string),
            typeof(Vector3),
            typeof(Quaternion),
            typeof(float?)
        );
        Type api = UeiOptionalTypes.Find("CUCoreLib.Networking.MultiplayerApi");
        // Properties are bound through their get_ accessors, which are public static methods with
        // no parameters.
        _isAvailable = UeiOptionalTypes.StaticMethod(api, "get_IsAvailable", typeof(bool));
        _isRunning = UeiOptionalTypes.StaticMethod(api, "get_IsRunning", typeof(bool));
        _isClient = UeiOptionalTypes.StaticMethod(api, "get_IsClient", typeof(bool));
        _isServer = UeiOptionalTypes.StaticMethod(api, "get_IsServer", typeof(bool));
        _generation = generation;
    }

    public static Sprite GetCustomItemSprite(string itemId)
    {
        if (string.IsNullOrWhiteSpace(itemId))
        {
            return null;
        }
        EnsureBindings();
        if (_tryGetIcon == null)
        {
            return null;
        }
        try
        {
            // The null slot receives the out Sprite, which reflection writes back into the array.
            object[] arguments = new object[] { itemId, null };
            object result = _tryGetIcon.Invoke(null, arguments);
            // A false or non-bool result ignores the out value.
            return result is bool success && success ? arguments[1] as Sprite : null;
        }
        catch
        {
            return null;
        }
    }

    public static bool IsCustomItem(string itemId)
    {
        if (string.IsNullOrWhiteSpace(itemId))
        {
            return false;
        }

        EnsureBindings();
        if (_tryGetCustomInfo == null)
        {
            return false;
        }

        try
        {
            // Only the bool result is used; the out info is discarded.
            object result = _tryGetCustomInfo.Invoke(null, new object[] { itemId, null });
            return result is bool success && success;
        }
        catch
        {
            return false;
        }
    }

    public static bool TryGetItemInfo(string itemId, out ItemInfo info)
    {
        info = null;
        if (string.IsNullOrWhiteSpace(itemId))
        {
            return false;
        }

        EnsureBindings();
        if (_tryGetItemInfo == null)
        {
            return false;
        }

        try
        {
            object[] arguments = new object[] { itemId, null };
            object result = _tryGetItemInfo.Invoke(null, arguments);
            // A success whose out value is null or not an ItemInfo still counts as failure.
            if (!(result is bool success) || !success)
            {
                return false;
            }
            info = arguments[1] as ItemInfo;
            return info != null;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The key itself as a custom item id gives that item's full name; failing that, a key ending
    /// in "dsc" gives the description of the item named by the rest, so "abcdsc" reads item "abc".
    /// Anything else yields an empty string.
    /// </summary>
    public static string GetItemText(string localeKey)
    {
        if (string.IsNullOrWhiteSpace(localeKey))
        {
            return string.Empty;
        }

        ItemInfo nameInfo;
        if (IsCustomItem(localeKey) && TryGetItemInfo(localeKey, out nameInfo))
        {
            return nameInfo.fullName ?? string.Empty;
        }

        ItemInfo descriptionInfo;
        if (
            localeKey.EndsWith("dsc", StringComparison.Ordinal)
            && IsCustomItem(localeKey.Substring(0, localeKey.Length - 3))
            && TryGetItemInfo(localeKey.Substring(0, localeKey.Length - 3), out descriptionInfo)
        )
        {
            return descriptionInfo.description ?? string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// The rotation becomes a z-axis Euler angle in degrees and the nullable float argument is
    /// passed as 1; a factory exception is logged and yields null.
    /// </summary>
    public static GameObject CreateInstance(string itemId, Vector3 position, float rotation)
    {
        if (
            !IsCustomItem(itemId)
            || _instantiate == null
        )
        {
            return null;
        }

        try
        {
            return _instantiate.Invoke(
                    null,
                    new object[]
                    {
                        itemId,
                        position,
                        Quaternion.Euler(0f, 0f, rotation),
                        1f
                    }
                )
                as GameObject;
        }
        catch (Exception ex)
        {
            UeiPlugin.LogWarning(
                "UEI CUCoreLib factory failed for " + itemId + ": " + ex.Message
            );
            return null;
        }
    }

    /// <summary>
    /// True only when the API reads as both available and running. The state becomes Client or
    /// Server only for a clear true/false pair and stays Unknown when both flags match or either
    /// cannot be read.
    /// </summary>
    public static bool TryGetRunningNetworkState(out TogetherNetworkState state)
    {
        EnsureBindings();
        state = TogetherNetworkState.Unknown;
        if (ReadBool(_isAvailable) != true || ReadBool(_isRunning) != true)
        {
            return false;
        }

        bool? client = ReadBool(_isClient);
        bool? server = ReadBool(_isServer);
        if (client == true && server == false)
        {
            state = TogetherNetworkState.Client;
        }
        else if (server == true && client == false)
        {
            state = TogetherNetworkState.Server;
        }
        return true;
    }

    /// <summary>
    /// A null getter, a throwing getter or a non-bool value all give null, so callers compare with
    /// true.
    /// </summary>
    private static bool? ReadBool(MethodInfo getter)
    {
        try
        {
            object value = getter?.Invoke(null, null);
            return value is bool result ? result : (bool?)null;
        }
        catch
        {
            return null;
        }
    }
}

internal static class SexModHelper
{
    private static int _generation = -1;
    private static MethodInfo _isRegistered;
    private static MethodInfo _getIcon;
    private static MethodInfo _createInstance;

    /// <summary>
    /// Same generation-keyed rebinding as the other helper, against a registry exposing
    /// IsRegistered, GetIcon and CreateInstance.
    /// </summary>
    private static void EnsureBindings()
    {
        int generation = UeiOptionalTypes.Generation;
        if (_generation == generation)
        {
            return;
        }

        Type registry = UeiOptionalTypes.Find("ScavPrototypeSexMod.Registers.ItemRegistry");
        _isRegistered = UeiOptionalTypes.StaticMethod(
            registry,
            "IsRegistered",
            typeof(bool),
            typeof(string)
        );
        _getIcon = UeiOptionalTypes.StaticMethod(
            registry,
            "GetIcon",
            typeof(Sprite),
            typeof(string)
        );
        _createInstance = UeiOptionalTypes.StaticMethod(
            registry,
            "CreateInstance",
            typeof(GameObject),
            typeof(string),
            typeof(Vector2),
            typeof(float)
        );
        _generation = generation;
    }

    /// <summary>
    /// False for blank ids, a missing method, a throwing call or a non-bool result.
    /// </summary>
    public static bool IsRegistered(string itemId)
    {
        if (string.IsNullOrWhiteSpace(itemId))
        {
            return false;
        }
        EnsureBindings();
        if (_isRegistered == null)
        {
            return false;
        }
        try
        {
            object result = _isRegistered.Invoke(null, new object[] { itemId });
            return result is bool value && value;
        }
        catch
        {
            return false;
        }
    }

    public static Sprite GetCustomItemSprite(string itemId)
    {
        if (string.IsNullOrWhiteSpace(itemId))
        {
            return null;
        }
        EnsureBindings();
        if (_getIcon == null)
        {
            return null;
        }
        try
        {
            return _getIcon.Invoke(null, new object[] { itemId }) as Sprite;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This factory takes a 2D position and a bare float rotation. IsRegistered runs EnsureBindings
    /// first, so _createInstance is current, and a missing factory yields null through the
    /// null-conditional call.
    /// </summary>
    public static GameObject CreateInstance(string itemId, Vector2 position, float rotation)
    {
        if (!IsRegistered(itemId))
        {
            return null;
        }

        try
        {
            return _createInstance?.Invoke(
                    null,
                    new object[] { itemId, position, rotation }
                )
                as GameObject;
        }
        catch (Exception ex)
        {
            UeiPlugin.LogWarning(
                "UEI SexMod factory failed for " + itemId + ": " + ex.Message
            );
            return null;
        }
    }
}
