/*
 * Tests the player-stat commands, each of which writes a value on Player and prints a
 * confirmation. Multipliers scale the run's base values rather than the current ones. Out-of-range
 * input is clamped rather than refused, so every command still leaves a usable value.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : PluginTest
{
    [Fact]
    public void HealthCommandsSetAndBoundHealth()
    {
        // A health of -5 is raised to the 0.1 floor, and a max health of 0 to 1. Raising the max
        // to 150.5 also fills health up to it.
        Assert.Equal("Health = 0.1\n", Run("sethealth -5"));
        Assert.Equal("Healed to 100\n", Run("heal"));
        Assert.Equal(100f, Player.health);
        Assert.Equal("Max health = 1\n", Run("setmaxhealth 0"));
        Run("setmaxhealth 150.5");
        Assert.Equal(150.5f, Player.health);
        Assert.Equal("Health = 42.5\n", Run("sethealth 42.5"));
    }

    [Fact]
    public void MultipliersApplyToTheRunsBaseValues()
    {
        Assert.Equal("Speed x2\n", Run("setspeed 2"));
        // A second multiplier of 3 gives 15 rather than 30. So the bases are 5, 8, 2.5 and 4, and
        // each is scaled from scratch.
        Run("setspeed 3");
        Assert.Equal(new[] { 15f, 24f, 7.5f, 12f }, new[] { Player.speed, Player.sprintSpeed, Player.crouchSpeed, Player.swimSpeed });
        Run("setjump 2");
        Run("setgravity 0");
        Run("reach 1.5");
        // A jump base of 1.2 times 2 gives 2.4. Gravity times 0 gives 0. A reach base of 3 times
        // 1.5 gives 4.5.
        Assert.Equal(new[] { 2.4f, 0f, 4.5f }, new[] { Player.jumpHeight, Player.gravity, Player.interactDistance });
        // Non-numeric input puts speed back to the base 5 instead of keeping 15.
        Run("setspeed abc");
        Assert.Equal(5f, Player.speed);
    }

    [Fact]
    public void ExtraJumpsIsNeverNegative()
    {
        Assert.Equal("Extra jumps = 3\n", Run("extrajumps 3"));
        Run("extrajumps -2");
        Assert.Equal(0, Player.extraJumps);
    }

    [Fact]
    public void LaunchPushesAlongTheView()
    {
        Run("launch 10");
        // The default view points along +z, so launching with 10 sets the velocity to (0, 0, 10).
        Assert.Equal(new Vector3(0f, 0f, 10f), Player.velocity);
    }

    [Fact]
    public void TpUpAndTpToMoveThePlayer()
    {
        Run("tpup 5");
        Assert.Equal(5f, Player.transform.position.y);
        Assert.Equal("Teleported to Teeth\n", Run("tpto teeth"));
        Assert.Equal(new Vector3(-3f, 3f, 7f), Player.transform.position);
        // An unknown name is reported instead of moving the player.
        Assert.Equal("No live entity matching 'zzz'.\n", Run("tpto zzz"));
    }

    [Fact]
    public void SavedPositionsLoadBack()
    {
        Assert.Equal("Saved position 'Base'.\n", Run("savepos Base"));
        Run("tpup 5");
        // The saved name is matched regardless of case.
        Run("loadpos base");
        Assert.Equal(Vector3.zero, Player.transform.position);
        Assert.Equal("No saved position 'nowhere'.\n", Run("loadpos nowhere"));
    }

    [Fact]
    public void RemovePerkRemovesOneOrAll()
    {
        Assert.Equal("Removed perk quick_hands\n", Run("removeperk quick_hands"));
        // Removing one perk leaves the others in place.
        Assert.Equal(new[] { "iron_grip" }, Player.perks.Select(p => p.id));
        Run("removeperk all");
        Assert.Empty(Player.perks);
    }

    [Fact]
    public void ClearInventoryEmptiesIt()
    {
        Run("give flare 2");
        Assert.Equal("Inventory cleared.\n", Run("clearinventory"));
        Assert.Empty(Inventory.instance.items);
    }
}
