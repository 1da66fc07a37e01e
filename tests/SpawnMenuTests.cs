/*
 * Drives the spawn menu's immediate-mode GUI with synthetic input. Engine.Send queues Unity
 * events, Frames advances the game and returns the output printed meanwhile, and GUI.drawn lists
 * the drawn controls with their kind, text, name and rect. Click finds a control by text or name
 * and sends a press and release at its centre, so the menu reacts as it would to a real click.
 * Rows reads the list entries, and Dispose reloads the default settings after each test.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class SpawnMenuTests : PluginTest, IDisposable
{
    public void Dispose() => Load(null);

    private static bool Open => GUI.drawn.Any(c => c.text == "OmniConsole  ·  Spawn Everything");

    /// <summary>
    /// Only the buttons between the scroll view and the Undo footer button are kept, so tabs and
    /// footer buttons are never counted as entries.
    /// </summary>
    private static string[] Rows =>
        GUI.drawn.SkipWhile(c => c.kind != "ScrollView").Skip(1).TakeWhile(c => c.text != "Undo").Where(c => c.kind == "Button").Select(c => c.text).ToArray();

    private static string Mouse(EventType type, float x, float y, float wheel = 0f)
    {
        Engine.Send(new UnityEngine.Event { type = type, mousePosition = new Vector2(x, y), delta = new Vector2(0f, wheel) });
        return Frames(1);
    }

    private static string Click(string text, int index = 0)
    {
        // Labels are skipped so a caption with the same text is never clicked. The index chooses
        // among several matching controls.
        Rect r = GUI.drawn.Where(c => c.kind != "Label" && (c.text == text || c.name == text)).ElementAt(index).rect;
        // The output of both frames is returned, so a test can assert on the command echoed to the
        // console.
        return Mouse(EventType.MouseDown, r.x + r.width / 2, r.y + r.height / 2) + Mouse(EventType.MouseUp, r.x + r.width / 2, r.y + r.height / 2);
    }

    private static void Type(string text)
    {
        foreach (char c in text) Engine.Send(new UnityEngine.Event { type = EventType.KeyDown, character = c });
        Frames(1);
    }

    private static void Press(KeyCode key)
    {
        Engine.Press(key);
        Frames(1);
    }

    [Fact]
    public void OpensAndClosesAndHoldsTheCursorWhileOpen()
    {
        Press(KeyCode.F3);
        Assert.True(Open);
        // While the menu is open, the cursor is visible and unlocked and player input is blocked.
        // Escape undoes all three.
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None && CL_GameManager.gMan.lockPlayerInput);
        Press(KeyCode.Escape);
        Assert.False(Open);
        Assert.False(Cursor.visible || Cursor.lockState != CursorLockMode.Locked || CL_GameManager.gMan.lockPlayerInput);
        Run("spawnmenu");
        Frames(1);
        Click("Close");
        Assert.False(Open);
        // The console key is pressed before and after F3, and the menu ends up closed.
        Press(KeyCode.F4);
        Press(KeyCode.F3);
        Press(KeyCode.F4);
        Assert.False(Open);
        Run("spawnmenu");
        // Once the player is destroyed, the open menu closes within two frames and the command
        // refuses to open it.
        Object.Destroy(Player.gameObject);
        Frames(2);
        Assert.False(Open);
        Assert.Equal("Start a run first - the spawn menu needs a player.\n", Run("spawnmenu"));
    }

    [Fact]
    public void SearchAndTabsFilterTheListAndTheWheelScrollsIt()
    {
        Run("spawnmenu");
        Frames(1);
        // The search field is found by its control name, and typing "rat" filters like the search
        // command. Three backspaces clear it again.
        Click("omni_search");
        Type("rat");
        Assert.Equal(new[] { "rat", "rat_king", "crate" }, Rows);
        Assert.Contains(GUI.drawn, c => c.text == "3 results     Denizen: 4, Item: 6, Prop: 6, Entity: 1, Object: 1");
        Press(KeyCode.Backspace);
        Press(KeyCode.Backspace);
        Press(KeyCode.Backspace);
        Click("Items");
        Assert.Equal(new[] { "battery", "chalk", "flare", "lantern", "piton", "rope_coil" }, Rows);
        Click("All");
        Assert.Equal("crab", Rows[0]);
        // A wheel delta of 3 scrolls the All list so that rat_king becomes the first row instead
        // of crab.
        Mouse(EventType.ScrollWheel, 400f, 400f, 3f);
        Frames(1);
        Assert.Equal("rat_king", Rows[0]);
    }

    [Fact]
    public void ClickingAnEntrySpawnsGivesOrDropsTheCount()
    {
        Run("spawnmenu");
        Frames(1);
        // Clicking an entry runs a quoted spawn command with the count field's value.
        Assert.Contains("> spawn \"crate\" 1", Click("crate"));
        Assert.Single(Object.FindObjectsByType<CL_Prop>(FindObjectsSortMode.None));
        // The count field is edited to read 2. An item click then gives two flares to the
        // inventory until the toggle switches items to dropping.
        Click("1");
        Press(KeyCode.Backspace);
        Type("2");
        Click("flare");
        Assert.Equal(2, Inventory.instance.items.Count);
        Click("Items: give to inventory");
        Assert.Contains("> dropitem \"flare\" 2", Click("flare"));
        Assert.Equal(2, Live("Flare").Length);
    }

    [Fact]
    public void FooterButtonsRunTheirCommands()
    {
        Run("spawnmenu");
        Frames(1);
        Assert.Contains("> undo\nNothing to undo.", Click("Undo"));
        Assert.Contains("> clearspawned\nRemoved 0 spawned things.", Click("Clear my spawns"));
        Assert.Contains("> killall\nKilled 3.", Click("Kill all denizens"));
        Assert.Contains("> freezedenizens\nFroze 3 denizens.", Click("Freeze / unfreeze AI"));
        Assert.Contains("> rescan\n", Click("Rescan"));
    }

    [Fact]
    public void EnableCheatsButtonShowsWhileCheatsAreOff()
    {
        Run("cheats false");
        Press(KeyCode.F3);
        Click("Enable cheats");
        Assert.True(CommandConsole.cheatsEnabled);
        Assert.DoesNotContain(GUI.drawn, c => c.text == "Enable cheats");
    }

    [Fact]
    public void TheTitleBarDragsTheWindowWhichStaysOnScreen()
    {
        Run("spawnmenu");
        Frames(1);
        // Dragging the title bar by (+100, +100) moves its rect from (92, 60) to (192, 160).
        Engine.Send(new UnityEngine.Event { type = EventType.MouseDown, mousePosition = new Vector2(200f, 70f) });
        Engine.Send(new UnityEngine.Event { type = EventType.MouseDrag, mousePosition = new Vector2(300f, 170f) });
        Mouse(EventType.MouseUp, 300f, 170f);
        Assert.Equal(new Rect(192f, 160f, 666f, 34f), GUI.drawn[0].rect);
        Engine.Send(new UnityEngine.Event { type = EventType.MouseDown, mousePosition = new Vector2(300f, 170f) });
        // Dragging far off screen stops the title bar at x 1152 and y 0, so the window cannot
        // leave the screen.
        Engine.Send(new UnityEngine.Event { type = EventType.MouseDrag, mousePosition = new Vector2(3000f, -50f) });
        Mouse(EventType.MouseUp, 3000f, -50f);
        Frames(1);
        Assert.Equal(new Rect(1152f, 0f, 666f, 34f), GUI.drawn[0].rect);
    }
}
