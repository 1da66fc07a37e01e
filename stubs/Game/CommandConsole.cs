// Stand-in for the game's developer console (CommandConsole): commands are registered by name, run
// from a typed line behind the cheat gate, completed with Tab, and the log is printed to standard
// output with its rich-text tags dropped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class CommandConsole : MonoBehaviour
{
    public static CommandConsole instance;
    public static bool cheatsEnabled;
    private static readonly Dictionary<string, CommandBuilder> commands = new Dictionary<string, CommandBuilder>(StringComparer.OrdinalIgnoreCase);
    private bool visible;

    private void Awake()
    {
        instance = this;
        BuildCommand("cheats", Cheats).Description("(true/false): turn cheat commands on or off").NotCheat();
    }

    private static void Cheats(string[] args)
    {
        cheatsEnabled = args.Length > 0 && bool.TryParse(args[0], out bool on) ? on : !cheatsEnabled;
        Log("Cheats " + (cheatsEnabled ? "enabled." : "disabled."));
    }

    public static CommandBuilder BuildCommand(string name, Action<string[]> callback)
    {
        var command = new CommandBuilder { callback = callback };
        commands[name] = command;
        return command;
    }

    public static void RemoveCommand(string name) { commands.Remove(name); }

    public static void Log(string text) { Console.WriteLine(GUI.Plain(text)); }

    public static void LogError(string text) { Console.WriteLine("[error] " + GUI.Plain(text)); }

    public static bool IsConsoleVisible() { return instance != null && instance.visible; }

    private void ToggleConsole() { visible = !visible; }

    /// <summary>The words of a line; a double-quoted part stays one word.</summary>
    private static List<string> Words(string line)
    {
        return Regex.Matches(line, "\"([^\"]*)\"|\\S+").Cast<Match>()
            .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
    }

    public void ExecuteCommand(string line, bool echo)
    {
        if (echo) Log("> " + line);
        List<string> words = Words(line);
        if (words.Count == 0) return;
        if (!commands.TryGetValue(words[0], out CommandBuilder command)) { Log("Unknown command '" + words[0] + "'."); return; }
        if (!command.notCheat && !cheatsEnabled) { Log("'" + words[0] + "' is a cheat command: turn cheats on first (cheats true)."); return; }
        command.callback(words.Skip(1).ToArray());
    }

    /// <summary>Stand-in only: what Tab offers for the argument being typed at the end of a partial line.</summary>
    public static List<string> Complete(string partialLine)
    {
        List<string> words = Words(partialLine);
        if (partialLine.EndsWith(" ")) words.Add("");
        if (words.Count < 2 || !commands.TryGetValue(words[0], out CommandBuilder command) || command.autocomplete == null)
            return new List<string>();
        var ac = new CommandAutocomplete { args = words.Skip(1).ToList() };
        command.autocomplete(ac);
        return ac.rejected ? new List<string>() : ac.offered;
    }

    public class CommandBuilder
    {
        internal Action<string[]> callback;
        internal Action<CommandAutocomplete> autocomplete;
        internal bool notCheat;
        internal string description;

        public CommandBuilder Description(string text) { description = text; return this; }
        public CommandBuilder NotCheat() { notCheat = true; return this; }
        public CommandBuilder AutocompleteCustom(Action<CommandAutocomplete> complete) { autocomplete = complete; return this; }
    }

    public class CommandAutocomplete
    {
        internal List<string> args;
        internal readonly List<string> offered = new List<string>();
        internal bool rejected;

        public int activeArg { get { return args.Count - 1; } }
        public string ArgumentAt(int index) { return index < args.Count ? args[index] : ""; }
        public void FromArray(string[] options) { offered.AddRange(options); }
        public void FromArrayWithDesc(List<(string, string)> options) { offered.AddRange(options.Select(o => o.Item2.Length > 0 ? o.Item1 + "  " + o.Item2 : o.Item1)); }
        public void Reject() { rejected = true; }
    }
}
