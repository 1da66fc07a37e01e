/*
 * Tests the commands that act on whatever the player's view ray hits. Each test aims with Look,
 * runs a command through Run, then checks the printed reply or where the affected object ended up.
 * Near accepts vectors within 0.01 units of each other, so float rounding in the placement math
 * does not fail a test. Newest takes the last transform with a given name, so a spawned object is
 * picked over same-named ones already present. Tests that change settings through Load call
 * Load(null) in a finally block, so later tests run with the default settings.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AimTests : PluginTest
{
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);

    private static Transform Newest(string name) => GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.None).Last(t => t.name == name);

    [Fact]
    public void SpawnLandsOnTheFloorPushedOutAndFacingThePlayer()
    {
        Look(0f, 0f, 6f);
        Run("spawn rat");
        // The aim point is on the floor at z 6, but the rat ends up 0.22 above it. Its forward of
        // (0,0,-1) points back toward the player, who stands at lower z.
        Near(new Vector3(0f, 0.22f, 6f), Newest("Rat").position);
        Near(new Vector3(0f, 0f, -1f), Newest("Rat").forward);
        try
        {
            // With SpawnFacesPlayer off, the floor spawn's forward becomes Vector3.up, which is
            // the floor's normal. The undo first removes the earlier rat.
            Load("[Spawning]\nSpawnFacesPlayer = false\n");
            Run("undo");
            Run("spawn rat");
            Near(Vector3.up, Newest("Rat").forward);
        }
        finally { Load(null); }
    }

    [Fact]
    public void SpawnOnAWallFacesOutOfItOrStaysUprightForProps()
    {
        Run("spawndenizen rat");
        // No Look call is made here, so the default view hits a wall. The denizen is pushed out to
        // z 9.58 and faces out of the wall. The prop sits at 9.48 and keeps world forward.
        Near(new Vector3(0f, 1.6f, 9.58f), Newest("Rat").position);
        Near(new Vector3(0f, 0f, -1f), Newest("Rat").forward);
        Run("undo");
        Run("spawnprop crate");
        Near(new Vector3(0f, 1.6f, 9.48f), Newest("Crate").position);
        Near(Vector3.forward, Newest("Crate").forward);
    }

    [Fact]
    public void NothingHitDropsTheSpawnThreeMetresAhead()
    {
        // Looking straight up hits nothing, so the spawn drops 3 metres along the view. With the
        // 1.6 eye height seen in the wall tests, that gives y = 1.6 + 3 = 4.6.
        Look(0f, 100f, 0f);
        Assert.Equal("Not looking at anything.\n", Run("tplook"));
        Run("spawn rat");
        Near(new Vector3(0f, 4.6f, 0f), Newest("Rat").position);
    }

    [Fact]
    public void LookInfoNamesTheNearestHitSkippingThePlayerAndTriggers()
    {
        Look(1f, 0.2f, 4f);
        // The reply gives the name, the distance to one decimal, hp as current/max, then the
        // entity's component types.
        Assert.Equal("Rat  dist 3.9m  hp 100/100\ncomponents: Denizen\n", Run("lookinfo"));
        // Both new colliders lie on the ray before the wall: one is a child of the player, the
        // other a trigger. The expected reply names Wall at 10.0m, so both are passed over.
        GameObject held = new GameObject("Held"), fog = new GameObject("Fog");
        held.transform.SetParent(Player.transform);
        held.transform.position = new Vector3(0f, 1.6f, 1f);
        held.AddComponent<BoxCollider>();
        fog.transform.position = new Vector3(0f, 1.6f, 2f);
        fog.AddComponent<BoxCollider>().isTrigger = true;
        Look(0f, 1.6f, 10f);
        Assert.Equal("Wall  dist 10.0m\ncomponents: \n", Run("lookinfo"));
    }

    [Fact]
    public void SpawnAroundDropsARingOntoTheGround()
    {
        // The arguments are a count of 4 and a radius of 3. The crates sit at 90-degree steps on a
        // 3 m circle around the origin, each resting at y 0.52.
        Assert.Equal("Spawned 4x crate around you.\n", Run("spawnaround crate 4 3"));
        Vector3[] at = GameObject.FindObjectsByType<CL_Prop>(FindObjectsSortMode.None).Select(p => p.transform.position).ToArray();
        Near(new Vector3(3f, 0.52f, 0f), at[0]);
        Near(new Vector3(0f, 0.52f, 3f), at[1]);
        Near(new Vector3(-3f, 0.52f, 0f), at[2]);
        Near(new Vector3(0f, 0.52f, -3f), at[3]);
    }

    [Fact]
    public void CloneLookCopiesEntitiesButNotLevelGeometry()
    {
        Look(1f, 0.2f, 4f);
        // Two copies of one rat are added. Live then holds four Rats, so two existed before the
        // clone.
        Assert.Equal("Cloned Rat x2\n", Run("clonelook 2"));
        Assert.Equal(4, Live("Rat").Length);
        Look(0f, 0f, 6f);
        Assert.Equal("That's level geometry - aim at a denizen, prop or item.\n", Run("clonelook"));
    }

    [Fact]
    public void KillLookKillsTheEntityInView()
    {
        Look(1f, 0.2f, 4f);
        Assert.Equal("Killed Rat\n", Run("killlook"));
        // A killed rat stays in Live with its dead flag set, so exactly one of the Rats reports
        // dead.
        Assert.Equal(1, Live("Rat").Count(r => r.dead));
        Look(0f, 0f, 6f);
        Assert.Equal("Not looking at an entity.\n", Run("killlook"));
    }

    [Fact]
    public void DeleteLookDeletesWhatIsInViewButNotALevel()
    {
        Look(1f, 0.2f, 4f);
        Assert.Equal("Deleted Rat\n", Run("deletelook"));
        Assert.Single(Live("Rat"));
        GameObject level = new GameObject("Level Silo");
        level.AddComponent<M_Level>();
        // The collider's center is offset, so the box sits at the aim point while the GameObject
        // stays at the origin. The refusal is proved by the level object still existing.
        level.AddComponent<BoxCollider>().center = new Vector3(0f, 1.6f, 8f);
        Look(0f, 1.6f, 8f);
        Assert.Equal("Refusing to delete a whole level.\n", Run("deletelook"));
        Assert.True(level);
    }

    [Fact]
    public void BringAndTpLookGoToTheCrosshair()
    {
        // The default view hits the wall. Teeth is placed at z 9, and tplook then stops the player
        // at z 7.3 and y 2.1, short of the hit point.
        Assert.Equal("Brought Teeth\n", Run("bring teeth"));
        Near(new Vector3(0f, 1.6f, 9f), Live("Teeth")[0].transform.position);
        Run("tplook");
        Near(new Vector3(0f, 2.1f, 7.3f), Player.transform.position);
    }
}
