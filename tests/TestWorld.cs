using System;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using UnityEngine;
using Xunit;

// The engine, the game and the plug-in keep their state in statics, as in a game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The example host's world, built once, with a freshly loaded plug-in for each test.
/// </summary>
internal static class TestWorld
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "uei-tests-" + Guid.NewGuid().ToString("N"));
    private static bool _built;
    private static BaseUnityPlugin _plugin;

    /// <summary>Loads the plug-in anew, with a fresh config unless it is kept, and settles input.</summary>
    internal static void Reload(bool keepConfig = false)
    {
        if (!_built)
        {
            _built = true;
            World.Build(Folder);
        }
        if (_plugin != null)
        {
            UnityEngine.Object.Destroy(_plugin.gameObject);
        }
        if (!keepConfig && Directory.Exists(Paths.ConfigPath))
        {
            Directory.Delete(Paths.ConfigPath, true);
        }
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            Input.SetKey(key, false);
        }
        Input.mousePosition = new Vector3(10f, 10f, 0f);
        Together.Session.Set("none");
        PlayerCamera.main.dragItem = null;
        PlayerCamera.main.alerts.Clear();
        _plugin = World.LoadPlugin();
        PlayerLoop.Run(2);
    }

    /// <summary>Runs the host's actions, one a line.</summary>
    internal static void Do(string actions)
    {
        foreach (string line in actions.Split('\n'))
        {
            Program.Run(line);
        }
    }

    /// <summary>Frames until the resources are loaded and published.</summary>
    internal static void LoadSources()
    {
        for (int i = 0; i < 2000 && UeiNativeAcquisition.State == UeiAcquisitionLoadState.Loading; i++)
        {
            PlayerLoop.RunFrame();
            Thread.Sleep(1);
        }
    }

    internal static GameObject Ui(string name) =>
        PlayerLoop.Roots.SelectMany(root => root.GetComponentsInChildren<Transform>(true)).First(t => t.name == name).gameObject;

    internal static string Text(string name) => Ui(name).GetComponentInChildren<TMPro.TMP_Text>().text;

    internal static int Spawned(string name) => PlayerLoop.Roots.Count(root => root.name == name + "(Clone)");
}
