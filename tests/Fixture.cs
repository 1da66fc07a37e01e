// The shared fixture: the plugin loaded as the loader does, a new SampleRun started and frames
// run before each test; lines typed into the console, with what is printed captured.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using OmniConsole;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class PluginTest
{
    protected static readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "omniconsole-tests");
    private static GameObject loader;

    protected PluginTest()
    {
        if (loader == null) Load(null);
        SampleRun.Start();
        Frames(31);
        Run("cheats true");
        Capture(Registry.EnsureBuilt);
    }

    /// <summary>Loads the plugin anew, as the loader does, with this config file (null: no file).</summary>
    protected static string Load(string cfg)
    {
        Paths.ConfigPath = ConfigDir;
        Directory.CreateDirectory(ConfigDir);
        string path = Path.Combine(ConfigDir, Plugin.GUID + ".cfg");
        if (cfg == null) File.Delete(path);
        else File.WriteAllText(path, cfg);
        UnityEngine.Object.Destroy(loader);
        return Capture(() =>
        {
            loader = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(loader);
            loader.AddComponent<Plugin>();
        });
    }

    protected static string Frames(int n) => Capture(() => { for (int i = 0; i < n; i++) Engine.Frame(); });

    protected static string Run(string line) => Capture(() => CommandConsole.instance.ExecuteCommand(line, false));

    protected static string Capture(Action action)
    {
        TextWriter old = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try { action(); }
        finally { Console.SetOut(old); }
        return text.ToString();
    }

    protected static ENT_Player Player => ENT_Player.GetPlayer();

    protected static GameEntity[] Live(string name) => GameEntity.entities.Where(g => g.name == name).ToArray();

    protected static void Look(float x, float y, float z)
    {
        Transform eye = Player.cam.transform;
        eye.rotation = Quaternion.LookRotation(new Vector3(x, y, z) - eye.position);
    }
}
