/*
 * Shows an IMGUI window in which the player filters registry entries by category tab and search
 * text, then spawns them by sending text commands to the console. Awake stores the instance in a
 * static field so the static Toggle can reach it. Update handles the hotkey and Escape, and closes
 * the window when no player exists. While the window is open, LateUpdate keeps the cursor free and
 * player input locked. OnGUI resets the shared GUI state, builds the styles once, fits the window
 * to the screen and calls DrawPanel. DrawPanel caches the filtered results and rebuilds them only
 * when the search text, the tab or the registry count changes; setting lastSearch to null forces a
 * rebuild. Row clicks and footer buttons all go through Run to CommandConsole.ExecuteCommand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OmniConsole
{
    /// <summary>
    /// Spawn menu drawn with raw IMGUI.
    /// </summary>
    public class SpawnMenu : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened component wins; Toggle does nothing until
        /// one exists.
        /// </summary>
        private static SpawnMenu inst;

        /// <summary>
        /// Position and default size. The 780 by 620 size is also the maximum, because OnGUI
        /// shrinks the window to the screen every frame.
        /// </summary>
        private Rect win = new Rect(80, 60, 780, 620);
        private bool open;
        private string search = "";
        /// <summary>
        /// Search text from the last refilter. Null never equals the current text, so assigning
        /// null forces the next DrawPanel to rebuild the results.
        /// </summary>
        private string lastSearch;
        private int tab;
        private static readonly string[] tabs = { "All", "Denizens", "Items", "Props", "Entities", "Objects" };
        /// <summary>
        /// Parallel to tabs by index, so both arrays must keep the same length and order; null, for
        /// "All", means no category filter.
        /// </summary>
        private static readonly Category?[] tabCats = { null, Category.Denizen, Category.Item, Category.Prop, Category.Entity, Category.Object };
        /// <summary>
        /// Starts at -1 so the first drawn frame always refilters.
        /// </summary>
        private int lastTab = -1;
        /// <summary>
        /// Raw text from the count field; it is parsed only when a row is clicked.
        /// </summary>
        private string countText = "1";
        private bool giveItems = true;
        private Vector2 scroll;
        private List<SpawnEntry> results = new List<SpawnEntry>();
        // Registry contents can change while the menu is up, so the listing re-runs then.
        private int lastRegistryCount = -1;

        private bool stylesReady;
        /// <summary>
        /// Flat-colour textures and styles, created lazily by InitStyles on the first OnGUI while
        /// open.
        /// </summary>
        private Texture2D tPanel, tHeader, tBorder, tButton, tButtonHover, tButtonActive, tField, tAccent, tWarn, tRowAlt;
        private GUIStyle sTitle, sLabel, sSubtle, sRow, sRowSource, sButton, sTab, sTabOn, sField, sToggle, sWarn, sScrollbar, sThumb;

        // Light palette.
        private static readonly Color cPanel = new Color(0.97f, 0.97f, 0.96f);
        private static readonly Color cHeader = new Color(0.86f, 0.87f, 0.89f);
        private static readonly Color cBorder = new Color(0.62f, 0.64f, 0.68f);
        private static readonly Color cButton = new Color(1f, 1f, 1f);
        private static readonly Color cButtonHover = new Color(0.90f, 0.94f, 1f);
        private static readonly Color cButtonActive = new Color(0.78f, 0.86f, 0.98f);
        private static readonly Color cField = new Color(1f, 1f, 1f);
        private static readonly Color cText = new Color(0.10f, 0.10f, 0.12f);
        private static readonly Color cSubtle = new Color(0.42f, 0.43f, 0.46f);
        private static readonly Color cAccent = new Color(0.16f, 0.42f, 0.85f);
        private static readonly Color cWarnBg = new Color(1f, 0.95f, 0.80f);
        private static readonly Color cWarnText = new Color(0.50f, 0.32f, 0f);

        /// <summary>
        /// The static handle used by Toggle.
        /// </summary>
        private void Awake() { inst = this; }

        public static void Toggle()
        {
            // Flips the current state; opening can still be refused inside SetOpen.
            if (inst != null) inst.SetOpen(!inst.open);
        }

        private void SetOpen(bool o)
        {
            // Opening without a player is refused with a console message, and the open flag stays
            // unchanged.
            if (o && ENT_Player.GetPlayer() == null)
            {
                CommandConsole.Log("Start a run first - the spawn menu needs a player.");
                return;
            }
            open = o;
            if (open)
            {
                // The registry is built before the first draw. Clearing lastSearch makes a
                // reopened window refilter instead of showing stale results.
                Registry.EnsureBuilt();
                lastSearch = null;
            }
            else if (CL_GameManager.gMan != null && !CommandConsole.IsConsoleVisible())
            {
                // Hand cursor ownership back to the game.
                CL_GameManager.gMan.lockPlayerInput = false;
                // The cursor is locked again only during live, unpaused play, so death or pause
                // screens keep a usable cursor.
                if (!CL_GameManager.isDead() && !CL_GameManager.gMan.isPaused)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
            }
        }

        private void Update()
        {
            // The hotkey is ignored while the console is visible, so typing that key into the
            // console does not toggle the menu.
            if (Input.GetKeyDown(Plugin.SpawnMenuKey.Value) && !CommandConsole.IsConsoleVisible())
                SetOpen(!open);

            if (open && Input.GetKeyDown(KeyCode.Escape))
                SetOpen(false);

            // Closes the menu in any frame where the player lookup returns null, even though the
            // menu was opened with a player.
            if (open && ENT_Player.GetPlayer() == null)
                SetOpen(false);
        }

        private void LateUpdate()
        {
            if (!open) return;

            // The game re-locks the cursor on its own; claim it back every
            // frame the menu is up.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // Locking player input stops the game from reacting to mouse movement while the menu
            // is in use.
            if (CL_GameManager.gMan != null)
                CL_GameManager.gMan.lockPlayerInput = true;
        }

        // ------------------------------------------------------------------
        // Drawing
        // ------------------------------------------------------------------

        private static Texture2D Tex(Color c)
        {
            // A 1x1 texture; DrawTexture with StretchToFill stretches it into a solid block of any
            // size. HideAndDontSave keeps it out of the scene and stops scene unloads from
            // destroying it.
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.SetPixel(0, 0, c);
            t.Apply();
            t.hideFlags = HideFlags.HideAndDontSave;
            return t;
        }

        /// <summary>
        /// Starts from a blank GUIStyle instead of the skin, so every state's text colour is set
        /// here. Hover and active backgrounds stay null unless a caller assigns them, so those
        /// states keep the normal look.
        /// </summary>
        private static GUIStyle Plain(Texture2D bg, Color text, int size, TextAnchor anchor)
        {
            return new GUIStyle
            {
                normal = { background = bg, textColor = text },
                hover = { textColor = text },
                active = { textColor = text },
                focused = { textColor = text },
                onNormal = { textColor = text },
                fontSize = size,
                alignment = anchor,
                richText = true,
                clipping = TextClipping.Clip,
                padding = new RectOffset(8, 8, 4, 4),
            };
        }

        private void InitStyles()
        {
            // Checks the panel texture as well as the flag, so styles are rebuilt if the textures
            // have been destroyed.
            if (stylesReady && tPanel != null) return;

            tPanel = Tex(cPanel);
            tHeader = Tex(cHeader);
            tBorder = Tex(cBorder);
            tButton = Tex(cButton);
            tButtonHover = Tex(cButtonHover);
            tButtonActive = Tex(cButtonActive);
            tField = Tex(cField);
            tAccent = Tex(cAccent);
            tWarn = Tex(cWarnBg);
            // Row stripe colour, slightly darker than the panel, used on odd rows.
            tRowAlt = Tex(new Color(0.93f, 0.94f, 0.95f, 1f));

            // Reuse the current skin's font.
            Font gameFont = GUI.skin != null ? GUI.skin.font : null;

            // A null background means labels draw only text over whatever is beneath them.
            sTitle = Plain(null, cText, 15, TextAnchor.MiddleLeft);
            sTitle.fontStyle = FontStyle.Bold;
            sLabel = Plain(null, cText, 13, TextAnchor.MiddleLeft);
            sSubtle = Plain(null, cSubtle, 12, TextAnchor.MiddleLeft);

            sButton = Plain(tButton, cText, 13, TextAnchor.MiddleCenter);
            sButton.hover.background = tButtonHover;
            sButton.active.background = tButtonActive;
            sButton.border = new RectOffset(1, 1, 1, 1);

            sRow = Plain(tButton, cText, 14, TextAnchor.MiddleLeft);
            sRow.hover.background = tButtonHover;
            sRow.active.background = tButtonActive;
            sRow.padding = new RectOffset(10, 10, 2, 2);

            sRowSource = Plain(null, cSubtle, 11, TextAnchor.MiddleRight);
            sRowSource.padding = new RectOffset(0, 12, 0, 0);

            sTab = Plain(tHeader, cText, 13, TextAnchor.MiddleCenter);
            sTab.hover.background = tButtonHover;
            sTab.active.background = tButtonActive;
            sTabOn = Plain(tAccent, Color.white, 13, TextAnchor.MiddleCenter);
            sTabOn.fontStyle = FontStyle.Bold;
            sTabOn.hover.textColor = Color.white;
            sTabOn.active.textColor = Color.white;

            sField = Plain(tField, cText, 14, TextAnchor.MiddleLeft);
            sField.focused.background = tField;
            sField.hover.background = tField;

            sToggle = Plain(tButton, cText, 12, TextAnchor.MiddleCenter);
            sToggle.hover.background = tButtonHover;
            sToggle.active.background = tButtonActive;

            sWarn = Plain(tWarn, cWarnText, 13, TextAnchor.MiddleLeft);
            sWarn.wordWrap = true;

            // Scrollbar styles are sized by fixedWidth and carry no text, so font size 0 and zero
            // padding are enough.
            sScrollbar = Plain(tHeader, cText, 0, TextAnchor.MiddleCenter);
            sScrollbar.fixedWidth = 12;
            sScrollbar.padding = new RectOffset(0, 0, 0, 0);
            sThumb = Plain(tBorder, cText, 0, TextAnchor.MiddleCenter);
            sThumb.fixedWidth = 12;
            sThumb.padding = new RectOffset(0, 0, 0, 0);

            // Scrollbar and thumb are left out of this loop because they draw no text.
            if (gameFont != null)
                foreach (var s in new[] { sTitle, sLabel, sSubtle, sButton, sRow, sRowSource, sTab, sTabOn, sField, sToggle, sWarn })
                    s.font = gameFont;

            stylesReady = true;
        }

        private static void Box(Rect r, Texture2D t)
        {
            // The last argument turns off alpha blending, so the textures draw fully opaque.
            GUI.DrawTexture(r, t, ScaleMode.StretchToFill, false);
        }

        /// <summary>
        /// Draws four 1-pixel strips along the inside edges of the rectangle, so the border never
        /// spills outside it.
        /// </summary>
        private static void Outline(Rect r, Texture2D t)
        {
            Box(new Rect(r.x, r.y, r.width, 1), t);
            Box(new Rect(r.x, r.yMax - 1, r.width, 1), t);
            Box(new Rect(r.x, r.y, 1, r.height), t);
            Box(new Rect(r.xMax - 1, r.y, 1, r.height), t);
        }

        private bool Button(Rect r, string text, GUIStyle style)
        {
            // The outline is drawn after the button so the border sits on top of the button
            // background.
            bool b = GUI.Button(r, text, style);
            Outline(r, tBorder);
            return b;
        }

        private void OnGUI()
        {
            // Nothing is drawn or consumed while closed, so the game keeps all mouse events.
            if (!open) return;

            // Reset the shared GUI state rather than assume whoever ran last
            // cleaned up.
            GUI.color = Color.white;
            GUI.backgroundColor = Color.white;
            GUI.contentColor = Color.white;
            GUI.enabled = true;
            GUI.matrix = Matrix4x4.identity;
            // In IMGUI, lower depth draws on top, so -1000 places the window above other OnGUI
            // code.
            GUI.depth = -1000;

            InitStyles();
            // Keeps a 10-pixel margin on each side. On a 1280x720 screen the size stays 780x620, x
            // is clamped to 0..500 and y to 0..100. Max(0, …) keeps the clamp range valid when the
            // window fills the whole screen.
            win.width = Mathf.Min(780, Screen.width - 20);
            win.height = Mathf.Min(620, Screen.height - 20);
            win.x = Mathf.Clamp(win.x, 0, Mathf.Max(0, Screen.width - win.width));
            win.y = Mathf.Clamp(win.y, 0, Mathf.Max(0, Screen.height - win.height));

            DrawPanel();
        }

        private void DrawPanel()
        {
            // The registry count can change while the window is open, and a new count forces a
            // refilter.
            if (Registry.All.Count != lastRegistryCount)
            {
                lastRegistryCount = Registry.All.Count;
                lastSearch = null;
            }

            Box(win, tPanel);
            Outline(win, tBorder);

            // pad is the absolute left edge of the content, inner is the usable width, and y is a
            // cursor that moves down as each section is drawn.
            float pad = win.x + 12, inner = win.width - 24, y = win.y;

            // Title bar (also the drag handle).
            Box(new Rect(win.x, win.y, win.width, 34), tHeader);
            Box(new Rect(win.x, win.y + 34, win.width, 1), tBorder);
            GUI.Label(new Rect(pad, y, inner - 90, 34), "OmniConsole  ·  Spawn Everything", sTitle);
            // Returns right away after closing, so nothing else is drawn or handled this frame.
            if (Button(new Rect(win.xMax - 84, y + 5, 72, 24), "Close", sButton)) { SetOpen(false); return; }
            // The drag handle stops 90 pixels short of the right edge, so presses on the Close
            // button never start a drag.
            HandleDrag(new Rect(win.x, win.y, win.width - 90, 34));
            y += 44;

            // Tabs.
            float tw = inner / tabs.Length;
            for (int i = 0; i < tabs.Length; i++)
            {
                var r = new Rect(pad + i * tw, y, tw - 4, 28);
                if (GUI.Button(r, tabs[i], i == tab ? sTabOn : sTab)) tab = i;
                // The selected tab gets no outline, so its accent fill stands out.
                if (i != tab) Outline(r, tBorder);
            }
            y += 36;

            // Search row.
            GUI.Label(new Rect(pad, y, 56, 26), "Search", sLabel);
            // The search field takes whatever width is left after its label and the 260 pixels
            // kept for the count field and the toggle.
            var sr = new Rect(pad + 58, y, inner - 58 - 260, 26);
            GUI.SetNextControlName("omni_search");
            search = GUI.TextField(sr, search ?? "", sField);
            Outline(sr, tBorder);
            GUI.Label(new Rect(sr.xMax + 10, y, 46, 26), "Count", sLabel);
            var cr = new Rect(sr.xMax + 58, y, 44, 26);
            countText = GUI.TextField(cr, countText ?? "1", sField);
            Outline(cr, tBorder);
            // The toggle fills the rest of the row: inner minus its offset from pad.
            var tr = new Rect(cr.xMax + 10, y, inner - (cr.xMax + 10 - pad), 26);
            if (Button(tr, giveItems ? "Items: give to inventory" : "Items: drop in world", sToggle))
                giveItems = !giveItems;
            y += 34;

            // Refilter on change.
            if (search != lastSearch || tab != lastTab)
            {
                lastSearch = search;
                lastTab = tab;
                results = Registry.Search(search, tabCats[tab]);
                scroll = Vector2.zero;
            }

            // The notice and its button appear only while cheats are off. The button sends "cheats
            // true" through Run.
            if (!CommandConsole.cheatsEnabled)
            {
                var wr = new Rect(pad, y, inner - 130, 40);
                GUI.Label(wr, "Cheats are off, so spawning won't work yet. Enabling cheats turns off stat saving for this run (vanilla rule).", sWarn);
                if (Button(new Rect(wr.xMax + 8, y + 4, 122, 32), "Enable cheats", sButton)) Run("cheats true");
                y += 48;
            }

            GUI.Label(new Rect(pad, y, inner, 22),
                "<b>" + results.Count + "</b> results     " + Registry.Summary(), sSubtle);
            y += 26;

            // Results list.
            float footerH = 44;
            // The list fills the space down to the footer: 44 pixels of footer plus an 8-pixel
            // gap.
            var box = new Rect(pad, y, inner, win.yMax - footerH - 8 - y);
            Box(box, tField);
            Outline(box, tBorder);

            var viewport = new Rect(box.x + 1, box.y + 1, box.width - 2, box.height - 2);
            // Rows are 28 pixels tall. The content is at least as tall as the viewport and 16
            // pixels narrower, leaving room for the vertical scrollbar.
            var content = new Rect(0, 0, viewport.width - 16, Mathf.Max(viewport.height, results.Count * 28));
            // GUIStyle.none hides the horizontal bar, and the true flag always shows the vertical
            // one.
            scroll = GUI.BeginScrollView(viewport, scroll, content, false, true, GUIStyle.none, sScrollbar);

            // Only visible rows are drawn. With scroll.y 300 and a 400-pixel viewport, first = 10
            // and last = min(count, 10 + 14 + 2) = 26. The extra 2 rows cover partly visible rows
            // at the top and bottom.
            int first = Mathf.Max(0, (int)(scroll.y / 28));
            int last = Mathf.Min(results.Count, first + (int)(viewport.height / 28) + 2);
            for (int i = first; i < last; i++)
            {
                SpawnEntry e = results[i];
                var row = new Rect(0, i * 28, content.width, 28);
                if (i % 2 == 1) Box(row, tRowAlt);

                // Rich-text colour tag per category; Object and any other category fall back to
                // dark grey.
                string col = e.category == Category.Denizen ? "#b3261e"
                           : e.category == Category.Item ? "#1e7a34"
                           : e.category == Category.Prop ? "#1d5fbf"
                           : e.category == Category.Entity ? "#a45a00" : "#333333";

                // GUIStyle is a class, so this changes sRow itself. Setting the background on
                // every row keeps the stripes correct no matter which row was drawn last.
                var style = sRow;
                style.normal.background = i % 2 == 1 ? tRowAlt : tButton;

                if (GUI.Button(row, "<color=" + col + ">" + e.key + "</color>", style)) OnClick(e);
                // Drawn over the button's own rectangle, right-aligned, to show category and
                // source. Embedded entries get the word "level" before the source.
                GUI.Label(row, e.category + (e.embedded ? "  ·  level " : "  ·  ") + e.source, sRowSource);
            }
            GUI.EndScrollView();

            // Footer actions.
            float fy = win.yMax - footerH;
            Box(new Rect(win.x, fy - 4, win.width, 1), tBorder);

            string[] foot = { "Undo", "Clear my spawns", "Kill all denizens", "Freeze / unfreeze AI", "Rescan" };
            // Five buttons and four 6-pixel gaps: subtracting 24 before dividing makes them fill
            // exactly the inner width.
            float bw = (inner - 24) / foot.Length;
            for (int i = 0; i < foot.Length; i++)
            {
                var r = new Rect(pad + i * (bw + 6), fy + 4, bw, 30);
                if (!Button(r, foot[i], sButton)) continue;
                switch (i)
                {
                    case 0: Run("undo"); break;
                    case 1: Run("clearspawned"); break;
                    case 2: Run("killall"); break;
                    case 3: Run("freezedenizens"); break;
                    // Rescan also clears lastSearch so the list is rebuilt against the rescanned
                    // registry.
                    case 4: Run("rescan"); lastSearch = null; break;
                }
            }

            // Swallow wheel/clicks so the world doesn't react underneath.
            var ev = Event.current;
            // Mouse presses and wheel events inside the window are used up here. A wheel event
            // over the list scrolls it by 20 pixels per delta unit, clamped to 0..(content height
            // − viewport height).
            if (ev != null && (ev.type == EventType.MouseDown || ev.type == EventType.ScrollWheel)
                && win.Contains(ev.mousePosition))
            {
                if (ev.type == EventType.ScrollWheel && box.Contains(ev.mousePosition))
                    scroll.y = Mathf.Clamp(scroll.y + ev.delta.y * 20, 0, Mathf.Max(0, content.height - viewport.height));
                ev.Use();
            }
        }

        /// <summary>
        /// Kept across events, because pressing, dragging and releasing arrive as separate OnGUI
        /// calls.
        /// </summary>
        private bool dragging;
        private Vector2 dragOffset;

        private void HandleDrag(Rect handle)
        {
            var ev = Event.current;
            if (ev == null) return;

            // A left press in the handle starts a drag and saves the cursor's offset from the
            // window corner, so the window moves without jumping.
            if (ev.type == EventType.MouseDown && ev.button == 0 && handle.Contains(ev.mousePosition))
            {
                dragging = true;
                dragOffset = ev.mousePosition - new Vector2(win.x, win.y);
                ev.Use();
            }
            else if (dragging && ev.type == EventType.MouseDrag)
            {
                win.x = ev.mousePosition.x - dragOffset.x;
                win.y = ev.mousePosition.y - dragOffset.y;
                ev.Use();
            }
            else if (ev.type == EventType.MouseUp) dragging = false;
        }

        private void Run(string cmd)
        {
            // A command is quietly dropped while the console instance is null.
            if (CommandConsole.instance == null) return;
            CommandConsole.instance.ExecuteCommand(cmd, true);
        }

        private void OnClick(SpawnEntry e)
        {
            // A count that is not a number, or is below 1, becomes 1; e.g. "abc", "0" and "-3" all
            // give 1.
            if (!int.TryParse(countText, out int n) || n < 1) n = 1;
            // Builds the argument as the quoted key followed by the count, e.g. key Box with count
            // 3 gives "Box" 3.
            string arg = "\"" + e.key + "\" " + n;

            // Items go to "give" or "dropitem", depending on the toggle. Every other category goes
            // to "spawn".
            if (e.category == Category.Item && giveItems) Run("give " + arg);
            else if (e.category == Category.Item) Run("dropitem " + arg);
            else Run("spawn " + arg);
        }
    }
}
