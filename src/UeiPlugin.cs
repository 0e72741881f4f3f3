using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

/// <summary>
/// The BepInEx entry point: loads the favourites, applies the input patches and creates the
/// runtime; on destroy it undoes all of that.
/// </summary>
[BepInPlugin(Guid, "UEI", "1.0.0")]
public sealed class UeiPlugin : BaseUnityPlugin
{
    internal const string Guid = "uei.catalog";
    private static UeiPlugin _instance;
    private ConfigEntry<string> _favorites;
    private Harmony _harmony;
    private GameObject _runtime;

    private void Awake()
    {
        _instance = this;
        _favorites = Config.Bind("Catalog", "Favorites", string.Empty, "Favourite entry keys, joined by '|'.");
        ConfigEntry<KeyCode> toggleKey = Config.Bind("Catalog", "ToggleKey", KeyCode.F2, "Shows and hides the catalog.");
        UeiFavorites.Load(_favorites.Value);
        _harmony = new Harmony(Guid);
        _harmony.PatchAll(typeof(UeiPlugin).Assembly);
        // The runtime outlives scene loads; the plug-in's object belongs to the loader.
        _runtime = new GameObject("UEI.Runtime");
        DontDestroyOnLoad(_runtime);
        _runtime.AddComponent<UeiRuntime>().Init(toggleKey.Value);
        LogInfo("UEI loaded; " + toggleKey.Value + " shows the catalog.");
    }

    private void OnDestroy()
    {
        // Only this plug-in's own patches are removed; another mod's on the same methods stay.
        _harmony?.UnpatchAll(Guid);
        Destroy(_runtime);
        UeiMissingIcon.Release();
        UeiInput.Reset();
        if (_instance == this)
        {
            _instance = null;
        }
    }

    internal static void LogInfo(string message)
    {
        if (_instance != null)
        {
            _instance.Logger.LogInfo(message);
        }
    }

    internal static void LogWarning(string message)
    {
        if (_instance != null)
        {
            _instance.Logger.LogWarning(message);
        }
    }

    internal static void SaveFavorites()
    {
        if (_instance != null)
        {
            _instance._favorites.Value = UeiFavorites.Serialize();
        }
    }
}
