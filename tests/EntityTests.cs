/*
 * Tests the bulk entity commands against the live entity list, which holds two Rats, one Teeth and
 * one Vent. Only the Rats and the Teeth are treated as denizens. Each test asserts both the
 * printed count and the effect, and the Vent serves as the entity that a plain command must leave
 * untouched.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EntityTests : PluginTest
{
    [Fact]
    public void KillAllKillsDenizensOrWhatTheFilterNames()
    {
        Assert.Equal("Killed 3.\n", Run("killall"));
        Assert.All(Live("Rat").Concat(Live("Teeth")), g => Assert.True(g.dead));
        Assert.False(Live("Vent")[0].dead);
        // The rats are already dead, so a filtered killall counts 0. Naming vent reaches the
        // non-denizen that the plain killall skipped.
        Assert.Equal("Killed 0.\n", Run("killall rat"));
        Assert.Equal("Killed 1.\n", Run("killall vent"));
    }

    [Fact]
    public void DeleteAllNeedsAFilter()
    {
        Assert.Equal("Give a filter, e.g. deleteall roach\n", Run("deleteall"));
        Assert.Equal("Deleted 2.\n", Run("deleteall rat"));
        Assert.Empty(Live("Rat"));
        Assert.Equal(3, GameEntity.entities.Count);
    }

    [Fact]
    public void BringAllTeleportsDenizensToTheCrosshair()
    {
        Assert.Equal("Brought 3.\n", Run("bringall"));
        foreach (GameEntity g in Live("Rat").Concat(Live("Teeth")))
            Assert.True(Vector3.Distance(g.transform.position, new Vector3(0f, 1.6f, 9f)) <= 1.5f);
        Assert.Equal(new Vector3(3f, 0.1f, 6f), Live("Vent")[0].transform.position);
    }

    [Fact]
    public void FreezeDenizensFreezesAndRestoresAiBodiesAndAnimators()
    {
        GameObject rat = Live("Rat")[0].gameObject;
        // One Animator is disabled before freezing. This checks that unfreezing restores each
        // component's earlier state rather than enabling everything. A second freeze finds nothing
        // left to freeze, and a call with no argument unfreezes.
        rat.GetComponent<Animator>().enabled = false;
        Assert.Equal("Froze 3 denizens. Run freezedenizens again to unfreeze.\n", Run("freezedenizens true"));
        Assert.False(rat.GetComponent<Denizen>().enabled);
        Assert.True(rat.GetComponent<Rigidbody>().isKinematic);
        Assert.True(Live("Vent")[0].enabled);
        Assert.StartsWith("Froze 0 denizens.", Run("freezedenizens true"));
        Assert.Equal("Denizens unfrozen.\n", Run("freezedenizens"));
        Assert.True(rat.GetComponent<Denizen>().enabled);
        Assert.False(rat.GetComponent<Rigidbody>().isKinematic);
        Assert.False(rat.GetComponent<Animator>().enabled);
    }

    [Fact]
    public void DespawnTeethRemovesTheTeeth()
    {
        Assert.Equal("Teeth despawned.\n", Run("despawnteeth"));
        Assert.Empty(Live("Teeth"));
        // Once the Teeth are gone, a second call reports that none are active instead of failing.
        Assert.Equal("No Teeth active.\n", Run("despawnteeth"));
    }
}
