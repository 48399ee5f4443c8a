/*
 * Runs the role menu without a game: it sets up an in-level host state, adds a RoleMenu to a
 * second object, and then turns each line from standard input into one command followed by one
 * frame. The commands share the ids list and the off set with the registered roles. After each
 * frame it prints the first registered id that RoleMenu reports as selected, and whether input is
 * blocked.
 */
using System;
using System.Collections.Generic;
using HostRoleSeries;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Places fresh singletons on one object and sets flags for a spawned player in a generated
    /// level, with this side as host. PluginTests calls it again for each test.
    /// </summary>
    public static void Ready()
    {
        GameObject world = new GameObject();
        GameManager.instance = world.AddComponent<GameManager>();
        RunManager.instance = world.AddComponent<RunManager>();
        CursorManager.instance = world.AddComponent<CursorManager>();
        CameraAim.Instance = world.AddComponent<CameraAim>();
        InputManager.instance = world.AddComponent<InputManager>();
        ChatManager.instance = world.AddComponent<ChatManager>();
        MenuManager.instance = world.AddComponent<MenuManager>();
        MenuManager.instance.currentMenuState = 1;
        GameDirector.instance = world.AddComponent<GameDirector>();
        GameDirector.instance.currentState = GameDirector.gameState.Main;
        PlayerAvatar.instance = world.AddComponent<PlayerAvatar>();
        PlayerAvatar.instance.spawned = true;
        LevelGenerator.Instance = world.AddComponent<LevelGenerator>();
        LevelGenerator.Instance.Generated = true;
        SemiFunc.masterClientOrSingleplayer = true;
    }
    /// <summary>
    /// Runs Update first. A MouseDown OnGUI pass runs only when clicking, so buttons can report the
    /// press. A Repaint pass then prints the GUI text.
    /// </summary>
    public static void Frame(GameObject plugin, bool click)
    {
        plugin.SendMessage("Update");
        if (click) { Event.current.type = EventType.MouseDown; plugin.SendMessage("OnGUI"); }
        Event.current.type = EventType.Repaint;
        plugin.SendMessage("OnGUI");
        // Keys stay down for one frame only, and each frame moves unscaled time on by 0.1 s.
        Input.down.Clear();
        Time.unscaledTime += 0.1f;
    }
    public static void Main()
    {
        Ready();
        GameObject plugin = new GameObject();
        plugin.AddComponent<RoleMenu>();
        List<string> ids = new List<string>();
        HashSet<string> off = new HashSet<string>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool click = false;
            // A missing word, an unparsable number or key, or a refused registration only prints
            // its message; the frame still runs.
            try
            {
                switch (words.Length == 0 ? "" : words[0])
                {
                    case "register":
                        string id = words[1];
                        // The order is one more than the ids still listed. For example, after
                        // registering a and b and unregistering a, the next role also gets order
                        // 2. Each closure captures its own id.
                        RoleMenu.Register(id, words[2], string.Join(" ", words, 3, words.Length - 3), ids.Count + 1, () => !off.Contains(id), on => Console.WriteLine(id + (on ? " on" : " off")));
                        ids.Add(id);
                        break;
                    case "unregister": RoleMenu.Unregister(words[1]); ids.Remove(words[1]); break;
                    case "off": off.Add(words[1]); break;
                    case "on": off.Remove(words[1]); break;
                    case "press": for (int i = 1; i < words.Length; i++) Input.down.Add(Enum.Parse<KeyCode>(words[i])); break;
                    // The y value is given from the top and stored from the bottom. On a 1080 high
                    // screen, click 900 560 sets mousePosition to (900, 520), and GUI.Button turns
                    // that back into 560.
                    case "click": Input.mousePosition = new Vector3(float.Parse(words[1]), Screen.height - float.Parse(words[2])); click = true; break;
                    case "leave": LevelGenerator.Instance.Generated = false; break;
                    case "enter": LevelGenerator.Instance.Generated = true; break;
                    case "wait": Time.unscaledTime += float.Parse(words[1]); break;
                }
            }
            catch (Exception error) { Console.WriteLine(error.Message); }
            Frame(plugin, click);
            Console.WriteLine("selected: " + (ids.Find(RoleMenu.IsSelected) ?? "none") + ", input blocked: " + RoleMenu.InputBlocked);
        }
        // At end of input, destroying the plugin sends OnDisable and OnDestroy.
        UnityEngine.Object.Destroy(plugin);
    }
}
