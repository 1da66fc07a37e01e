/*
 * Drives console commands through Run, which returns their printed output, then checks the shared
 * static state they change: running events, game flags, physics gravity and live entity counts.
 * The last test checks CommandConsole.Complete suggestions for each argument position.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WorldTests : PluginTest
{
    [Fact]
    public void StartEventPicksExactThenPrefixThenSubstringAndStopEventsStopsAll()
    {
        Assert.Equal("Started event Night Shift\n", Run("startevent shift"));
        Assert.Equal("Started event Gas Leak\n", Run("startevent GAS"));
        // A name with no match prints a message and starts nothing, so only two events are counted
        // as running.
        Assert.Equal("No event matching 'zzz'.\n", Run("startevent zzz"));
        Assert.Equal(2, CL_EventManager.running.Count);
        Assert.Equal("Stopped all events.\n", Run("stopevents"));
        Assert.Empty(CL_EventManager.running);
    }

    [Fact]
    public void SetFlagSetsValueAndData()
    {
        // Words after the value are joined with single spaces and stored as the flag's data.
        Assert.Equal("Flag door = False\n", Run("setflag door yes two words"));
        Assert.Equal((false, "two words"), CL_GameManager.flags["door"]);
        // With no value given, the flag is stored as true with empty data.
        Run("setflag lamp");
        Assert.Equal((true, ""), CL_GameManager.flags["lamp"]);
    }

    [Fact]
    public void WorldGravitySetsPhysicsGravity()
    {
        Assert.Equal("Physics gravity = -3.5\n", Run("worldgravity -3.5"));
        Assert.Equal(new Vector3(0f, -3.5f, 0f), Physics.gravity);
        // With no argument, gravity goes back to -9.81.
        Run("worldgravity");
        Assert.Equal(-9.81f, Physics.gravity.y);
    }

    [Fact]
    public void RepeatAndEchoRunLines()
    {
        Run("repeat 3 spawnhere rat");
        // Three spawns giving five Rats means two Rats were already live.
        Assert.Equal(5, Live("Rat").Length);
        Run("repeat 2 spawnhere \"rat king\"");
        // The quoted name is one argument, and the Rat count stays five, so Live("Rat") does not
        // count Rat Kings.
        Assert.Equal((5, 2), (Live("Rat").Length, Live("Rat King").Length));
        Assert.Equal("Usage: repeat [times] [command...]\n", Run("repeat x echo"));
        // Extra spaces are dropped and quotes are removed.
        Assert.Equal("a b\n", Run("echo a  \"b\""));
    }

    [Fact]
    public void TabCompletesNamesBoolsPositionsPerksAndEvents()
    {
        Assert.Equal(new List<string> { "rat  [Denizen] Rat (game entity list)", "rat_king  [Denizen] Rat King (asset database)", "crate  [Prop] Crate (prefab)" },
                     CommandConsole.Complete("spawn rat"));
        // Once the name is complete, suggestions move to a count; once the count is typed, there
        // are none.
        Assert.Equal(new List<string> { "1", "5", "10" }, CommandConsole.Complete("spawn rat ").GetRange(0, 3));
        Assert.Empty(CommandConsole.Complete("spawn rat 5"));
        Assert.Equal(new List<string> { "flare  [Item] Flare (game entity list)" }, CommandConsole.Complete("give fl"));
        Assert.Equal(new List<string> { "true", "false" }, CommandConsole.Complete("freezedenizens "));
        Assert.Empty(CommandConsole.Complete("freezedenizens true "));
        Run("savepos attic");
        Assert.Contains("attic", CommandConsole.Complete("loadpos "));
        Assert.Equal(new List<string> { "all  remove every perk", "quick_hands  Quick Hands", "iron_grip  Iron Grip" }, CommandConsole.Complete("removeperk "));
        Assert.Equal(new List<string> { "Night Shift  (hidden)" }, CommandConsole.Complete("startevent shi"));
    }
}
