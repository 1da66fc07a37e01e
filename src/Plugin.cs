/*
 * Loads the plugin's settings, adds the spawn browser component, and then every half second checks
 * for a new console object or a new game manager. When it finds one it re-registers the console
 * commands. On a new run it also resets spawner and command state and can turn on cheats. Every
 * frame it also ticks the command module and handles an extra key that toggles the console through
 * reflection. The static Instance, Log and config entries are shared with the rest of the program.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace OmniConsole
{
    [BepInPlugin(GUID, NAME, VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.eltatia.omniconsole";
        public const string NAME = "OmniConsole";
        public const string VERSION = "1.0.1";

        /// <summary>
        /// Instance and Log are assigned in Awake, so other classes can rely on them only once the
        /// plugin has loaded.
        /// </summary>
        internal static Plugin Instance;
        internal static ManualLogSource Log;

        internal static ConfigEntry<KeyCode> SpawnMenuKey;
        internal static ConfigEntry<bool> AutoEnableCheats;
        internal static ConfigEntry<int> GiveAllLimit;
        internal static ConfigEntry<bool> SpawnFacesPlayer;
        internal static ConfigEntry<KeyCode> ExtraConsoleKey;

        /// <summary>
        /// Manager and console seen at the previous check; a change in either one triggers
        /// re-registration.
        /// </summary>
        private CommandConsole lastConsole;
        private CL_GameManager lastGameManager;
        /// <summary>
        /// Compared with unscaled time, so the check keeps running while the game's time scale is
        /// zero.
        /// </summary>
        private float nextCheck;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            SpawnMenuKey = Config.Bind("General", "SpawnMenuKey", KeyCode.F3,
                "Key that opens/closes the OmniConsole spawn browser.");
            AutoEnableCheats = Config.Bind("General", "AutoEnableCheats", false,
                "Automatically run 'cheats true' at the start of every run (cheats still disable stats saving, like vanilla).");
            GiveAllLimit = Config.Bind("General", "GiveAllLimit", 300,
                "Safety cap for how many items 'giveall' will put into your inventory at once.");
            ExtraConsoleKey = Config.Bind("General", "ExtraConsoleKey", KeyCode.F4,
                "Extra one-key shortcut to open/close the console (vanilla Shift + ` still works). Set to None to disable.");
            SpawnFacesPlayer = Config.Bind("Spawning", "SpawnFacesPlayer", true,
                "When spawning on a floor, rotate the spawned thing to face you. Walls/ceilings always use the surface normal like vanilla spawnentity.");

            // The spawn browser lives on the plugin's own GameObject and shares its lifetime.
            gameObject.AddComponent<SpawnMenu>();
            Logger.LogInfo(NAME + " " + VERSION + " loaded. Open the console with Shift + ` and type 'omni' for the command list.");
        }

        private void Update()
        {
            if (Time.unscaledTime >= nextCheck)
            {
                // Limits the registration check to about two runs per second instead of every
                // frame.
                nextCheck = Time.unscaledTime + 0.5f;
                try
                {
                    CommandConsole console = CommandConsole.instance;
                    CL_GameManager gm = CL_GameManager.gMan;
                    // The console object is persistent across levels; detect both a new object and a
                    // new run (new CL_GameManager) so the gameEntityPrefabs-based registry stays current.
                    if (console != null && (console != lastConsole || gm != lastGameManager))
                    {
                        // A new console object under the same manager only re-registers commands.
                        // If the manager goes null, lastGameManager becomes null too, so the next
                        // non-null manager counts as a new run.
                        bool newRun = gm != null && gm != lastGameManager;
                        lastConsole = console;
                        lastGameManager = gm;
                        Commands.RegisterAll();
                        if (newRun)
                        {
                            Spawner.OnNewRun();
                            Commands.NewRunReset();
                            // Skipped when cheats are already on, so the command is not issued a
                            // second time.
                            if (AutoEnableCheats.Value && !CommandConsole.cheatsEnabled)
                            {
                                console.ExecuteCommand("cheats true", false);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.LogError("Registration check failed: " + e);
                }
            }

            // Runs every frame outside the throttle, in its own try so that a failure here does
            // not block the console key handling below.
            try { Commands.Tick(); } catch (Exception e) { Log.LogError(e); }

            // Extra one-key console toggle. Shift + ` (vanilla) still works alongside it.
            try
            {
                KeyCode extra = ExtraConsoleKey.Value;
                if (extra != KeyCode.None && Input.GetKeyDown(extra) &&
                    CommandConsole.instance != null && CL_GameManager.gMan != null)
                {
                    // The method is found by name once and cached. If the lookup returns null, it
                    // is tried again on the next key press.
                    if (toggleConsole == null) toggleConsole = typeof(CommandConsole).GetMethod("ToggleConsole",
                            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (toggleConsole != null) toggleConsole.Invoke(CommandConsole.instance, null);
                }
            }
            catch (Exception e) { Log.LogWarning("Console toggle failed: " + e.Message); }
        }

        /// <summary>
        /// Cached reflection handle for the console's toggle method, shared by all instances.
        /// </summary>
        private static System.Reflection.MethodInfo toggleConsole;
    }
}
