// Stand-in for the game's own assembly: the instances and fields the host sets, and the calls RoleMenu makes, counted.
using System.Collections.Generic;
using UnityEngine;

public class PlayerAvatar : MonoBehaviour { public static PlayerAvatar instance; internal bool deadSet, spawned; }
public class ChatManager : MonoBehaviour { public static ChatManager instance; internal bool chatActive; }
public class MenuManager : MonoBehaviour { public static MenuManager instance; internal int currentMenuState; }
public class GameManager : MonoBehaviour { public static GameManager instance; }
public class RunManager : MonoBehaviour { public static RunManager instance; }
public class CursorManager : MonoBehaviour { public static CursorManager instance; }
public class LevelGenerator : MonoBehaviour { public static LevelGenerator Instance; public bool Generated; }
public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public enum gameState { Load, Main }
    public gameState currentState;
}
public class CameraAim : MonoBehaviour
{
    public static CameraAim Instance;
    public int aimStops;
    public void OverrideAimStop() => aimStops++;
}
public enum InputKey { }
public class InputManager : MonoBehaviour
{
    public static InputManager instance;
    public int controlsDisabled;
    public void DisableControlsExcept(float time, List<InputKey> except) => controlsDisabled++;
}
public static class SemiFunc
{
    public static bool masterClientOrSingleplayer, menuLevel;
    public static int cursorUnlocks;
    public static bool IsMasterClientOrSingleplayer() => masterClientOrSingleplayer;
    public static bool MenuLevel() => menuLevel;
    public static void CursorUnlock(float time) => cursorUnlocks++;
}
