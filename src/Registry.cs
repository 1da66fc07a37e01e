/*
 * Builds a catalog of spawnable objects from four sources: the game manager's entity list, the
 * combined asset database, every loaded prefab root, and denizens or props baked into level
 * prefabs. Each entry gets a Category and a unique lowercase key. Build clears and refills All and
 * byKey. EnsureBuilt runs it once, on demand, from Filter, Find and Dump; Search and
 * AutocompleteFor reach it through Filter. Every lookup passes the typed text through MakeKey, so
 * user input is normalized the same way as the stored keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using BepInEx;
using UnityEngine;

namespace OmniConsole
{
    /// <summary>
    /// One spawnable thing: the key used by commands, the prefab to instantiate, and, for items,
    /// the Item_Object that give uses.
    /// </summary>
    public class SpawnEntry
    {
        public string key;          // lowercase, underscore-joined - what the player types
        public string displayName;
        public Category category;
        public string source;       // where it came from (asset bundle, or the level that contains it)
        public GameObject prefab;   // the thing to Instantiate (For embedded entries: root of the containing level)
        public bool embedded;       // true if found inside another prefab (physics parts, cargo, etc)
        public Item_Object item;    // set for items - used by the give command

        /// <summary>
        /// Category in brackets, then the display name, then the source in parentheses. Embedded
        /// entries say "from level" before the source.
        /// </summary>
        public string Describe()
        {
            return "[" + category + "] " + displayName + (embedded ? " (from level " + source + ")" : " (" + source + ")");
        }
    }

    public static class Registry
    {
        /// <summary>
        /// All keeps the sorted list and byKey the case-insensitive index. Both are filled only
        /// through Add, so they hold the same entries.
        /// </summary>
        public static readonly List<SpawnEntry> All = new List<SpawnEntry>();
        private static readonly Dictionary<string, SpawnEntry> byKey = new Dictionary<string, SpawnEntry>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set after the first Build. EnsureBuilt does not rebuild after that, so prefabs that
        /// appear later show up only after another explicit Build call.
        /// </summary>
        public static bool Built { get; private set; }

        // Denizen script types that are body parts which only work attached to their owner.
        // They get skipped as standalone spawns (the owner denizen's embedded copy still works).
        private static readonly HashSet<string> partTypes = new HashSet<string>
        {
            "DEN_Hunter_Arm", "DEN_HadalDiver_Segment", "DEN_Teeth_Animator"
        };
        /// <summary>
        /// A root that has any of these types anywhere in its hierarchy, including inactive
        /// children, is rejected by IsForbidden and never registered.
        /// </summary>
        private static readonly Type[] forbiddenRootTypes =
        {
            typeof(ENT_Player), typeof(CL_GameManager), typeof(CommandConsole), typeof(WorldLoader),
            typeof(CL_UIManager), typeof(MenuManager), typeof(Inventory)
        };

        public static void EnsureBuilt()
        {
            if (!Built) Build();
        }

        /// <summary>
        /// Sources are scanned in a fixed order, and Add keeps the first holder of a key, so
        /// earlier sources keep the plain key when names clash. Each stage has its own try, so one
        /// failing source does not stop the others.
        /// </summary>
        public static void Build()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Clearing both collections first lets Build run again, for example on a new run,
            // without doubling entries.
            All.Clear();
            byKey.Clear();

            // 1) The same list enemies/entities use to instantiate each other - the richest source
            // Contains items too (deep images/pictures, alien plants, info tabs) that no script prefab covers.
            try
            {
                if (CL_GameManager.gMan != null && CL_GameManager.gMan.gameEntityPrefabs != null)
                {
                    foreach (GameEntity ge in CL_GameManager.gMan.gameEntityPrefabs)
                    {
                        if (ge != null) AddRoot(ge.gameObject, "game entity list");
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("gameEntityPrefabs scan failed: " + e.Message); }

            // 2) Everything registered in the mod asset databases. Collect levels for the embedded scan.
            var levels = new List<GameObject>();
            try
            {
                WKAssetDatabase db = CL_AssetManager.GetFullCombinedAssetDatabase();
                if (db != null)
                {
                    foreach (GameObject g in db.denizenPrefabs) if (g != null) AddRoot(g, "asset database");
                    foreach (GameObject g in db.itemPrefabs) if (g != null) AddRoot(g, "asset database");
                    foreach (GameObject g in db.entityPrefabs) if (g != null) AddRoot(g, "asset database");
                    foreach (M_Level.LevelAssetHolder h in db.levelAssets)
                    {
                        // A level holder that throws while being read is skipped without logging.
                        try { if (h != null && h.level != null) levels.Add(h.level.gameObject); } catch { }
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("asset database scan failed: " + e.Message); }

            // 3) Every inactive prefab asset loaded in memory (covers mods whose databases aren't accessible).
            try
            {
                GameObject[] allPrefabs = Resources.FindObjectsOfTypeAll<GameObject>();
                foreach (GameObject go in allPrefabs)
                {
                    if (go == null) continue;
                    // Prefab assets have no valid scene, while objects placed in a loaded scene
                    // do.
                    if (go.scene.IsValid()) continue;          // scene instances are not prefab assets
                    if (go.transform.parent != null) continue; // only prefab roots
                    // Level prefabs are not spawnable themselves; they are only collected for the
                    // embedded scan in step 4.
                    if (go.GetComponent<M_Level>() != null) { levels.Add(go); continue; }
                    AddRoot(go, "prefab");
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("prefab scan failed: " + e.Message); }

            // 4) Levels contain most denizens, props and physics objects baked into the scene.
            var seenLevels = new HashSet<GameObject>();
            foreach (GameObject level in levels)
            {
                // The same level can arrive from both the asset database and the prefab scan;
                // seenLevels makes it scan once.
                if (level == null || !seenLevels.Add(level)) continue;
                try { ScanEmbedded(level); }
                catch (Exception e) { Plugin.Log.LogWarning("level scan failed for " + level.name + ": " + e.Message); }
            }

            // Orders entries by the Category enum's order first, then by key, ignoring case.
            All.Sort((a, b) =>
            {
                int c = a.category.CompareTo(b.category);
                if (c != 0) return c;
                return string.Compare(a.key, b.key, StringComparison.OrdinalIgnoreCase);
            });
            // Set even when some stages failed, so EnsureBuilt will not retry a partial build.
            Built = true;
            sw.Stop();
            Plugin.Log.LogInfo("Registry built: " + All.Count + " spawnables in " + sw.ElapsedMilliseconds + "ms");
        }

        public static string Summary()
        {
            // One "Category: count" pair per enum value, including categories with zero entries.
            return string.Join(", ", Enum.GetValues(typeof(Category)).Cast<Category>()
                .Select(c => c + ": " + All.Count(e => e.category == c)).ToArray());
        }

        /// <summary>
        /// The order of checks matters. Listed part types and player types are rejected first, so a
        /// DEN_Hunter_Arm returns false even though its name starts with DEN_. Scripts not derived
        /// from Denizen or AIGameEntity still count if their type name has the DEN_ prefix.
        /// </summary>
        internal static bool IsDenizenType(Type t)
        {
            if (t == null) return false;
            if (partTypes.Contains(t.Name)) return false;
            if (typeof(ENT_Player).IsAssignableFrom(t)) return false;
            if (typeof(Denizen).IsAssignableFrom(t)) return true;
            if (typeof(AIGameEntity).IsAssignableFrom(t)) return true;
            return t.Name.StartsWith("DEN_", StringComparison.Ordinal);
        }

        private static bool HasDenizen(GameObject root)
        {
            // Includes inactive children, so a disabled denizen script still marks the root as a
            // denizen.
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb != null && IsDenizenType(mb.GetType())) return true;
            }
            return false;
        }

        private static bool IsForbidden(GameObject root)
        {
            foreach (Type ft in forbiddenRootTypes)
            {
                if (root.GetComponentInChildren(ft, true) != null) return true;
            }
            // Roots with a RectTransform (UI objects) or a Camera are rejected as well.
            if (root.GetComponent<RectTransform>() != null) return true;
            if (root.GetComponent<Camera>() != null) return true;
            return false;
        }

        private static void AddRoot(GameObject go, string source)
        {
            if (go == null) return;
            if (go.GetComponent<M_Level>() != null) return;
            if (IsForbidden(go)) return;
            Item_Object io = go.GetComponent<Item_Object>();
            // The first matching rule picks the category. An Item_Object on the root wins, then
            // any denizen script, then a CL_Prop, then a GameEntity anywhere in the hierarchy;
            // otherwise it is Object. For example, a root with an Item_Object and a child CL_Prop
            // becomes an Item.
            Category cat;
            if (io != null) cat = Category.Item;
            else if (HasDenizen(go)) cat = Category.Denizen;
            else if (go.GetComponentInChildren<CL_Prop>(true) != null) cat = Category.Prop;
            else if (go.GetComponentInChildren<GameEntity>(true) != null) cat = Category.Entity;
            else cat = Category.Object;

            // item is non-null only for Item entries, because io is null in every other branch.
            Add(new SpawnEntry { displayName = go.name, category = cat, source = source, prefab = go, item = io });
        }

        /// <summary>
        /// Registers each outermost denizen or prop inside a level. The entry is named after that
        /// object, but its prefab is the object itself or the wrapper found by climbing
        /// single-child parents.
        /// </summary>
        private static void ScanEmbedded(GameObject levelRoot)
        {
            string level = levelRoot.name;
            Transform levelTransform = levelRoot.transform;
            var done = new HashSet<Transform>();
            foreach (MonoBehaviour mb in levelRoot.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == null) continue;
                Category cat;
                if (IsDenizenType(mb.GetType())) cat = Category.Denizen;
                else if (mb is CL_Prop) cat = Category.Prop;
                else continue;
                Transform t = mb.transform;
                // done stores the script's own transform, not the wrapper, so several scripts on
                // one object give a single entry.
                if (done.Contains(t)) continue;          // several scripts can sit on the same transform
                // Denizens or props nested under another one between here and the level root get
                // no entry of their own; they spawn together with their outer parent.
                if (HasAncestorEntity(t, levelTransform)) continue; // child of another denizen/prop (a part) - inside its parent entry

                Transform repTransform = t;
                // Climbs while the parent is not the level root, has exactly one child and is not
                // a level. For Level > Wrapper(1 child) > Enemy, the prefab is Wrapper. If Wrapper
                // had two children, the prefab would stay Enemy.
                while (repTransform.parent != null && repTransform.parent != levelTransform && repTransform.parent.childCount == 1 && repTransform.parent.GetComponent<M_Level>() == null)
                    repTransform = repTransform.parent; // wrapper with single child - spawn the wrapper instead
                done.Add(t);
                Add(new SpawnEntry
                {
                    displayName = t.gameObject.name,
                    category = cat,
                    source = level,
                    prefab = repTransform.gameObject,
                    embedded = true
                });
            }
        }

        private static bool HasAncestorEntity(Transform t, Transform stopAt)
        {
            // The walk starts at the parent and stops before stopAt, so neither t's own scripts
            // nor the level root's scripts count.
            for (Transform p = t.parent; p != null && p != stopAt; p = p.parent)
            {
                foreach (MonoBehaviour mb in p.GetComponents<MonoBehaviour>())
                {
                    if (mb == null) continue;
                    if (IsDenizenType(mb.GetType()) || mb is CL_Prop) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clash rules: the same prefab under an existing key is ignored, and an embedded newcomer
        /// is dropped. A non-embedded newcomer is also dropped when a non-embedded entry of the
        /// same category exists. Anything else gets the first free suffix. For example, "crate"
        /// held by an embedded Prop plus a prefab "crate" Item becomes "crate#2".
        /// </summary>
        private static void Add(SpawnEntry e)
        {
            string key = MakeKey(e.displayName);
            // Names that are empty after trimming and dropping quotes and semicolons are never
            // registered.
            if (string.IsNullOrEmpty(key)) return;
            SpawnEntry existing;
            if (byKey.TryGetValue(key, out existing))
            {
                if (existing.prefab == e.prefab) return;
                if (e.embedded) return; // most likely a copy of an already registered prefab - no need for a level#n dupe per level
                if (existing.category == e.category && !existing.embedded) return; // different folder builds of the same prefab name
                int n = 2;
                string alt;
                // Suffixes start at #2 and count up until one is unused in byKey.
                do { alt = key + "#" + n++; } while (byKey.ContainsKey(alt));
                key = alt;
            }
            e.key = key;
            byKey[key] = e;
            All.Add(e);
        }

        /// <summary>
        /// Trims the name, replaces each whitespace character with an underscore, drops double
        /// quotes and semicolons, and lowercases with invariant rules. For example, " Big  Crate;"
        /// becomes "big__crate", with one underscore per space.
        /// </summary>
        public static string MakeKey(string name)
        {
            if (name == null) return "";
            StringBuilder sb = new StringBuilder(name.Length);
            string trimmed = name.Trim();
            for (int i = 0; i < trimmed.Length; i++)
            {
                char ch = trimmed[i];
                if (char.IsWhiteSpace(ch)) sb.Append('_');
                else if (ch == '"' || ch == ';') continue;
                else sb.Append(char.ToLowerInvariant(ch));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null category returns all entries. With a category, the result is filtered lazily, so
        /// it reflects All at the moment it is enumerated.
        /// </summary>
        public static IEnumerable<SpawnEntry> Filter(Category? cat)
        {
            EnsureBuilt();
            if (cat == null) return All;
            return All.Where(e => e.category == cat.Value);
        }

        public static List<SpawnEntry> Search(string text, Category? cat)
        {
            IEnumerable<SpawnEntry> pool = Filter(cat);
            string key = MakeKey(text ?? "");
            // Empty or null text returns the whole pool in registry order.
            if (key.Length == 0) return pool.ToList();
            // Matches the key or the normalized source, so typing a level name lists that level's
            // embedded entries. Results rank exact key first, then keys starting with the text,
            // then the rest; shorter keys come first within each rank.
            return pool.Where(e => e.key.Contains(key) || MakeKey(e.source).Contains(key))
                       .OrderBy(e => e.key == key ? 0 : (e.key.StartsWith(key) ? 1 : 2))
                       .ThenBy(e => e.key.Length)
                       .ToList();
        }

        /// <summary>
        /// An exact key wins when its category fits. Otherwise the best substring match is returned
        /// (keys starting with the text first, then the shortest), and alternatives counts the
        /// other candidates. For example, "crate" against "crate_big" and "small_crate" returns
        /// crate_big with alternatives 1. Empty or null text matches every entry; no match returns
        /// null.
        /// </summary>
        public static SpawnEntry Find(string text, Category? cat, out int alternatives)
        {
            alternatives = 0;
            EnsureBuilt();
            string key = MakeKey(text);
            SpawnEntry exact;
            if (byKey.TryGetValue(key, out exact))
            {
                if (cat == null || exact.category == cat.Value) return exact;
            }
            var list = Filter(cat).Where(e => e.key.Contains(key))
                .OrderBy(e => e.key.StartsWith(key) ? 0 : 1).ThenBy(e => e.key.Length).ToList();
            if (list.Count == 0) return null;
            alternatives = list.Count - 1;
            return list[0];
        }

        /// <summary>
        /// Pairs each key with its Describe text in Search ranking order, stopping after max
        /// entries (80 by default).
        /// </summary>
        public static List<(string, string)> AutocompleteFor(string typed, Category? cat, int max = 80)
        {
            var result = new List<(string, string)>();
            foreach (SpawnEntry e in Search(typed, cat))
            {
                result.Add((e.key, e.Describe()));
                if (result.Count >= max) break;
            }
            return result;
        }

        /// <summary>
        /// Writes one block per category to a fixed file in the BepInEx config folder and returns
        /// the file path. Any earlier dump is overwritten. Keys are padded to 48 characters so the
        /// sources line up.
        /// </summary>
        public static string Dump()
        {
            EnsureBuilt();
            string path = System.IO.Path.Combine(Paths.ConfigPath, "OmniConsole_Spawnables.txt");
            var sb = new StringBuilder();
            sb.AppendLine("OmniConsole spawnables (" + All.Count + ")  -  " + Summary());
            sb.AppendLine("Use:  spawn <name> [count]   |   give <item> [count]");
            foreach (Category c in Enum.GetValues(typeof(Category)))
            {
                sb.AppendLine();
                sb.AppendLine("==== " + c + " ====");
                foreach (SpawnEntry e in All.Where(x => x.category == c))
                {
                    sb.AppendLine(e.key.PadRight(48) + (e.embedded ? "level: " : "") + e.source);
                }
            }
            System.IO.File.WriteAllText(path, sb.ToString());
            return path;
        }
    }
}
