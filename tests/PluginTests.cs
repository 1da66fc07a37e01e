/*
 * Tests the plugin's life cycle: loading settings, the config file, command registration, resets
 * when a run starts, the delayed ready message and the extra console key. Load with config text
 * reloads the plugin and returns its log. Load(null) goes back to the defaults, and it sits in
 * finally blocks so no test leaves changed settings behind.
 */
using System.IO;
using OmniConsole;
using UnityEngine;
using Xunit;

public class PluginTests : PluginTest
{
    [Fact]
    public void LoadBindsTheConfigFileAddsTheMenuLogsAndRegistersEveryCommand()
    {
        try
        {
            string log = Load("[General]\nGiveAllLimit = 2\nSpawnMenuKey = F6\n");
            Assert.Contains("[Info   :OmniConsole] OmniConsole 1.0.1 loaded.", log);
            Assert.Equal(KeyCode.F6, Plugin.SpawnMenuKey.Value);
            Assert.NotNull(Plugin.Instance.GetComponent<SpawnMenu>());
            // Two commands are removed from the console. After one frame they answer again, so the
            // plugin puts its commands back on its own.
            CommandConsole.RemoveCommand("giveall");
            CommandConsole.RemoveCommand("echo");
            Frames(1);
            // GiveAllLimit = 2 from the loaded text caps how many items giveall hands out.
            Assert.Contains("capped at 2", Run("giveall"));
            Assert.Equal("hi\n", Run("echo hi"));

            Load(null);
            // After the defaults are reloaded, the config file holds every default value and its
            // description line.
            string cfg = File.ReadAllText(Path.Combine(ConfigDir, Plugin.GUID + ".cfg"));
            foreach (string line in new[] { "[General]", "## Key that opens/closes the OmniConsole spawn browser.", "SpawnMenuKey = F3",
                                            "AutoEnableCheats = false", "GiveAllLimit = 300", "ExtraConsoleKey = F4", "[Spawning]", "SpawnFacesPlayer = true" })
                Assert.Contains(line, cfg);
        }
        finally { Load(null); }
    }

    [Fact]
    public void NewRunDropsSpawnsAndFreezeRecordsAndTurnsCheatsOnWhenAsked()
    {
        try
        {
            Load("[General]\nAutoEnableCheats = true\n");
            Run("spawnhere crate");
            Run("freezedenizens true");
            GameObject crate = Object.FindObjectsByType<CL_Prop>(FindObjectsSortMode.None)[0].gameObject;
            // DontDestroyOnLoad keeps the crate alive through the run start. The later checks then
            // show that the undo history was dropped, not that the crate was destroyed.
            Object.DontDestroyOnLoad(crate);
            Run("cheats false");
            SampleRun.Start();
            // After the run starts, cheats come back on because AutoEnableCheats is set. The
            // freeze record is gone, so freezedenizens freezes all 3 again instead of unfreezing.
            Frames(31);
            Assert.True(CommandConsole.cheatsEnabled);
            Assert.Equal("Nothing to undo.\n", Run("undo"));
            Assert.True(crate);
            Assert.StartsWith("Froze 3 denizens.", Run("freezedenizens"));
            Object.Destroy(crate);
        }
        finally { Load(null); }
    }

    [Fact]
    public void ReadyIsPrintedTwoSecondsAfterTheRunStarts()
    {
        // Nothing is printed in the first 60 frames. The message with the registry counts appears
        // within the next 90.
        Assert.DoesNotContain("OmniConsole ready", Frames(60));
        Assert.Contains("OmniConsole ready - Denizen: 4, Item: 6, Prop: 6, Entity: 1, Object: 1.", Frames(90));
    }

    [Fact]
    public void ExtraConsoleKeyTogglesTheConsole()
    {
        Engine.Press(KeyCode.F4);
        Frames(1);
        Assert.True(CommandConsole.IsConsoleVisible());
        Engine.Press(KeyCode.F4);
        Frames(1);
        Assert.False(CommandConsole.IsConsoleVisible());
    }
}
