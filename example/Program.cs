// The start: does what the game and the plugin loader would do. It starts a run, adds the plugin
// to a new GameObject as the loader does, runs frames (about 60 a second) and runs each line read
// from standard input on the frame after it arrives, until input ends. A line is typed into the
// console, unless it is one of the host's own lines (see README.md).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using OmniConsole;
using UnityEngine;

// Standard input is read on a background thread into a blocking queue, so the main loop never
// stalls on the console: it runs one frame, then takes at most one queued line without waiting. A
// line whose first word is a known slash command drives the host directly: frames, keys, camera,
// mouse, typed characters, run control or a screen dump. Any other line goes to the console's
// ExecuteCommand. A host line with missing or unparsable words is reported and skipped, and the
// loop goes on.
var input = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) input.Add(line);
    // Marking the queue complete lets IsCompleted turn true once the remaining lines are taken,
    // which ends the main loop.
    input.CompleteAdding();
}) { IsBackground = true }.Start();

SampleRun.Start();
var loader = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(loader);
loader.AddComponent<Plugin>();

while (!input.IsCompleted)
{
    Frames(1);
    // TryTake returns at once when the queue is empty, so frames keep running between lines and
    // each frame handles at most one line.
    if (!input.TryTake(out string line)) continue;
    try { Host(line); }
    catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Console.WriteLine("Bad host line '" + line + "': " + e.Message); }
}

static void Frames(int n)
{
    for (int i = 0; i < n; i++)
    {
        Engine.Frame();
        // Sleeping 16 ms per frame gives roughly 60 frames a second.
        Thread.Sleep(16);
    }
}

// Invariant culture makes '0.5' parse the same way under any system locale.
static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

static void Mouse(EventType type, string x, string y, float dy = 0f) =>
    Engine.Send(new UnityEngine.Event { type = type, mousePosition = new Vector2(F(x), F(y)), delta = new Vector2(0f, dy) });

static void Host(string line)
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) return;
    // This is everything after the first word, trimmed: '/type hello world' gives 'hello world'.
    string rest = line.Substring(w[0].Length).Trim();
    switch (w[0])
    {
        // Seconds become frames at 60 a second, truncated: '/wait 1.5' runs 90 frames, and '/wait
        // 0.01' runs none.
        case "/wait": Frames((int)(F(w[1]) * 60)); break;
        case "/key": Engine.Press(Enum.Parse<KeyCode>(w[1], true)); break;
        case "/look":
            Transform eye = Camera.main.transform;
            eye.rotation = Quaternion.LookRotation(new Vector3(F(w[1]), F(w[2]), F(w[3])) - eye.position);
            break;
        // This skips the five characters of '/tab ' and completes the rest with its spaces kept,
        // so '/tab he' completes 'he'; a bare '/tab' completes an empty string.
        case "/tab": foreach (string s in CommandConsole.Complete(line.Substring(Math.Min(5, line.Length)))) Console.WriteLine("  " + s); break;
        case "/endrun": SampleRun.End(); break;
        case "/newrun": SampleRun.Start(); break;
        case "/screen": PrintScreen(); break;
        case "/click": Click(w, rest); break;
        case "/type": foreach (char c in rest) Engine.Send(new UnityEngine.Event { type = EventType.KeyDown, character = c }); break;
        case "/drag":
            Mouse(EventType.MouseDown, w[1], w[2]);
            Mouse(EventType.MouseDrag, w[3], w[4]);
            Mouse(EventType.MouseUp, w[3], w[4]);
            break;
        case "/scroll": Mouse(EventType.ScrollWheel, w[1], w[2], F(w[3])); break;
        default: CommandConsole.instance.ExecuteCommand(line, true); break;
    }
}

// A click at a point, or at the middle of the control drawn last frame that shows that text or has that name.
static void Click(string[] w, string what)
{
    // Exactly two words after /click, the first of them numeric, mean a point; otherwise the whole
    // rest is matched as a control's text or name.
    if (w.Length == 3 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
    {
        Mouse(EventType.MouseDown, w[1], w[2]);
        Mouse(EventType.MouseUp, w[1], w[2]);
        return;
    }
    // Labels are skipped, and the first match in draw order wins; drawn holds the frame's final
    // Repaint pass.
    GUI.Control c = GUI.drawn.FirstOrDefault(d => d.kind != "Label" && (d.text == what || d.name == what));
    if (c == null) { Console.WriteLine("Nothing drawn called '" + what + "'."); return; }
    // The click lands at the centre of the rect: x 100 with width 50 gives 125.
    string x = (c.rect.x + c.rect.width / 2).ToString(CultureInfo.InvariantCulture), y = (c.rect.y + c.rect.height / 2).ToString(CultureInfo.InvariantCulture);
    Mouse(EventType.MouseDown, x, y);
    Mouse(EventType.MouseUp, x, y);
}

static void PrintScreen()
{
    foreach (GUI.Control c in GUI.drawn)
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  {0,-9} {1,5:0} {2,5:0} {3,4:0}x{4,-4:0} {5}{6}", c.kind, c.rect.x, c.rect.y,
            c.rect.width, c.rect.height, c.text, c.name != null ? "  #" + c.name : ""));
    // After the controls comes one status line; a flag's second item is shown in brackets only
    // when it is not empty.
    ENT_Player p = ENT_Player.GetPlayer();
    Console.WriteLine("[status] " + (p != null ? "player " + p.transform.position + " hp " + p.health.ToString("0.#", CultureInfo.InvariantCulture)
        + "/" + p.maxHealth.ToString("0.#", CultureInfo.InvariantCulture) + " velocity " + p.velocity : "no player")
        + " | cursor " + Cursor.lockState + (Cursor.visible ? " shown" : " hidden")
        + " | console " + (CommandConsole.IsConsoleVisible() ? "shown" : "hidden")
        + " | inventory: " + (Inventory.instance != null ? string.Join(", ", Inventory.instance.items.Select(i => i.itemName)) : "none")
        + " | events: " + string.Join(", ", CL_EventManager.running.Select(e => e.name))
        + " | flags: " + string.Join(", ", CL_GameManager.flags.Select(f => f.Key + "=" + f.Value.Item1 + (f.Value.Item2.Length > 0 ? " (" + f.Value.Item2 + ")" : "")))
        + " | gravity " + Physics.gravity);
}
