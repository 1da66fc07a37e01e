/*
 * These tests check the registry that indexes spawnable objects: which category and source each
 * entry gets, which roots are refused, how keys are formed and numbered, and how search and lookup
 * rank matches. They read the shared registry state, so any test that adds objects must rebuild it
 * afterwards.
 */
using System.Linq;
using OmniConsole;
using UnityEngine;
using Xunit;

public class DEN_Hunter_Arm : Denizen { }
public class DEN_Lurker : MonoBehaviour { }

public class RegistryTests : PluginTest
{
    [Fact]
    public void EachSourceGivesItsEntriesTheirCategory()
    {
        // Entries are sorted by key so the joined text is stable; each entry reads as key,
        // category and source, plus "embedded" when that flag is set.
        Assert.Equal("barrel Prop Level Silo embedded, battery Item asset database, bucket Prop prefab, chalk Item asset database, "
                   + "crab Denizen Level Silo embedded, crate Prop prefab, flare Item game entity list, ladder Prop prefab, lantern Item asset database, "
                   + "piton Item asset database, plank Prop prefab, rat Denizen game entity list, rat_king Denizen asset database, rope_coil Item asset database, "
                   + "spark_fx Object prefab, teeth Denizen asset database, toolbox Prop prefab, vent Entity game entity list",
            string.Join(", ", Registry.All.OrderBy(e => e.key).Select(e => e.key + " " + e.category + " " + e.source + (e.embedded ? " embedded" : ""))));
        // The embedded crab entry is expected to hold a prefab named Wrapper.
        Assert.Equal("Wrapper", Registry.Find("crab", null, out _).prefab.name);
    }

    [Fact]
    public void ForbiddenRootsAndPartTypesAreRefusedAndDuplicatesNumbered()
    {
        GameObject bag = new GameObject("Bag").MarkAsset(), arm = new GameObject("Arm").MarkAsset(), lurker = new GameObject("Lurker").MarkAsset();
        GameObject crate = new GameObject("Crate").MarkAsset(), cam = new GameObject("Cam").MarkAsset();
        // Pocket has no marker of its own; it only carries an Inventory under Bag, and that is
        // enough for Bag to be expected absent.
        GameObject pocket = new GameObject("Pocket");
        pocket.transform.SetParent(bag.transform);
        try
        {
            pocket.AddComponent<Inventory>();
            arm.AddComponent<DEN_Hunter_Arm>();
            lurker.AddComponent<DEN_Lurker>();
            cam.AddComponent<Camera>();
            Registry.Build();
            Assert.Null(Registry.Find("bag", null, out _));
            Assert.Null(Registry.Find("cam", null, out _));
            Assert.Equal(Category.Entity, Registry.Find("arm", null, out _).category);
            Assert.Equal(Category.Denizen, Registry.Find("lurker", null, out _).category);
            // The new Crate clashes with the existing crate key, so it is stored as crate#2 with
            // category Object.
            Assert.Equal(Category.Object, Registry.Find("crate#2", null, out _).category);
            Assert.Null(Registry.Find("hud_canvas", null, out _));
        }
        finally
        {
            // Pocket is not listed because destroying Bag takes its child with it; the rebuild
            // then restores the registry for the other tests.
            foreach (GameObject g in new[] { bag, arm, lurker, crate, cam }) Object.Destroy(g);
            Registry.Build();
        }
    }

    [Fact]
    public void MakeKeyTrimsJoinsDropsAndLowercases()
    {
        // The outer spaces are trimmed, each inner space becomes an underscore (two spaces give
        // big__), and the quotes and semicolon are dropped.
        Assert.Equal("big__crate", Registry.MakeKey("  Big  \"Crate\";"));
        Assert.Equal("", Registry.MakeKey(null));
    }

    [Fact]
    public void SearchRanksExactThenPrefixThenShorter()
    {
        // rat matches exactly, rat_king starts with the query, and crate only contains it.
        Assert.Equal(new[] { "rat", "rat_king", "crate" }, Registry.Search("RAT", null).Select(e => e.key));
        Assert.Equal(new[] { "crab", "barrel" }, Registry.Search("level silo", null).Select(e => e.key));
        // An empty query returns all 18 entries.
        Assert.Equal(18, Registry.Search("", null).Count);
    }

    [Fact]
    public void FindCountsAlternativesAndKeepsToTheCategory()
    {
        // "ra" occurs in rat, rat_king, crate and crab; rat is returned and the other three are
        // counted.
        Assert.Equal("rat", Registry.Find("ra", null, out int others).key);
        Assert.Equal(3, others);
        Assert.Equal("rat", Registry.Find("rat", null, out others).key);
        Assert.Equal(0, others);
        Assert.Null(Registry.Find("crate", Category.Denizen, out _));
        Assert.Equal("rat_king", Registry.Find("king", Category.Denizen, out _).key);
    }
}
