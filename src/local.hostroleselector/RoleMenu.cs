/*
 * Lets the host (master client or singleplayer) pick at most one role from those other plugins
 * register, through a key-toggled IMGUI menu, and remembers the choice in the SelectedRole config
 * entry. Other plugins reach the registry through the static Register, Unregister and IsSelected
 * members, which use the single instance set in Awake. Update runs the state each frame: it drops
 * to no role while the world is not ready, restores the saved choice once each time the world
 * becomes ready, handles keys, and turns a pending request into a RoleRegistry.Select call. OnGUI
 * only draws and may set pending, which the next Update applies.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BepUnityInput = BepInEx.UnityInput;

namespace HostRoleSeries
{
    [BepInPlugin(PluginId, "Host Role Selector", "1.0.0")]
    public sealed class RoleMenu : BaseUnityPlugin
    {
        public const string PluginId = "local.bei.hostroleselector";
        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points here; every static member
        /// depends on it.
        /// </summary>
        private static RoleMenu instance;
        private readonly RoleRegistry roles = new RoleRegistry();
        private readonly List<InputKey> allowedInputs = new List<InputKey>();
        private ConfigEntry<KeyboardShortcut> menuKey;
        private ConfigEntry<string> preferred;
        private string notice = "";
        private bool open;
        private bool initialized;
        /// <summary>
        /// Menu row index where 0 is the NONE row and n means entries[n - 1], so with 3 roles it
        /// ranges 0 to 3.
        /// </summary>
        private int highlighted;
        /// <summary>
        /// Role id requested by Enter, Backspace or the Apply button, or null when nothing is
        /// requested; OnGUI may set it and Update consumes it.
        /// </summary>
        private string pending;
        /// <summary>
        /// Unscaled time until which the notice banner stays visible, set 4 seconds ahead.
        /// </summary>
        private float noticeUntil;
        private GUIStyle title, text, small, button;
        private Texture2D pointer;

        private void Awake()
        {
            menuKey = Config.Bind("Controls", "RoleMenuKey", new KeyboardShortcut(KeyCode.F5), "Open the shared host-role menu. Arrows: select; Enter: apply; Escape: cancel.");
            preferred = Config.Bind("Selection", "SelectedRole", "", "Last selected role ID, or none. Empty selects the first installed enabled role on startup.");
            instance = this;
        }
        /// <summary>
        /// Throws until Awake has run, and the registry throws on a null, blank, "none" or
        /// duplicate id; available is polled every frame and apply(true/false) runs on activation
        /// and deactivation.
        /// </summary>
        public static void Register(string id, string name, string description, int order, Func<bool> available, Action<bool> apply)
        {
            if (!instance) throw new InvalidOperationException("Host Role Selector is not loaded.");
            instance.roles.Register(new RoleEntry(id, name, description, order, available, apply));
        }
        public static void Unregister(string id)
        {
            // Does nothing before Awake; removing the active role deactivates it first.
            if (instance) instance.roles.Remove(id);
        }
        public static bool IsSelected(string id)
        {
            // Returns false while the plugin is disabled or the world is not ready, even if
            // ActiveId still matches.
            return instance && instance.isActiveAndEnabled && WorldReady() && instance.roles.ActiveId == id;
        }
        public static bool InputBlocked => instance && instance.open;
        /// <summary>
        /// Fields are looked up once by reflection and may be null; a null deadSet or spawned keeps
        /// the menu closed, while a null chat or menu-state field just skips that check.
        /// </summary>
        private static readonly FieldInfo dead = typeof(PlayerAvatar).GetField("deadSet", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static readonly FieldInfo spawned = typeof(PlayerAvatar).GetField("spawned", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static readonly FieldInfo chat = typeof(ChatManager).GetField("chatActive", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static readonly FieldInfo menuState = typeof(MenuManager).GetField("currentMenuState", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        /// <summary>
        /// True only for the host, outside menu levels, after the level is generated.
        /// </summary>
        private static bool WorldReady() =>
            GameManager.instance && RunManager.instance && SemiFunc.IsMasterClientOrSingleplayer() && !SemiFunc.MenuLevel() &&
            LevelGenerator.Instance != null && LevelGenerator.Instance.Generated;
        /// <summary>
        /// Adds the local avatar being spawned and alive, the game being in its Main state, chat
        /// being inactive and the menu state not being 0.
        /// </summary>
        private static bool MenuReady()
        {
            PlayerAvatar avatar = PlayerAvatar.instance;
            return WorldReady() && avatar && dead != null && spawned != null && (bool)spawned.GetValue(avatar) && !(bool)dead.GetValue(avatar) &&
                GameDirector.instance && GameDirector.instance.currentState == GameDirector.gameState.Main &&
                !(ChatManager.instance && chat != null && (bool)chat.GetValue(ChatManager.instance)) &&
                !(MenuManager.instance && menuState != null && (int)menuState.GetValue(MenuManager.instance) == 0);
        }
        private bool MenuPressed()
        {
            KeyboardShortcut shortcut = menuKey.Value;
            // The main key must go down this frame and every modifier must be held; KeyCode.None
            // disables the shortcut.
            if (shortcut.MainKey == KeyCode.None || !BepUnityInput.Current.GetKeyDown(shortcut.MainKey)) return false;
            foreach (KeyCode modifier in shortcut.Modifiers) if (!BepUnityInput.Current.GetKey(modifier)) return false;
            return true;
        }
        private void Update()
        {
            try
            {
                // Leaving the world deactivates the role and clears initialized so the saved
                // choice is applied again next time.
                if (!WorldReady()) { open = false; pending = null; roles.Select(RoleRegistry.None); initialized = false; return; }
                // A failed Select here is ignored and leaves no role active.
                if (!initialized) { roles.Select(roles.Initial(preferred.Value)); initialized = true; }
                // Drops the active role once its available callback returns false.
                roles.Validate();
                // Only the menu closes here; the active role stays.
                if (!MenuReady()) { open = false; pending = null; return; }
                RoleEntry[] entries = roles.Entries;
                if (MenuPressed())
                {
                    open = !open;
                    pending = null;
                    // FindIndex returns -1 when no role is active, so the highlight lands on row
                    // 0, NONE.
                    highlighted = Array.FindIndex(entries, e => e.Id == roles.ActiveId) + 1;
                }
                if (!open) return;
                if (BepUnityInput.Current.GetKeyDown(KeyCode.Escape)) { open = false; pending = null; return; }
                // These overrides last 0.1 seconds, so they are renewed every frame while open and
                // lapse on their own after closing; allowedInputs is never filled here.
                if (CursorManager.instance) SemiFunc.CursorUnlock(0.1f);
                if (CameraAim.Instance) CameraAim.Instance.OverrideAimStop();
                if (InputManager.instance) InputManager.instance.DisableControlsExcept(0.1f, allowedInputs);
                int options = entries.Length + 1;
                highlighted = Mathf.Clamp(highlighted, 0, options - 1);
                // Wraps around: with 2 roles options is 3, and Up from row 0 gives (0 + 3 - 1) % 3
                // = 2, the last role.
                if (BepUnityInput.Current.GetKeyDown(KeyCode.LeftArrow) || BepUnityInput.Current.GetKeyDown(KeyCode.UpArrow)) highlighted = (highlighted + options - 1) % options;
                if (BepUnityInput.Current.GetKeyDown(KeyCode.RightArrow) || BepUnityInput.Current.GetKeyDown(KeyCode.DownArrow)) highlighted = (highlighted + 1) % options;
                if (BepUnityInput.Current.GetKeyDown(KeyCode.Backspace)) pending = RoleRegistry.None;
                // Assigned after Backspace, so Enter wins when both are pressed in one frame.
                if (BepUnityInput.Current.GetKeyDown(KeyCode.Return)) pending = highlighted == 0 ? RoleRegistry.None : entries[highlighted - 1].Id;
                if (pending == null) return;
                string requested = pending;
                // Cleared before Select so a throwing apply callback is not retried every frame.
                pending = null;
                // Select fails for an unavailable or unregistered id; the menu stays open and
                // shows the notice.
                if (!roles.Select(requested)) { notice = "This role is disabled in its config."; noticeUntil = Time.unscaledTime + 4f; return; }
                // Saved only on success; when SaveOnConfigSet is on, setting Value already writes
                // the file.
                preferred.Value = requested;
                if (!Config.SaveOnConfigSet) Config.Save();
                notice = "Role: " + (requested == RoleRegistry.None ? "NONE" : Array.Find(entries, e => e.Id == requested).Name);
                noticeUntil = Time.unscaledTime + 4f;
                open = false;
            }
            catch (Exception error) { open = false; pending = null; Logger.LogError("Role selection failed: " + error); }
        }
        /// <summary>
        /// Tints the white texture by the given color, then restores GUI.color for later controls.
        /// </summary>
        private static void Fill(Rect rect, Color color)
        {
            Color old = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = old;
        }
        private void OnGUI()
        {
            if (!MenuReady()) return;
            // Styles are built lazily on the first OnGUI because GUI.skin is only usable inside
            // OnGUI.
            if (text == null)
            {
                text = new GUIStyle(GUI.skin.label) { fontSize = 19, wordWrap = true, richText = false };
                text.normal.textColor = Color.white;
                title = new GUIStyle(text) { fontSize = 26, fontStyle = FontStyle.Bold };
                small = new GUIStyle(text) { fontSize = 15 };
                button = new GUIStyle(GUI.skin.button) { fontSize = 20, alignment = TextAnchor.MiddleLeft, padding = new RectOffset(18, 12, 8, 8) };
            }
            if (!open)
            {
                // The notice banner shows only while the menu is closed.
                if (Time.unscaledTime < noticeUntil)
                {
                    Fill(new Rect(22f, 22f, 460f, 55f), new Color(.08f, .1f, .14f, .95f));
                    GUI.Label(new Rect(34f, 33f, 438f, 35f), notice, text);
                }
                return;
            }
            // Matrix, color and enabled state are restored in finally so scaling and disabled
            // buttons do not leak into other IMGUI code.
            Matrix4x4 oldMatrix = GUI.matrix;
            Color old = GUI.color;
            bool oldEnabled = GUI.enabled;
            try
            {
                RoleEntry[] entries = roles.Entries;
                // Clamped again because entries can change between Update and OnGUI.
                highlighted = Mathf.Clamp(highlighted, 0, entries.Length);
                // 230 units cover header, details, apply button and help line, plus 62 per row;
                // with 2 roles that is 230 + 3 * 62 = 416.
                float height = 230f + 62 * (entries.Length + 1);
                // Fits the 760-wide panel with margins into the screen, capped at 1.1; at 1280x720
                // with height 416 it is min(1.1, 1.56, 1.51) = 1.1.
                float scale = Mathf.Min(1.1f, Mathf.Min(Screen.width / 820f, Screen.height / (height + 60f)));
                GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
                // Positions are in scaled units, so the screen size is divided by scale to centre
                // the panel.
                float x = Screen.width / scale / 2f - 380f, y = Screen.height / scale / 2f - height / 2f;
                Fill(new Rect(x, y, 760f, height), new Color(.1f, .12f, .16f, .98f));
                Fill(new Rect(x, y, 760f, 58f), new Color(.12f, .32f, .55f));
                GUI.Label(new Rect(x + 22f, y + 14f, 660f, 40f), "HOST ROLES / SELECT YOUR ROLE", title);
                if (GUI.Button(new Rect(x + 702f, y + 12f, 40f, 34f), "X")) { open = false; pending = null; }
                for (int index = 0; index <= entries.Length; index++)
                {
                    string id = index == 0 ? RoleRegistry.None : entries[index - 1].Id;
                    string label = index == 0 ? "NONE" : entries[index - 1].Name;
                    // The NONE row is always clickable.
                    bool available = index == 0 || entries[index - 1].IsAvailable;
                    Rect rect = new Rect(x + 22f, y + 76f + index * 62f, 716f, 52f);
                    if (highlighted == index) Fill(new Rect(rect.x - 4f, rect.y - 3f, rect.width + 8f, rect.height + 6f), new Color(.23f, .57f, .95f));
                    GUI.enabled = oldEnabled && available;
                    // Clicking a row only highlights it; applying needs Enter or the Apply button.
                    if (GUI.Button(rect, label + (id == roles.ActiveId ? "   [ACTIVE]" : "") + (available ? "" : "   [CFG OFF]"), button)) highlighted = index;
                }
                GUI.enabled = oldEnabled;
                float detailsY = y + 76f + (entries.Length + 1) * 62f;
                string details = highlighted == 0 ? "No host-role abilities. Stored resources are kept." : entries[Mathf.Clamp(highlighted - 1, 0, entries.Length - 1)].Description;
                GUI.Label(new Rect(x + 24f, detailsY + 4f, 712f, 52f), details, small);
                GUI.enabled = oldEnabled && (highlighted == 0 || entries[highlighted - 1].IsAvailable);
                // Sets pending only; the next Update performs the selection.
                if (GUI.Button(new Rect(x + 22f, detailsY + 62f, 716f, 43f), "APPLY SELECTED ROLE", button)) pending = highlighted == 0 ? RoleRegistry.None : entries[highlighted - 1].Id;
                GUI.enabled = oldEnabled;
                GUI.Label(new Rect(x + 24f, detailsY + 117f, 714f, 25f), "Arrows: select   Enter: apply   Backspace: none   " + menuKey.Value + " / Esc: close", small);
            }
            finally { GUI.matrix = oldMatrix; GUI.color = old; GUI.enabled = oldEnabled; }
            // Drawn after the matrix is restored so the pointer sits at true screen pixels, once
            // per Repaint event.
            if (open && Event.current.type == EventType.Repaint) DrawPointer();
        }
        private void DrawPointer()
        {
            if (!pointer)
            {
                pointer = new Texture2D(20, 28, TextureFormat.RGBA32, false);
                Color[] pixels = new Color[20 * 28];
                for (int y = 0; y < 28; y++)
                    for (int x = 0; x < 20; x++)
                        pixels[(27 - y) * 20 + x] = x <= y * .6f
                            ? (x > 1 && x < y * .6f - 2f ? Color.white : Color.black)
                            : Color.clear;
                pointer.SetPixels(pixels);
                pointer.Apply();
            }
            Vector3 mouse = Input.mousePosition;
            // Input.mousePosition counts y from the bottom, GUI from the top, hence Screen.height
            // - mouse.y.
            GUI.DrawTexture(new Rect(mouse.x, Screen.height - mouse.y, 20f, 28f), pointer);
        }
        private void OnDisable() { open = false; pending = null; roles.Select(RoleRegistry.None); initialized = false; }
        /// <summary>
        /// The finally block still destroys the texture and clears instance if apply(false) throws.
        /// </summary>
        private void OnDestroy() { try { roles.Select(RoleRegistry.None); } finally { if (pointer) Destroy(pointer); if (instance == this) instance = null; } }
    }
}
