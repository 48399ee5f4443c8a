/*
 * Drives a real RoleMenu through Host.Frame and captures the console, so each frame's printed GUI
 * lines, notices and logged errors can be asserted exactly. The constructor gives each test fresh
 * singletons and no saved config. Dispose destroys a still-live plugin, which turns its active
 * role off. Roles come from Role, whose apply callback records "id True" or "id False" in log, so
 * tests can check the order of activations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HostRoleSeries;
using UnityEngine;
using Xunit;

public class PluginTests : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly List<string> log = new List<string>();
    readonly HashSet<string> off = new HashSet<string>();
    GameObject plugin;
    RoleMenu menu;

    /// <summary>
    /// Host.Ready replaces the singletons for each test. SemiFunc's fields are static and carry
    /// over from earlier tests.
    /// </summary>
    public PluginTests() { if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true); Host.Ready(); Console.SetOut(output); }
    /// <summary>
    /// The implicit bool is false once a test has already destroyed the plugin, so the plugin is
    /// never destroyed twice.
    /// </summary>
    public void Dispose() { if (plugin) UnityEngine.Object.Destroy(plugin); }

    void Load() { plugin = new GameObject(); menu = plugin.AddComponent<RoleMenu>(); }
    /// <summary>
    /// The callback logs before it throws, so a failing apply still leaves its True entry in log.
    /// </summary>
    void Role(string id, int order, bool throws = false) =>
        RoleMenu.Register(id, id.ToUpper(), id + " text", order, () => !off.Contains(id), on => { log.Add(id + " " + on); if (on && throws) throw new Exception("boom"); });
    string Run(bool click) { output.GetStringBuilder().Clear(); Host.Frame(plugin, click); return output.ToString(); }
    /// <summary>
    /// The keys are held for this one frame only, because Host.Frame clears them.
    /// </summary>
    string Frame(params KeyCode[] keys) { Input.down.UnionWith(keys); return Run(false); }
    string Click(float x, float y) { Input.mousePosition = new Vector3(x, Screen.height - y); return Run(true); }
    const string ConfigPath = "BepInEx/config/" + RoleMenu.PluginId + ".cfg";
    static string Config => File.ReadAllText(ConfigPath);

    [Fact]
    public void Load_BindsTheDefaults_AndTheEditedFileIsReadAtTheNextStart()
    {
        Load();
        Assert.Contains("RoleMenuKey = F5\n", Config);
        Assert.Contains("SelectedRole = \n", Config);
        UnityEngine.Object.Destroy(plugin);
        // This shortcut parses to main key F5 with modifier LeftControl, and b becomes the saved
        // preference.
        File.WriteAllText(ConfigPath, "[Controls]\nRoleMenuKey = LeftControl + F5\n[Selection]\nSelectedRole = b\n");
        Load(); Role("a", 1); Role("b", 2);
        Frame();
        Assert.True(RoleMenu.IsSelected("b"));
        // F5 alone no longer opens the menu, because GetKey for LeftControl is false.
        Frame(KeyCode.F5);
        Assert.False(RoleMenu.InputBlocked);
        Assert.Contains("LeftControl + F5 / Esc: close", Frame(KeyCode.LeftControl, KeyCode.F5));
    }

    [Fact]
    public void Register_IsRefusedBeforeLoadAndForADuplicate_UnregisterTurnsTheActiveRoleOff()
    {
        Assert.Throws<InvalidOperationException>(() => Role("a", 1));
        Load(); Role("a", 1);
        Assert.Throws<ArgumentException>(() => Role("a", 2));
        Frame();
        RoleMenu.Unregister("a");
        // The first frame activated a. Unregistering turns it off at once, with no frame in
        // between.
        Assert.Equal(new[] { "a True", "a False" }, log);
    }

    [Fact]
    public void Selection_StartsWithTheLevelForTheHostOnly_AndEndsWhenTheLevelUnloads()
    {
        Load(); Role("a", 1);
        SemiFunc.masterClientOrSingleplayer = false;
        Frame();
        Assert.Empty(log);
        SemiFunc.masterClientOrSingleplayer = true;
        Frame();
        Assert.True(RoleMenu.IsSelected("a"));
        LevelGenerator.Instance.Generated = false;
        // IsSelected is already false without a frame.
        Assert.False(RoleMenu.IsSelected("a"));
        Frame();
        LevelGenerator.Instance.Generated = true;
        Frame();
        Assert.Equal(new[] { "a True", "a False", "a True" }, log);
    }

    [Fact]
    public void Menu_OpensOnlyWhenTheGameAllows_ClosesWithKeyEscapeAndX_AndHoldsTheGameWhileOpen()
    {
        Load(); Role("a", 1);
        ChatManager.instance.chatActive = true;
        Frame(KeyCode.F5);
        ChatManager.instance.chatActive = false; PlayerAvatar.instance.deadSet = true;
        Frame(KeyCode.F5);
        Assert.False(RoleMenu.InputBlocked);
        PlayerAvatar.instance.deadSet = false;
        int unlocks = SemiFunc.cursorUnlocks;
        // The opening frame prints the title, the X and NONE buttons, one row per role with its
        // state and its text, the apply button and the key help.
        Assert.Equal("HOST ROLES / SELECT YOUR ROLE\n[X]\n[NONE]\n[A   [ACTIVE]]\na text\n[APPLY SELECTED ROLE]\nArrows: select   Enter: apply   Backspace: none   F5 / Esc: close\n", Frame(KeyCode.F5));
        Assert.True(RoleMenu.InputBlocked);
        // cursorUnlocks is static, so it is compared as a change. The other two counters sit on
        // fresh instances.
        Assert.Equal(1, SemiFunc.cursorUnlocks - unlocks);
        Assert.Equal(1, CameraAim.Instance.aimStops);
        Assert.Equal(1, InputManager.instance.controlsDisabled);
        Frame(KeyCode.F5);
        Assert.False(RoleMenu.InputBlocked);
        Frame(KeyCode.F5); Frame(KeyCode.Escape);
        Assert.False(RoleMenu.InputBlocked);
        Frame(KeyCode.F5); Click(1330, 375);
        Assert.False(RoleMenu.InputBlocked);
    }

    [Fact]
    public void Choosing_ArrowsWrapAndEnter_BackspaceForNone_ClickAndApply_ShowTheNoticeAndSave()
    {
        Load(); Role("a", 1); Role("b", 2);
        // The first Frame() activates a. Return after the two arrow presses applies B, which shows
        // the highlight wrapped past the top of the list.
        Frame(); Frame(KeyCode.F5); Frame(KeyCode.UpArrow); Frame(KeyCode.LeftArrow);
        // Applying closes the menu, so this frame prints only the notice.
        Assert.Equal("Role: B\n", Frame(KeyCode.Return));
        Assert.Contains("SelectedRole = b\n", Config);
        Frame(KeyCode.F5);
        Assert.Equal("Role: NONE\n", Frame(KeyCode.Backspace));
        // Four more seconds hide the notice, so the next frame prints nothing.
        Time.unscaledTime += 4f;
        Assert.Equal("", Frame());
        // The first click picks the B row and the second presses apply. The next frame shows only
        // the notice, so the menu has closed.
        Frame(KeyCode.F5); Click(900, 560); Click(900, 690);
        Assert.Equal("Role: B\n", Frame());
        Assert.Equal(new[] { "a True", "a False", "b True", "b False", "b True" }, log);
    }

    [Fact]
    public void DisabledRole_ShowsCfgOff_IsRefusedWithItsNotice_AndAnActiveRoleThatTurnsOffIsDropped()
    {
        Load(); Role("a", 1); Role("b", 2); off.Add("b");
        Frame();
        Assert.Contains("[B   [CFG OFF]] (disabled)", Frame(KeyCode.F5));
        Frame(KeyCode.DownArrow); Frame(KeyCode.Return);
        // By the Escape frame, only the refusal notice is printed.
        Assert.Equal("This role is disabled in its config.\n", Frame(KeyCode.Escape));
        off.Add("a");
        // Because b is also off, a is turned off and nothing replaces it.
        Frame();
        Assert.Equal(new[] { "a True", "a False" }, log);
    }

    [Fact]
    public void ARoleWhoseApplyThrows_LeavesNoneActive_IsLogged_AndClosesTheMenu()
    {
        Load(); Role("a", 1); Role("b", 2, throws: true);
        Frame(); Frame(KeyCode.F5); Frame(KeyCode.DownArrow);
        // The plugin's logger prints the exception's full text after this prefix.
        Assert.Contains("Role selection failed: System.Exception: boom", Frame(KeyCode.Return));
        Assert.False(RoleMenu.InputBlocked);
        // b was turned on, threw, and was turned off again, leaving no role active.
        Assert.Equal(new[] { "a True", "a False", "b True", "b False" }, log);
    }

    [Fact]
    public void Unload_TurnsTheActiveRoleOff_AndFreesThePointer()
    {
        Load(); Role("a", 1);
        Frame(KeyCode.F5);
        // The private pointer texture exists once the menu has been opened.
        Texture2D pointer = (Texture2D)typeof(RoleMenu).GetField("pointer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
        UnityEngine.Object.Destroy(plugin);
        Assert.Equal(new[] { "a True", "a False" }, log);
        Assert.NotNull(pointer);
        // The reference is still set, but the implicit bool shows the texture was destroyed
        // together with the plugin.
        Assert.False((bool)pointer);
    }
}
