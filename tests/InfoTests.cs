/*
 * Tests the read-only commands that report information: the command listing, registry search and
 * lists, the spawnables dump file, rescan, the events and live-entity lists, and the player
 * position. Most expected strings are matched exactly, so ordering, spacing and wording such as "1
 * items" are part of what is checked.
 */
using System.IO;
using OmniConsole;
using UnityEngine;
using Xunit;

public class InfoTests : PluginTest
{
    [Fact]
    public void OmniListsCommandsByGroupWithTheCheatsHint()
    {
        string all = Run("omni");
        Assert.Contains("-- World --", all);
        // The cheats hint only appears once cheats are turned off. The upper-case group name still
        // selects the Player group alone.
        Assert.DoesNotContain("Most commands are cheats", all);
        Run("cheats false");
        string player = Run("omni PLAYER");
        Assert.Contains("Most commands are cheats", player);
        Assert.Contains("-- Player --\nheal Fully heal", player);
        Assert.DoesNotContain("-- World --", player);
    }

    [Fact]
    public void FindSearchesKeysAndSources()
    {
        string found = Run("find silo");
        Assert.StartsWith("2 matches for 'silo':", found);
        // "silo" matches the level source text on both entries, not their keys.
        Assert.Contains("crab  Denizen / level Level Silo", found);
        Assert.Contains("barrel  Prop / level Level Silo", found);
    }

    [Fact]
    public void ListCommandsListOneCategoryWithAFilter()
    {
        // Entries are listed by key, so crab comes before rat. The filter "rat" also catches
        // crate, which gives three spawnables.
        Assert.StartsWith("4 denizens:\ncrab  Denizen / level Level Silo\nrat  Denizen / game entity list", Run("listdenizens"));
        Assert.Equal("1 items:\nrope_coil  Item / asset database\n", Run("listitems rope"));
        Assert.StartsWith("3 spawnables:", Run("listspawnables rat"));
    }

    [Fact]
    public void DumpSpawnablesWritesTheList()
    {
        string path = Path.Combine(ConfigDir, "OmniConsole_Spawnables.txt");
        // The file is deleted first, so its presence afterwards proves the command wrote it.
        File.Delete(path);
        Assert.Equal("Wrote full list to: " + path + "\n", Run("dumpspawnables"));
        string text = File.ReadAllText(path);
        Assert.StartsWith("OmniConsole spawnables (18)", text);
        // Under each category header, keys are padded to 48 characters before the source column.
        Assert.Contains("==== Prop ====\n" + "barrel".PadRight(48) + "level: Level Silo\n" + "bucket".PadRight(48) + "prefab\n", text);
    }

    [Fact]
    public void RescanFindsNewAssets()
    {
        // The new asset raises the Object count from 1 to 2. The finally block destroys it and
        // rebuilds the registry so other tests see the usual counts.
        GameObject lamp = new GameObject("Lamp").MarkAsset();
        try { Assert.EndsWith("Rescanned: Denizen: 4, Item: 6, Prop: 6, Entity: 1, Object: 2\n", Run("rescan")); }
        finally { Object.Destroy(lamp); Registry.Build(); }
    }

    [Fact]
    public void ListEventsMarksHiddenOnes()
    {
        // Hidden events are still listed, with a marker. The filter matches regardless of case.
        Assert.Equal("3 events:\nBlackout\nGas Leak\nNight Shift (hidden)\n", Run("listevents"));
        Assert.Equal("1 events:\nGas Leak\n", Run("listevents GAS"));
    }

    [Fact]
    public void ListLiveGroupsEntitiesByName()
    {
        Assert.Equal("4 live entities:\nRat  x2\nTeeth  x1\nVent  x1\n", Run("listlive"));
        Assert.Equal("1 live entities:\nVent  x1\n", Run("listlive vent"));
    }

    [Fact]
    public void ListNearbyGivesDistanceAndHealth()
    {
        // Only the two rats, each 4.1 m away, fall within the 5 m radius.
        Assert.Equal("2 entities within 5m:\n4.1m  Rat  hp 100\n4.1m  Rat  hp 100\n", Run("listnearby 5"));
    }

    [Fact]
    public void PosPrintsThePlayersPosition()
    {
        Player.Teleport(new Vector3(1.5f, 2f, -3f));
        Assert.Equal("Position: 1.50 2.00 -3.00\n", Run("pos"));
    }
}
