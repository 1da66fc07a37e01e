/*
 * Registers the OmniConsole commands with the in-game CommandConsole and implements each one as a
 * static handler. RegisterAll passes every handler through Cmd, which wraps it so that null
 * arguments become an empty array and exceptions are logged instead of escaping. Cmd also records
 * each command's name, group and usage for the help listing. Tick is meant to be polled: it waits
 * for a game manager and a player, then builds the spawn Registry two seconds later, and
 * NewRunReset rearms that wait and drops per-run state. Handlers share the freeze tables, the
 * saved positions and the captured player base stats, and most of them look up names through
 * Registry and act through Spawner.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace OmniConsole
{
    public static class Commands
    {
        /// <summary>
        /// Invariant culture for every float parsed or printed here, so "1.5" reads as one and a
        /// half on any system locale. Input such as "1,5" fails to parse, and the caller's default
        /// is used instead.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// One help row per registered command: its name, the group Help lists it under, and the
        /// usage text printed after the name.
        /// </summary>
        private class Info { public string name, group, usage; }
        /// <summary>
        /// Filled by Cmd in registration order and read by Help. It is cleared at the start of
        /// RegisterAll, so a second call does not list commands twice.
        /// </summary>
        private static readonly List<Info> registered = new List<Info>();
        /// <summary>
        /// Named positions for savepos and loadpos, matched case-insensitively, so "Base" and
        /// "base" share one slot. NewRunReset does not touch this, so saved spots outlive a run.
        /// </summary>
        private static readonly Dictionary<string, Vector3> savedPositions =
            new Dictionary<string, Vector3>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Original enabled state of each behaviour and animator that freezedenizens turned off,
        /// keyed by the component. Unfreezing restores exactly these values instead of enabling
        /// everything.
        /// </summary>
        private static readonly Dictionary<Behaviour, bool> frozenBehaviours = new Dictionary<Behaviour, bool>();
        /// <summary>
        /// The isKinematic value each rigidbody had before a freeze pinned it kinematic, used to
        /// put it back on unfreeze.
        /// </summary>
        private static readonly Dictionary<Rigidbody, bool> frozenBodies = new Dictionary<Rigidbody, bool>();
        /// <summary>
        /// Current freeze state, read when freezedenizens gets no true/false argument, so a bare
        /// call toggles.
        /// </summary>
        private static bool denizensFrozen;
        /// <summary>
        /// Build schedule used by Tick. A value of -1 means waiting for a game manager and player,
        /// a positive value is the unscaled time to build at, and 0 means the build has been
        /// attempted for this run.
        /// </summary>
        private static float registryBuildAt = -1f;
        /// <summary>
        /// The player whose base stats were last captured. Comparing against it lets TunePlayerBase
        /// recapture when a new player object appears.
        /// </summary>
        private static ENT_Player tunedPlayer;
        /// <summary>
        /// Stats captured before any multiplier was applied. setspeed, setjump, setgravity and
        /// reach multiply these stored values, not the player's current ones.
        /// </summary>
        private static float baseSpeed, baseSprint, baseCrouch, baseSwim, baseJump, baseGravity, baseInteract;

        /// <summary>
        /// Builds every command. The Info and Console groups pass false as the last argument so
        /// they work without cheats; the rest use the cheat default. Commands that take a spawn
        /// name get NameAc autocomplete limited to the category they accept.
        /// </summary>
        public static void RegisterAll()
        {
            registered.Clear();

            // --- spawning (cheats) ---
            Cmd("spawn",        Spawn(null), "Spawning", "[name] (count) ...: spawn ANY denizen/item/prop/object at your crosshair", NameAc(null));
            Cmd("spawndenizen", Spawn(Category.Denizen), "Spawning", "[denizen] (count): spawn any denizen (rat king, teeth, everything)", NameAc(Category.Denizen));
            Cmd("spawnprop",    Spawn(Category.Prop), "Spawning", "[prop] (count): spawn any physics prop", NameAc(Category.Prop));
            Cmd("spawnobject",  Spawn(Category.Object), "Spawning", "[object] (count): spawn any other prefab (fx, hazards, machines...)", NameAc(Category.Object));
            Cmd("spawnhere",    SpawnHere, "Spawning", "[name] (count): spawn in front of you instead of at the crosshair", NameAc(null));
            Cmd("spawnaround",  SpawnAround, "Spawning", "[name] [count] (radius=6): spawn a ring of things around you", NameAc(null));
            Cmd("give",         Give, "Spawning", "[item] (count): put ANY item in your inventory, including locked/hidden ones", NameAc(Category.Item));
            Cmd("giveall",      GiveAll, "Spawning", "(filter): give every item (optionally only names containing filter)", null);
            Cmd("dropitem",     Spawn(Category.Item), "Spawning", "[item] (count): drop an item into the world at your crosshair", NameAc(Category.Item));
            Cmd("clonelook",    CloneLook, "Spawning", "(count): duplicate whatever you're looking at", null);
            Cmd("undo",         Undo, "Spawning", "(count=1): delete the last thing(s) you spawned", null);
            Cmd("clearspawned", ClearSpawned, "Spawning", "Delete everything spawned with OmniConsole this run", null);
            // The spawn menu key is read once here, so the description keeps the key configured at
            // the time RegisterAll ran.
            Cmd("spawnmenu",    a => SpawnMenu.Toggle(), "Spawning", "Open the clickable spawn browser (also " + Plugin.SpawnMenuKey.Value + ")", null);

            // --- lists ---
            Cmd("omni",           Help, "Info", "(group): list every OmniConsole command", null, false);
            Cmd("find",           Find, "Info", "[text]: search everything spawnable", null, false);
            Cmd("listdenizens",   List(Category.Denizen), "Info", "(filter): list every spawnable denizen", null, false);
            Cmd("listitems",      List(Category.Item), "Info", "(filter): list every item, locked ones included", null, false);
            Cmd("listprops",      List(Category.Prop), "Info", "(filter): list every prop", null, false);
            Cmd("listobjects",    List(Category.Object), "Info", "(filter): list other spawnable prefabs", null, false);
            Cmd("listentities",   List(Category.Entity), "Info", "(filter): list other game entities", null, false);
            Cmd("listspawnables", List(null), "Info", "(filter): list absolutely everything", null, false);
            Cmd("dumpspawnables", a => CommandConsole.Log("Wrote full list to: " + Registry.Dump()), "Info", "Write every spawnable name to BepInEx/config/OmniConsole_Spawnables.txt", null, false);
            // Rebuilds the same registry that Tick builds, for content that loads later in a run.
            Cmd("rescan",         a => { Registry.Build(); CommandConsole.Log("Rescanned: " + Registry.Summary()); }, "Info", "Rebuild the spawn list (e.g. after new levels load)", null, false);
            Cmd("listevents",     ListEvents, "Info", "(filter): list every session event, hidden ones included", null, false);
            Cmd("listlive",       ListLive, "Info", "(filter): list every live entity in the world", null, false);
            Cmd("listnearby",     ListNearby, "Info", "(radius=30): list entities near you with distance", null, false);
            Cmd("pos",            Pos, "Info", "Print your position", null, false);
            Cmd("lookinfo",       LookInfo, "Info", "Print info about what you're looking at", null, false);

            // --- live entity control (cheats) ---
            Cmd("killall",        KillAll, "Entities", "(filter): kill every denizen/entity (optionally matching filter)", null);
            Cmd("killlook",       KillLook, "Entities", "Kill what you're looking at", null);
            Cmd("deletelook",     DeleteLook, "Entities", "Delete what you're looking at (entities, props, items, anything)", null);
            Cmd("deleteall",      DeleteAll, "Entities", "[filter]: delete every live entity whose name contains filter", null);
            Cmd("bring",          Bring, "Entities", "[filter]: teleport the nearest matching entity to your crosshair", null);
            Cmd("bringall",       BringAll, "Entities", "(filter): teleport every denizen to your crosshair", null);
            Cmd("freezedenizens", FreezeDenizens, "Entities", "(true/false=toggle): pause all denizen AI", BoolAc());
            // Acts on the static Teeth instance; when none exists it only reports that.
            Cmd("despawnteeth",   a => { if (DEN_Teeth.instance != null) { DEN_Teeth.instance.Despawn(); CommandConsole.Log("Teeth despawned."); } else CommandConsole.Log("No Teeth active."); }, "Entities", "Despawn the Teeth", null);

            // --- player ---
            Cmd("heal",        Heal, "Player", "Fully heal", null);
            Cmd("sethealth",   SetHealth, "Player", "[amount]: set current health", null);
            Cmd("setmaxhealth", SetMaxHealth, "Player", "[amount]: set max health (and heal to it)", null);
            Cmd("setspeed",    SetSpeed, "Player", "[multiplier=1]: movement speed multiplier", null);
            Cmd("setjump",     SetJump, "Player", "[multiplier=1]: jump height multiplier", null);
            Cmd("setgravity",  SetGravity, "Player", "[multiplier=1]: player gravity multiplier (0 = float)", null);
            Cmd("extrajumps",  ExtraJumps, "Player", "[count]: number of mid-air jumps", null);
            Cmd("reach",       Reach, "Player", "[multiplier=1]: grab/interact distance multiplier", null);
            Cmd("launch",      Launch, "Player", "(force=20): launch yourself where you're looking", null);
            Cmd("tplook",      TpLook, "Player", "Teleport to your crosshair", null);
            Cmd("tpup",        TpUp, "Player", "[meters]: teleport straight up (negative = down)", null);
            Cmd("tpto",        TpTo, "Player", "[filter]: teleport to the nearest entity matching filter", null);
            Cmd("savepos",     SavePos, "Player", "(name=default): remember your position", null);
            Cmd("loadpos",     LoadPos, "Player", "(name=default): teleport to a saved position", SavedPosAc());
            Cmd("removeperk",  RemovePerk, "Player", "[perk id | all]: remove a perk", PerkAc());
            Cmd("clearinventory", ClearInventory, "Player", "Remove every item you're carrying", null);

            // --- world ---
            Cmd("startevent",  StartEvent, "World", "[event]: start any session event, hidden ones included", EventAc());
            Cmd("stopevents",  a => { CL_EventManager.StopAllEvents(); CommandConsole.Log("Stopped all events."); }, "World", "Stop every running session event", null);
            Cmd("setflag",     SetFlag, "World", "[flag] (true/false=true) (data): set a game flag", null);
            Cmd("worldgravity", WorldGravity, "World", "[y=-9.81]: gravity for physics objects", null);

            // --- utility ---
            Cmd("repeat",      Repeat, "Console", "[times] [command...]: run a command several times", null, false);
            Cmd("echo",        a => CommandConsole.Log(string.Join(" ", a)), "Console", "[text]: print text", null, false);
        }

        /// <summary>Waits until the game is loaded before building the spawn registry.</summary>
        public static void Tick()
        {
            // Arms the build once both the game manager and the player exist, two seconds of
            // unscaled time ahead, so a paused or slowed time scale does not stall it. For
            // example, a player found at 10.0 s schedules the build for 12.0 s.
            if (registryBuildAt < 0f && CL_GameManager.gMan != null && ENT_Player.GetPlayer() != null)
                registryBuildAt = Time.unscaledTime + 2f;

            // The positive check skips both the waiting state (-1) and the finished state (0).
            if (registryBuildAt > 0 && Time.unscaledTime >= registryBuildAt)
            {
                // Marked done before the build runs, so a build that throws is logged once and is
                // not retried until NewRunReset rearms it.
                registryBuildAt = 0f;
                try { Registry.Build(); CommandConsole.Log("<color=#9cf>OmniConsole ready</color> - " + Registry.Summary() + ". Type <color=#9f9>omni</color> for commands, " + Plugin.SpawnMenuKey.Value + " for the spawn browser."); }
                catch (Exception e) { Plugin.Log.LogError("Registry build failed: " + e); }
            }
        }

        /// <summary>
        /// Rearms the delayed registry build for the new level. It forgets the freeze records and
        /// the tuned player, so the next multiplier command recaptures base stats from the new
        /// player object.
        /// </summary>
        internal static void NewRunReset()
        {
            registryBuildAt = -1f;       // rebuild after the new level has loaded
            frozenBehaviours.Clear();
            frozenBodies.Clear();
            denizensFrozen = false;
            tunedPlayer = null;
        }

        // --------------------------------------------------------------

        private static void Cmd(string name, Action<string[]> cb, string group, string desc,
                                Action<CommandConsole.CommandAutocomplete> ac, bool cheat = true)
        {
            // Drops any command already registered under this name before building the new one.
            CommandConsole.RemoveCommand(name);
            // Handler the console actually runs. A null argument array becomes an empty array, so
            // handlers can test args.Length freely. An exception becomes a short console error
            // plus the full exception in the plugin log.
            Action<string[]> safe = args =>
            {
                try { cb(args ?? new string[0]); }
                catch (Exception e) { CommandConsole.LogError(name + " failed: " + e.Message); Plugin.Log.LogError(name + ": " + e); }
            };
            CommandConsole.CommandBuilder b = CommandConsole.BuildCommand(name, safe).Description(desc + "  <color=#888>[Omni]</color>");
            if (!cheat) b.NotCheat();
            if (ac != null) b.AutocompleteCustom(ac);
            // Help stores the bare usage text, without the suffix added to the console
            // description.
            registered.Add(new Info { name = name, group = group, usage = desc });
        }

        // ---------------------------------------------------------------- autocomplete

        private static Action<CommandConsole.CommandAutocomplete> NameAc(Category? cat)
        {
            // Suggests names for the argument being typed. A later argument that already parses as
            // an integer is treated as a count and gets nothing. An empty later argument is
            // offered 1, 5 and 10 and then, because nothing returns early, registry names as well.
            return ac =>
            {
                string t = ac.ArgumentAt(ac.activeArg);
                // the count argument: nothing to suggest
                if (ac.activeArg > 0 && int.TryParse(t, out _)) return;
                if (ac.activeArg > 0 && t.Length == 0) ac.FromArray(new[] { "1", "5", "10" });
                // Names come from Registry filtered by cat (null means all categories), with 80
                // passed as the third argument.
                ac.FromArrayWithDesc(Registry.AutocompleteFor(t, cat, 80));
            };
        }

        private static Action<CommandConsole.CommandAutocomplete> BoolAc()
        {
            // Offers true/false for the first argument only and rejects any later one.
            return ac => { if (ac.activeArg == 0) ac.FromArray(new[] { "true", "false" }); else ac.Reject(); };
        }

        private static Action<CommandConsole.CommandAutocomplete> SavedPosAc()
        {
            // Offers the names saved so far, taken fresh each time autocomplete runs.
            return ac => { if (ac.activeArg == 0) ac.FromArray(savedPositions.Keys.ToArray()); else ac.Reject(); };
        }

        private static Action<CommandConsole.CommandAutocomplete> PerkAc()
        {
            // Offers "all" first, then the id and title of each non-null perk the current player
            // holds. With no player, only "all" remains.
            return ac =>
            {
                if (ac.activeArg != 0) { ac.Reject(); return; }
                List<(string, string)> res = new List<(string, string)> { ("all", "remove every perk") };
                ENT_Player p = ENT_Player.GetPlayer();
                if (p != null && p.perks != null)
                    foreach (Perk pk in p.perks)
                        if (pk != null) res.Add((pk.id, pk.title));
                ac.FromArrayWithDesc(res);
            };
        }

        private static Action<CommandConsole.CommandAutocomplete> EventAc()
        {
            return ac =>
            {
                if (ac.activeArg != 0) { ac.Reject(); return; }
                // Case-insensitive substring match on event names; an empty query lists events in
                // database order. Hidden events are tagged, and the list stops at 80 suggestions.
                string q = ac.ArgumentAt(0).ToLowerInvariant();
                var res = new List<(string, string)>();
                foreach (SessionEvent e in AllEvents())
                {
                    if (q.Length == 0 || e.name.ToLowerInvariant().Contains(q))
                        res.Add((e.name, e.showInList ? "" : "(hidden)"));
                    if (res.Count >= 80) break;
                }
                ac.FromArrayWithDesc(res);
            };
        }

        // ---------------------------------------------------------------- helpers

        private static ENT_Player Player()
        {
            // Throws rather than returning null. Cmd's wrapper turns the message into a console
            // error, so handlers call Player() both to fetch the player and to abort early when
            // there is none.
            ENT_Player p = ENT_Player.GetPlayer();
            if (p == null) throw new Exception("no player right now (start a run first)");
            return p;
        }

        private static float ParseF(string s, float def)
        {
            // Returns def when the text is not a float in invariant format.
            return float.TryParse(s, NumberStyles.Float, Inv, out float f) ? f : def;
        }

        private static float ArgF(string[] a, int i, float def)
        {
            // Returns def when the argument is missing or unparsable.
            return a.Length > i ? ParseF(a[i], def) : def;
        }

        private static int ArgI(string[] a, int i, int def)
        {
            // Same as ArgF for integers; a missing or non-integer argument gives def.
            return a.Length > i && int.TryParse(a[i], out int v) ? v : def;
        }

        private static string Joined(string[] a, int from = 0)
        {
            // Rejoins the words from index from onward with single spaces, or returns an empty
            // string when there are none. For example, ["a","b","c"] from 1 gives "b c".
            return a.Length > from ? string.Join(" ", a.Skip(from).ToArray()) : "";
        }

        /// <summary>Parses "rat teeth 5" into pairs: (name, count).</summary>
        private static List<KeyValuePair<string, int>> NameCounts(string[] args)
        {
            List<KeyValuePair<string, int>> list = new List<KeyValuePair<string, int>>();
            // Trace for "rat teeth 5": "rat" is followed by a word, so it gets count 1. "teeth"
            // takes the following 5. The 5 itself is then skipped, giving (rat,1) and (teeth,5).
            for (int i = 0; i < args.Length; i++)
            {
                // A number is never a name. This skips a count already consumed by the word before
                // it, and also a number with no word before it.
                if (int.TryParse(args[i], out _)) continue;     // stray count
                int count = 1;
                // count is the next argument: "name 5"
                if (i + 1 < args.Length && int.TryParse(args[i + 1], out int c))
                    count = Mathf.Clamp(c, 1, 500);
                list.Add(new KeyValuePair<string, int>(args[i], count));
            }
            return list;
        }

        /// <summary>
        /// Looks a name up in Registry and explains a failure: either no match, or a match whose
        /// prefab has since been unloaded. When other entries also matched and the chosen key
        /// differs from the normalized typed name, it logs which key was used.
        /// </summary>
        private static SpawnEntry Resolve(string name, Category? cat)
        {
            int others;
            SpawnEntry e = Registry.Find(name, cat, out others);
            if (e == null)
            {
                CommandConsole.Log("<color=orange>Nothing called '" + name + "'" + (cat.HasValue ? " in " + cat.Value : "") + ". Try: find " + name + "</color>");
                return null;
            }
            if (e.prefab == null) { CommandConsole.Log("<color=orange>'" + e.key + "' was unloaded by the game. Run 'rescan' and try again.</color>"); return null; }
            if (others > 0 && Registry.MakeKey(name) != e.key)
                CommandConsole.Log("Using '" + e.key + "' (" + others + " other match" + (others == 1 ? "" : "es") + ", see: find " + name + ")");
            return e;
        }

        private static IEnumerable<GameEntity> LiveEntities()
        {
            // Materialized as a list of active, non-player entities, so callers can destroy or
            // teleport entities while walking it.
            return GameEntity.entities.Where(g => g != null && !(g is ENT_Player) && g.gameObject.activeInHierarchy).ToList();
        }

        /// <summary>True if any component on the entity is a denizen type.</summary>
        private static bool IsDenizenObject(GameEntity g)
        {
            // Checks every MonoBehaviour on the object, so any denizen-type component counts, not
            // only the entity's own class.
            foreach (MonoBehaviour b in g.GetComponents<MonoBehaviour>())
                if (b != null && Registry.IsDenizenType(b.GetType())) return true;
            return false;
        }

        private static bool NameMatch(GameObject g, string filter)
        {
            if (string.IsNullOrEmpty(filter)) return true;
            // Both sides go through Registry.MakeKey before the substring test, so filters match
            // object names under the same normalization as spawn keys. An empty filter matches
            // everything.
            return Registry.MakeKey(g.name).Contains(Registry.MakeKey(filter));
        }

        /// <summary>The entity, item, rigidbody or collider the camera is looking at.</summary>
        private static GameObject LookTarget(out RaycastHit hit)
        {
            // Casts up to 1000 m. It prefers an enclosing non-player entity, then an enclosing
            // item, then the hit rigidbody's object, and falls back to the collider's own object,
            // which may be level geometry.
            if (!Spawner.Aim(out hit, 1000f)) return null;
            GameEntity g = hit.collider.GetComponentInParent<GameEntity>();
            if (g != null && !(g is ENT_Player)) return g.gameObject;
            Item_Object io = hit.collider.GetComponentInParent<Item_Object>();
            if (io != null) return io.gameObject;
            if (hit.rigidbody != null) return hit.rigidbody.gameObject;
            return hit.collider.gameObject;
        }

        private static IEnumerable<SessionEvent> AllEvents()
        {
            WKAssetDatabase db = CL_AssetManager.GetFullCombinedAssetDatabase();
            // Events come from the combined asset database. When that database is null, the result
            // is empty instead of an error.
            return db != null ? db.sessionEvents.Where(e => e != null) : Enumerable.Empty<SessionEvent>();
        }

        /// <summary>Remembers the player's vanilla speeds so the multiplier commands don't compound.</summary>
        private static void TunePlayerBase()
        {
            ENT_Player p = Player();
            // The same player means the bases are already captured; recapturing would record
            // already-multiplied values. Example: with base speed 5, setspeed 2 gives 10, then
            // setspeed 3 gives 15, not 30.
            if (tunedPlayer == p) return;
            tunedPlayer = p;
            baseSpeed = p.speed; baseSprint = p.sprintSpeed; baseCrouch = p.crouchSpeed; baseSwim = p.swimSpeed;
            baseJump = p.jumpHeight; baseGravity = p.gravity; baseInteract = p.interactDistance;
        }

        // ================================================================ spawning

        private static Action<string[]> Spawn(Category? cat)
        {
            // Each name/count pair resolves on its own, so an unknown name is reported and skipped
            // while the others still spawn. done counts only spawns that returned an object, so
            // the log can show fewer than requested.
            return args =>
            {
                if (args.Length == 0) { CommandConsole.Log("Usage: name (count). Example: spawn teeth   |   spawn ratking 3"); return; }
                foreach (var nc in NameCounts(args))
                {
                    SpawnEntry e = Resolve(nc.Key, cat);
                    if (e == null) continue;
                    int done = 0;
                    for (int i = 0; i < nc.Value; i++) if (Spawner.SpawnAtAim(e) != null) done++;
                    CommandConsole.Log("Spawned " + done + "x <color=#9f9>" + e.key + "</color> " + e.Describe());
                }
            };
        }

        private static void SpawnHere(string[] args)
        {
            ENT_Player p = Player();
            Camera cam = Spawner.Cam;
            // Takes the camera's forward and drops its height to get a level direction.
            Vector3 fwd = cam != null ? cam.transform.forward : p.transform.forward;
            fwd.y = 0f;
            // If the camera points nearly straight up or down, the flattened vector is shorter
            // than 0.1, so the player's own forward is used instead.
            if (fwd.sqrMagnitude < 0.01f) fwd = p.transform.forward;
            fwd.Normalize();
            foreach (var nc in NameCounts(args))
            {
                SpawnEntry e = Resolve(nc.Key, null);
                if (e == null) continue;
                for (int i = 0; i < nc.Value; i++)
                {
                    // The first copy lands 2.5 m ahead and 0.5 m up. Each later copy gets a random
                    // offset of up to 0.3*i m (the fourth copy, i=3, up to 0.9 m), so copies do
                    // not sit inside each other.
                    Vector3 pos = p.transform.position + fwd * 2.5f + Vector3.up * 0.5f + UnityEngine.Random.insideUnitSphere * 0.3f * i;
                    Spawner.SpawnAt(e, pos, Vector3.up, false);
                }
                // Reports the requested count; the individual spawn results are not checked here.
                CommandConsole.Log("Spawned " + nc.Value + "x " + e.key + " in front of you.");
            }
        }

        private static void SpawnAround(string[] args)
        {
            if (args.Length == 0) { CommandConsole.Log("Usage: spawnaround [name] [count] (radius)"); return; }
            ENT_Player p = Player();
            SpawnEntry e = Resolve(args[0], null);
            if (e == null) return;
            // The count defaults to 8 and is clamped to 1..200. The radius below defaults to 6 and
            // has no limit.
            int count = Mathf.Clamp(ArgI(args, 1, 8), 1, 200);
            float radius = ArgF(args, 2, 6f);
            for (int i = 0; i < count; i++)
            {
                // Evenly spaced angles around the circle; a count of 4 gives 0, 90, 180 and 270
                // degrees.
                float a = i * Mathf.PI * 2f / count;
                Vector3 pos = p.transform.position + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius + Vector3.up * 2f;
                RaycastHit hit;
                // Each point starts 2 m above the player's height and casts 20 m down against all
                // layers, ignoring triggers. A hit places the thing on the surface along its
                // normal; a miss leaves it at the starting point in the air.
                if (Physics.Raycast(pos, Vector3.down, out hit, 20f, ~0, QueryTriggerInteraction.Ignore))
                    Spawner.SpawnAt(e, hit.point, hit.normal, true);
                else Spawner.SpawnAt(e, pos, Vector3.up, false);
            }
            CommandConsole.Log("Spawned " + count + "x " + e.key + " around you.");
        }

        private static void Give(string[] args)
        {
            if (args.Length == 0) { CommandConsole.Log("Usage: give [item] (count)"); return; }
            // Called only so that it throws when there is no player, stopping give early.
            Player();
            var pairs = NameCounts(args);
            for (int p = 0; p < pairs.Count; p++)
            {
                SpawnEntry e = Resolve(pairs[p].Key, Category.Item);
                if (e == null) continue;
                int done = 0;
                for (int i = 0; i < pairs[p].Value; i++)
                    if (Spawner.GiveItem(e, p == pairs.Count - 1 && i == pairs[p].Value - 1)) done++;
                CommandConsole.Log("Gave " + done + "x <color=#9f9>" + e.key + "</color>");
            }
        }

        private static void GiveAll(string[] args)
        {
            Player();
            // The filter is all the arguments joined. Only entries that have both an item and a
            // loaded prefab are kept.
            List<SpawnEntry> items = Registry.Search(Joined(args), Category.Item).Where(e => e.item != null && e.prefab != null).ToList();
            int limit = Plugin.GiveAllLimit.Value;
            int done = 0;
            // Stops once the configured limit of successful gives is reached; failed gives do not
            // use up the limit.
            for (int i = 0; i < items.Count && done < limit; i++)
            {
                // The flag is true on the final list entry, or on the give that would reach the
                // limit. An exception from one item is logged as a warning and the loop moves on
                // to the next.
                try { if (Spawner.GiveItem(items[i], i == items.Count - 1 || done == limit - 1)) done++; }
                catch (Exception e) { Plugin.Log.LogWarning("giveall skipped " + items[i].key + ": " + e.Message); }
            }
            // The cap note appears whenever the filtered list was longer than the limit.
            CommandConsole.Log("Gave " + done + " items" + (items.Count > limit ? " (capped at " + limit + ", change GiveAllLimit in config)" : "") + ".");
        }

        private static void CloneLook(string[] args)
        {
            RaycastHit hit;
            GameObject target = LookTarget(out hit);
            if (target == null) { CommandConsole.Log("Not looking at anything."); return; }
            // Only objects that directly carry an entity, item or rigidbody are cloned. A bare
            // collider object returned by LookTarget is refused as geometry.
            if (target.GetComponent<GameEntity>() == null && target.GetComponent<Item_Object>() == null && target.GetComponent<Rigidbody>() == null)
            { CommandConsole.Log("That's level geometry - aim at a denizen, prop or item."); return; }

            // Defaults to one copy and is clamped to 1..100.
            int count = Mathf.Clamp(ArgI(args, 0, 1), 1, 100);
            Camera cam = Spawner.Cam;
            for (int i = 0; i < count; i++)
            {
                // Copies step back toward the viewer: 1 m plus 0.5 m per copy, then 0.5 m up. Copy
                // 0 sits 1 m back and copy 2 sits 2 m back. Without a camera, the copies stack
                // upward instead.
                Vector3 pos = target.transform.position + (cam != null ? -cam.transform.forward : Vector3.up) * (1f + i * 0.5f) + Vector3.up * 0.5f;
                Spawner.Clone(target, pos);
            }
            CommandConsole.Log("Cloned " + target.name + " x" + count);
        }

        private static void Undo(string[] args)
        {
            // Removes at least one, and stops as soon as Spawner has nothing left. The removed
            // thing is named only for a single undo. For example, "undo 5" with two spawns left
            // removes 2 and reports 2.
            int n = Mathf.Max(1, ArgI(args, 0, 1));
            int done = 0; string name;
            for (int i = 0; i < n && Spawner.Undo(out name); i++) { done++; if (n == 1) CommandConsole.Log("Removed " + name); }
            if (done == 0) CommandConsole.Log("Nothing to undo.");
            else if (n > 1) CommandConsole.Log("Removed " + done + " spawned things.");
        }

        private static void ClearSpawned(string[] args)
        {
            CommandConsole.Log("Removed " + Spawner.ClearAll() + " spawned things.");
        }

        // ================================================================ info

        private static void Help(string[] args)
        {
            // Optional group filter, compared whole and case-insensitively; "omni player" shows
            // only the Player group.
            string filter = args.Length > 0 ? args[0].ToLowerInvariant() : null;
            var sb = new StringBuilder();
            sb.AppendLine("<color=#9cf>==== " + Plugin.NAME + " " + Plugin.VERSION + " ====</color>  (" + Registry.Summary() + ")");
            if (!CommandConsole.cheatsEnabled)
                sb.AppendLine("<color=yellow>Most commands are cheats: type 'cheats' first (disables stat saving, like vanilla).</color>");

            // GroupBy keeps the groups in the order in which their first command was registered.
            foreach (var grp in registered.GroupBy(r => r.group))
            {
                if (filter != null && grp.Key.ToLowerInvariant() != filter) continue;
                sb.AppendLine("<color=#fc6>-- " + grp.Key + " --</color>");
                foreach (Info r in grp) sb.AppendLine("<color=#9f9>" + r.name + "</color> " + r.usage);
            }
            sb.Append("Spawn browser: " + Plugin.SpawnMenuKey.Value + "   |   Names autocomplete with Tab.");
            CommandConsole.Log(sb.ToString());
        }

        private static void Find(string[] args)
        {
            // Searches all categories with the joined arguments as one query, so multi-word names
            // work.
            string q = Joined(args);
            PrintEntries(Registry.Search(q, null), "matches for '" + q + "'");
        }

        private static Action<string[]> List(Category? cat)
        {
            // The label is the category name in lowercase plus "s", for example "denizens", or
            // "spawnables" when the category is null.
            return args => PrintEntries(Registry.Search(Joined(args), cat), (cat.HasValue ? cat.Value.ToString().ToLower() : "spawnable") + "s");
        }

        private static void PrintEntries(List<SpawnEntry> res, string label)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(res.Count + " " + label + ":");
            // Shows at most 150 rows. With 200 results it prints 150 rows and then "... 50 more".
            // Entries embedded in a level are tagged with "level" before their source.
            foreach (SpawnEntry e in res.Take(150))
                sb.AppendLine("<color=#9f9>" + e.key + "</color>  <color=#888>" + e.category + (e.embedded ? " / level " : " / ") + e.source + "</color>");
            if (res.Count > 150) sb.AppendLine("... " + (res.Count - 150) + " more. Add a filter, or run dumpspawnables for the full list.");
            CommandConsole.Log(sb.ToString().TrimEnd());
        }

        private static void ListEvents(string[] args)
        {
            string q = Joined(args).ToLowerInvariant();
            StringBuilder sb = new StringBuilder();
            int n = 0;
            foreach (SessionEvent e in AllEvents())
            {
                // Same case-insensitive substring filter as the autocomplete, but with no row
                // limit; hidden events are marked instead of left out.
                if (q.Length > 0 && !e.name.ToLowerInvariant().Contains(q)) continue;
                sb.AppendLine("<color=#9f9>" + e.name + "</color>" + (e.showInList ? "" : " <color=#888>(hidden)</color>"));
                n++;
            }
            CommandConsole.Log(n + " events:\n" + sb.ToString().TrimEnd());
        }

        private static void ListLive(string[] args)
        {
            string q = Joined(args);
            var live = LiveEntities().Where(g => NameMatch(g.gameObject, q)).ToList();
            StringBuilder sb = new StringBuilder(live.Count + " live entities:\n");
            // Counts live entities by object name, most common first. Distinct entities that share
            // a name merge into one row.
            foreach (IGrouping<string, GameEntity> grp in live.GroupBy(g => g.gameObject.name).OrderByDescending(g => g.Count()))
                sb.AppendLine(grp.Key + "  x" + grp.Count());
            CommandConsole.Log(sb.ToString().TrimEnd());
        }

        private static void ListNearby(string[] args)
        {
            ENT_Player p = Player();
            float radius = ArgF(args, 0, 30f);
            var res = LiveEntities()
                .Select(g => new { g, d = Vector3.Distance(g.transform.position, p.transform.position) })
                .Where(x => x.d <= radius).OrderBy(x => x.d).Take(60).ToList();
            StringBuilder sb = new StringBuilder(res.Count + " entities within " + radius + "m:\n");
            foreach (var x in res)
                sb.AppendLine(x.d.ToString("0.0", Inv) + "m  " + x.g.gameObject.name + "  hp " + x.g.health.ToString("0", Inv));
            CommandConsole.Log(sb.ToString().TrimEnd());
        }

        private static void Pos(string[] args)
        {
            Vector3 v = Player().transform.position;
            CommandConsole.Log("Position: " + v.x.ToString("0.00", Inv) + " " + v.y.ToString("0.00", Inv) + " " + v.z.ToString("0.00", Inv));
        }

        private static void LookInfo(string[] args)
        {
            RaycastHit hit;
            GameObject target = LookTarget(out hit);
            if (target == null) { CommandConsole.Log("Not looking at anything."); return; }
            GameEntity g = target.GetComponent<GameEntity>();
            // Type names of every non-null MonoBehaviour on the target. The hp field appears only
            // when the target itself carries a GameEntity.
            string comps = string.Join(", ", target.GetComponents<MonoBehaviour>().Where(m => m != null).Select(m => m.GetType().Name).ToArray());
            CommandConsole.Log("<color=#9f9>" + target.name + "</color>  dist " + hit.distance.ToString("0.0", Inv) + "m" +
                (g != null ? "  hp " + g.health.ToString("0.#", Inv) + "/" + g.maxHealth.ToString("0.#", Inv) : "") +
                "\ncomponents: " + comps);
        }

        // ================================================================ entity control

        private static void KillAll(string[] args)
        {
            string q = Joined(args);
            int n = 0;
            foreach (GameEntity g in LiveEntities().ToList())
            {
                // Dead entities and anything that is also an item are left alone.
                if (g.dead || g.GetComponent<Item_Object>() != null) continue;
                if (q.Length == 0 && !IsDenizenObject(g)) continue;   // default: AI denizens only
                if (!NameMatch(g.gameObject, q)) continue;
                // An entity whose Kill throws is skipped silently and not counted, so one failure
                // does not end the sweep.
                try { g.Kill(""); n++; } catch { }
            }
            CommandConsole.Log("Killed " + n + ".");
        }

        private static void KillLook(string[] args)
        {
            RaycastHit hit; GameObject t = LookTarget(out hit);
            // Only a GameEntity on the look target qualifies; props and geometry are refused.
            GameEntity g = t != null ? t.GetComponent<GameEntity>() : null;
            if (g == null) { CommandConsole.Log("Not looking at an entity."); return; }
            g.Kill("");
            CommandConsole.Log("Killed " + t.name);
        }

        private static void DeleteLook(string[] args)
        {
            RaycastHit hit; GameObject t = LookTarget(out hit);
            if (t == null) { CommandConsole.Log("Not looking at anything."); return; }
            // A target holding an M_Level component is refused. Anything else the ray picked,
            // plain geometry included, is destroyed.
            if (t.GetComponent<M_Level>() != null) { CommandConsole.Log("Refusing to delete a whole level."); return; }
            CommandConsole.Log("Deleted " + t.name);
            UnityEngine.Object.Destroy(t);
        }

        private static void DeleteAll(string[] args)
        {
            string q = Joined(args);
            // Requires a filter because, unlike killall, there is no denizen-only default: every
            // live entity whose name matches is destroyed.
            if (q.Length == 0) { CommandConsole.Log("Give a filter, e.g. deleteall roach"); return; }
            int n = 0;
            foreach (GameEntity g in LiveEntities().ToList())
                if (NameMatch(g.gameObject, q)) { UnityEngine.Object.Destroy(g.gameObject); n++; }
            CommandConsole.Log("Deleted " + n + ".");
        }

        private static void Bring(string[] args)
        {
            ENT_Player p = Player();
            string q = Joined(args);
            // An empty filter matches every live entity, so a plain "bring" moves the nearest
            // entity of any kind.
            GameEntity g = LiveEntities().Where(x => NameMatch(x.gameObject, q)).OrderBy(x => Vector3.Distance(x.transform.position, p.transform.position)).FirstOrDefault();
            if (g == null) { CommandConsole.Log("No live entity matching '" + q + "'."); return; }
            // The hit flag is not used; the target is placed 1 m out along the normal from the
            // returned point either way.
            Spawner.GetSpawnPoint(out Vector3 at, out Vector3 normal, out bool hit);
            g.Teleport(at + normal * 1f);
            CommandConsole.Log("Brought " + g.gameObject.name);
        }

        private static void BringAll(string[] args)
        {
            string q = Joined(args);
            // One spawn point serves every entity. Each lands at a random spot within 1.5 m of it
            // so they do not stack exactly.
            Spawner.GetSpawnPoint(out Vector3 at, out Vector3 normal, out bool hit);
            int n = 0;
            foreach (GameEntity g in LiveEntities().ToList())
            {
                // Without a filter only denizens move, matching killall's default.
                if (q.Length == 0 && !IsDenizenObject(g)) continue;
                if (!NameMatch(g.gameObject, q)) continue;
                g.Teleport(at + normal * 1f + UnityEngine.Random.insideUnitSphere * 1.5f);
                n++;
            }
            CommandConsole.Log("Brought " + n + ".");
        }

        private static void FreezeDenizens(string[] args)
        {
            // No argument toggles. A parsable true/false forces the direction, so "freezedenizens
            // true" while already frozen also freezes denizens that appeared since.
            bool on = !denizensFrozen;
            bool parsed;
            if (args.Length > 0 && bool.TryParse(args[0], out parsed)) on = parsed;
            if (on)
            {
                int n = 0;
                foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                {
                    if (b == null || !Registry.IsDenizenType(b.GetType())) continue;
                    // Components already recorded are skipped, so a repeated freeze does not
                    // overwrite the stored original with false.
                    if (frozenBehaviours.ContainsKey(b)) continue;
                    frozenBehaviours[b] = b.enabled;
                    b.enabled = false;
                    // Child rigidbodies are made kinematic, so a frozen denizen also stops moving
                    // under physics.
                    foreach (Rigidbody rb in b.GetComponentsInChildren<Rigidbody>())
                    {
                        if (frozenBodies.ContainsKey(rb)) continue;
                        frozenBodies[rb] = rb.isKinematic;
                        rb.isKinematic = true;
                    }
                    // Counts denizen-type components frozen in this call, so one object with two
                    // such components counts twice.
                    n++;
                }
                foreach (Animator a in UnityEngine.Object.FindObjectsByType<Animator>(FindObjectsSortMode.None))
                {
                    // Animators under a Denizen or AIGameEntity parent are disabled too. They go
                    // in the same table, since Animator is a Behaviour.
                    if (a.GetComponentInParent<Denizen>() == null && a.GetComponentInParent<AIGameEntity>() == null) continue;
                    if (!frozenBehaviours.ContainsKey(a)) { frozenBehaviours[a] = a.enabled; a.enabled = false; }
                }
                denizensFrozen = true;
                CommandConsole.Log("Froze " + n + " denizens. Run freezedenizens again to unfreeze.");
            }
            else
            {
                // Restores the recorded values. Components destroyed since the freeze compare
                // equal to null and are skipped.
                foreach (var kv in frozenBehaviours) if (kv.Key != null) kv.Key.enabled = kv.Value;
                foreach (var kv in frozenBodies) if (kv.Key != null) kv.Key.isKinematic = kv.Value;
                frozenBehaviours.Clear();
                frozenBodies.Clear();
                denizensFrozen = false;
                CommandConsole.Log("Denizens unfrozen.");
            }
        }

        // ================================================================ player

        private static void Heal(string[] args)
        {
            ENT_Player p = Player();
            p.health = p.maxHealth;
            CommandConsole.Log("Healed to " + p.maxHealth.ToString("0.#", Inv));
        }

        private static void SetHealth(string[] args)
        {
            ENT_Player p = Player();
            // A missing or unparsable value means max health. The floor of 0.1 keeps "sethealth 0"
            // from setting zero health.
            p.health = Mathf.Max(0.1f, ArgF(args, 0, p.maxHealth));
            CommandConsole.Log("Health = " + p.health.ToString("0.#", Inv));
        }

        private static void SetMaxHealth(string[] args)
        {
            ENT_Player p = Player();
            // Has a floor of 1, and current health is raised or lowered to the new maximum.
            p.maxHealth = Mathf.Max(1f, ArgF(args, 0, p.maxHealth));
            p.health = p.maxHealth;
            CommandConsole.Log("Max health = " + p.maxHealth.ToString("0.#", Inv));
        }

        private static void SetSpeed(string[] args)
        {
            TunePlayerBase();
            ENT_Player p = Player();
            float m = ArgF(args, 0, 1f);
            // All four movement speeds scale together from their captured bases; a multiplier of 1
            // restores them.
            p.speed = baseSpeed * m; p.sprintSpeed = baseSprint * m; p.crouchSpeed = baseCrouch * m; p.swimSpeed = baseSwim * m;
            CommandConsole.Log("Speed x" + m.ToString("0.##", Inv));
        }

        private static void SetJump(string[] args)
        {
            TunePlayerBase();
            float m = ArgF(args, 0, 1f);
            // Jump height is scaled from its captured base, so repeated calls do not compound.
            Player().jumpHeight = baseJump * m;
            CommandConsole.Log("Jump x" + m.ToString("0.##", Inv));
        }

        private static void SetGravity(string[] args)
        {
            TunePlayerBase();
            float m = ArgF(args, 0, 1f);
            // Gravity is scaled from its captured base; a multiplier of 0 sets the player's
            // gravity to zero.
            Player().gravity = baseGravity * m;
            CommandConsole.Log("Player gravity x" + m.ToString("0.##", Inv));
        }

        private static void ExtraJumps(string[] args)
        {
            ENT_Player p = Player();
            // An absolute count rather than a multiplier. It defaults to 1, and negative values
            // become 0.
            p.extraJumps = Mathf.Max(0, ArgI(args, 0, 1));
            CommandConsole.Log("Extra jumps = " + p.extraJumps);
        }

        private static void Reach(string[] args)
        {
            TunePlayerBase();
            float m = ArgF(args, 0, 1f);
            // Interact distance is scaled from its captured base.
            Player().interactDistance = baseInteract * m;
            CommandConsole.Log("Reach x" + m.ToString("0.##", Inv));
        }

        private static void Launch(string[] args)
        {
            ENT_Player p = Player();
            Camera cam = Spawner.Cam;
            Vector3 dir = cam != null ? cam.transform.forward : Vector3.up;
            // Pushes along the camera's forward, or straight up without a camera, with a default
            // force of 20. "omni" is passed as AddForce's second argument.
            p.AddForce(dir * ArgF(args, 0, 20f), "omni");
        }

        private static void TpLook(string[] args)
        {
            ENT_Player p = Player();
            RaycastHit hit;
            if (!Spawner.Aim(out hit, 1000f)) { CommandConsole.Log("Not looking at anything."); return; }
            // Lands 1.2 m out from the hit surface along its normal and 0.5 m higher, so a wall
            // hit puts you beside the wall.
            p.Teleport(hit.point + hit.normal * 1.2f + Vector3.up * 0.5f);
        }

        private static void TpUp(string[] args)
        {
            ENT_Player p = Player();
            // Defaults to 10 m; a negative value moves you down with no ground check.
            p.Teleport(p.transform.position + Vector3.up * ArgF(args, 0, 10f));
        }

        private static void TpTo(string[] args)
        {
            ENT_Player p = Player();
            string q = Joined(args);
            // Nearest match by distance, as in bring; an empty filter picks the nearest entity of
            // any kind.
            GameEntity g = LiveEntities().Where(x => NameMatch(x.gameObject, q)).OrderBy(x => Vector3.Distance(x.transform.position, p.transform.position)).FirstOrDefault();
            if (g == null) { CommandConsole.Log("No live entity matching '" + q + "'."); return; }
            // Arrives 2 m above the target's position.
            p.Teleport(g.transform.position + Vector3.up * 2f);
            CommandConsole.Log("Teleported to " + g.gameObject.name);
        }

        private static void SavePos(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "default";
            // Saving under an existing name overwrites it, including names that differ only in
            // case.
            savedPositions[name] = Player().transform.position;
            CommandConsole.Log("Saved position '" + name + "'.");
        }

        private static void LoadPos(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "default";
            if (!savedPositions.TryGetValue(name, out Vector3 v)) { CommandConsole.Log("No saved position '" + name + "'."); return; }
            Player().Teleport(v);
        }

        private static void RemovePerk(string[] args)
        {
            ENT_Player p = Player();
            if (args.Length == 0) { CommandConsole.Log("Usage: removeperk [id|all]"); return; }
            // "all" is matched case-insensitively. Any other word is passed to RemovePerk as
            // typed.
            if (args[0].Equals("all", StringComparison.OrdinalIgnoreCase)) { p.RemoveAllPerks(true); CommandConsole.Log("Removed all perks."); }
            else { p.RemovePerk(args[0], true); CommandConsole.Log("Removed perk " + args[0]); }
        }

        private static void ClearInventory(string[] args)
        {
            Inventory inv = Inventory.instance;
            if (inv == null) { CommandConsole.Log("No inventory."); return; }
            // Looked up by reflection as a public instance method and invoked with no arguments.
            // When no such method exists, an error is printed instead.
            MethodInfo m = typeof(Inventory).GetMethod("ClearInventory", BindingFlags.Public | BindingFlags.Instance);
            if (m == null) { CommandConsole.LogError("ClearInventory not found in this game version."); return; }
            m.Invoke(inv, null);
            CommandConsole.Log("Inventory cleared.");
        }

        // ================================================================ world

        private static void StartEvent(string[] args)
        {
            string q = Joined(args).ToLowerInvariant();
            if (q.Length == 0) { CommandConsole.Log("Usage: startevent [name]  (see listevents)"); return; }
            List<SessionEvent> all = AllEvents().ToList();
            // Exact name first, then prefix, then substring, all in lowercase; each tier takes the
            // first match in database order. A query of "fog" prefers an event named exactly fog
            // over one named fogbank.
            SessionEvent e = all.FirstOrDefault(x => x.name.ToLowerInvariant() == q)
                          ?? all.FirstOrDefault(x => x.name.ToLowerInvariant().StartsWith(q))
                          ?? all.FirstOrDefault(x => x.name.ToLowerInvariant().Contains(q));
            if (e == null) { CommandConsole.Log("No event matching '" + q + "'."); return; }
            CL_EventManager.StartEvent(e);
            CommandConsole.Log("Started event " + e.name);
        }

        private static void SetFlag(string[] args)
        {
            if (args.Length == 0) { CommandConsole.Log("Usage: setflag [flag] (true/false) (data)"); return; }
            bool val = true;
            if (args.Length > 1) bool.TryParse(args[1], out val);
            // Everything from the third word onward becomes the flag's data; the value defaults to
            // true when no second word is given.
            string data = args.Length > 2 ? Joined(args, 2) : "";
            CL_GameManager.SetGameFlag(args[0], val, data, false, false);
            CommandConsole.Log("Flag " + args[0] + " = " + val);
        }

        private static void WorldGravity(string[] args)
        {
            float g = ArgF(args, 0, -9.81f);
            // Replaces the global physics gravity with a purely vertical vector, dropping any x or
            // z part. The default of -9.81 is the engine's standard vertical gravity, and
            // NewRunReset does not reset it.
            Physics.gravity = new Vector3(0f, g, 0f);
            CommandConsole.Log("Physics gravity = " + g.ToString("0.##", Inv));
        }

        private static void Repeat(string[] args)
        {
            int times;
            if (args.Length < 2 || !int.TryParse(args[0], out times)) { CommandConsole.Log("Usage: repeat [times] [command...]"); return; }
            // The count is clamped to 1..200. The same command text runs each time, so "repeat 3
            // spawn rat 2" spawns 6 rats. An argument with a space is quoted again so it stays one.
            times = Mathf.Clamp(times, 1, 200);
            string cmd = string.Join(" ", args.Skip(1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a).ToArray());
            // Each run goes through the console as typed text, so the repeated command gets its
            // own wrapper and error handling. Nesting multiplies: "repeat 200 repeat 200 echo hi"
            // runs echo 40000 times.
            for (int i = 0; i < times; i++) CommandConsole.instance.ExecuteCommand(cmd, false);
        }
    }
}
