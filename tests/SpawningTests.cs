/*
 * Tests the spawning commands. A command takes names that may each be followed by a count, and
 * each name resolves through the registry, optionally within one category. Results are checked in
 * the printed replies, the live entity list, the props found in the scene and the inventory. It
 * also tests the per-run spawn record that undo and clearspawned work from.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SpawningTests : PluginTest
{
    [Fact]
    public void SpawnResolvesEachNameWithItsCount()
    {
        // rat takes the count 2 and crate defaults to 1. Two existing rats plus two new ones give
        // four.
        Assert.Contains("Spawned 2x rat [Denizen] Rat (game entity list)", Run("spawn rat 2 crate"));
        Assert.Equal(4, Live("Rat").Length);
        Assert.Single(Object.FindObjectsByType<CL_Prop>(FindObjectsSortMode.None));
        Assert.Contains("Nothing called 'zzz'. Try: find zzz", Run("spawn zzz"));
        // A partial name picks the best match and says how many others also matched.
        Assert.Contains("Using 'rat' (3 other matches, see: find ra)", Run("spawn ra"));
    }

    [Fact]
    public void CategorySpawnsKeepToTheirCategory()
    {
        Assert.Contains("Nothing called 'crate' in Denizen.", Run("spawndenizen crate"));
        Assert.Contains("Spawned 1x crate [Prop]", Run("spawnprop crate"));
        Assert.Contains("Spawned 1x spark_fx [Object]", Run("spawnobject spark"));
        Assert.Contains("Spawned 1x flare [Item]", Run("dropitem flare"));
        Assert.Single(Live("Flare"));
        // dropitem puts the flare in the world rather than in the inventory.
        Assert.Empty(Inventory.instance.items);
    }

    [Fact]
    public void SpawnHereLandsInFrontOfThePlayer()
    {
        Assert.Contains("Spawned 1x teeth in front of you.", Run("spawnhere teeth"));
        Vector3 p = Live("Teeth").Last().transform.position;
        // spawnhere places the Teeth 2.5 m ahead at y 0.5.
        Assert.Equal(2.5f, p.z, 3);
        Assert.Equal(0.5f, p.y, 3);
    }

    [Fact]
    public void NameCountsSkipStrayCountsAndClampCounts()
    {
        // The stray 5 after a count is skipped, not treated as a name, so no "Nothing called"
        // reply appears. The count 0 is raised to 1.
        string said = Run("spawnhere rat 2 5 teeth rat_king 0");
        Assert.Contains("Spawned 2x rat", said);
        Assert.Contains("Spawned 1x teeth", said);
        Assert.Contains("Spawned 1x rat_king", said);
        Assert.DoesNotContain("Nothing called", said);
    }

    [Fact]
    public void GiveAndGiveAllFillTheInventory()
    {
        Assert.Contains("Gave 2x flare", Run("give flare 2 piton"));
        Assert.Equal(new[] { "Flare", "Flare", "Piton" }, Inventory.instance.items.Select(i => i.itemName));
        Assert.Contains("Nothing called 'rat' in Item.", Run("give rat"));
        Inventory.instance.ClearInventory();
        // giveall hands over all 6 registry items, since the default cap is higher.
        Assert.Equal("Gave 6 items.\n", Run("giveall"));
        Assert.Equal(6, Inventory.instance.items.Count);
    }

    [Fact]
    public void UndoRemovesTheNewestSpawnsFirst()
    {
        Run("spawnhere rat");
        Run("spawnhere teeth");
        Assert.Equal("Removed Teeth\n", Run("undo"));
        // The newest spawn goes first. Asking for 5 removes only the one spawn left.
        Assert.Equal("Removed 1 spawned things.\n", Run("undo 5"));
        Assert.Equal(2, Live("Rat").Length);
        Assert.Equal("Nothing to undo.\n", Run("undo"));
    }

    [Fact]
    public void ClearSpawnedRemovesEverySpawnOfThisRun()
    {
        Run("spawnhere rat 3");
        Assert.Equal("Removed 3 spawned things.\n", Run("clearspawned"));
        // Only this run's three spawns are removed; the two rats that were already there remain.
        Assert.Equal(2, Live("Rat").Length);
    }

    [Fact]
    public void EmbeddedEntrySpawnsItsSingleChildWrapper()
    {
        Run("spawn crab");
        // The embedded crab is spawned as its single-child Wrapper, under a root named
        // OmniSpawn_crab. Undo then removes the whole thing.
        Transform crab = Live("Crab").Single().transform;
        Assert.Equal("Wrapper", crab.parent.name);
        Assert.Equal("OmniSpawn_crab", crab.root.name);
        Run("undo");
        Assert.Empty(Live("Crab"));
    }
}
