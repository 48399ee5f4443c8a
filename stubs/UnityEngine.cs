// Stand-in for the Unity engine: what RoleMenu calls, plus the hooks a host sets (keys, mouse, event, screen, time); the GUI prints text lines.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;
        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
        public static void Destroy(Object o)
        {
            // This stub runs OnDisable and OnDestroy at once, whereas Unity defers destruction to
            // the end of the frame.
            if (o is GameObject g) { g.SendMessage("OnDisable"); g.SendMessage("OnDestroy"); g.components.ForEach(c => c.destroyed = true); }
            o.destroyed = true;
        }
    }
    public class MonoBehaviour : Object
    {
        public bool isActiveAndEnabled => this;
    }
    public sealed class GameObject : Object
    {
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            components.Add(component);
            // Only Awake is called here. Unity also calls OnEnable right after Awake on an active
            // object.
            Call(component, "Awake");
            return component;
        }
        public void SendMessage(string name) { foreach (MonoBehaviour c in components.ToArray()) Call(c, name); }
        private static void Call(MonoBehaviour c, string name)
        {
            try { c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }
    public enum KeyCode { None, Backspace, Return, Escape, UpArrow, DownArrow, RightArrow, LeftArrow, F5, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt }
    public static class Input
    {
        public static HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static Vector3 mousePosition;
        public static bool GetKey(KeyCode key) => down.Contains(key);
        /// <summary>
        /// This stays true as long as the key is in the set. In Unity, GetKeyDown is true only for
        /// the frame in which the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }
    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
        public static float Min(float a, float b) => Math.Min(a, b);
    }
    public static class Time { public static float unscaledTime; }
    public static class Screen { public static int width = 1920, height = 1080; }
    public enum EventType { Repaint, MouseDown }
    public sealed class Event
    {
        public static Event current = new Event();
        public EventType type;
    }
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
    }
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    }
    public struct Quaternion { public static Quaternion identity => new Quaternion(); }
    public struct Matrix4x4
    {
        internal Vector3 scale;
        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new Matrix4x4 { scale = scale };
    }
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }
    public sealed class RectOffset { public RectOffset(int left, int right, int top, int bottom) { } }
    public enum FontStyle { Normal, Bold }
    public enum TextAnchor { UpperLeft, MiddleLeft }
    public sealed class GUIStyleState { public Color textColor; }
    public sealed class GUIStyle
    {
        public int fontSize;
        public bool wordWrap, richText;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public RectOffset padding;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; wordWrap = other.wordWrap; richText = other.richText; fontStyle = other.fontStyle; alignment = other.alignment; padding = other.padding; normal.textColor = other.normal.textColor; }
    }
    public sealed class GUISkin { public GUIStyle label = new GUIStyle(), button = new GUIStyle(); }
    public static class GUI
    {
        public static Color color = Color.white;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
        public static GUISkin skin = new GUISkin();
        public static void DrawTexture(Rect rect, Texture texture) { }
        public static void Label(Rect rect, string text, GUIStyle style) { if (Event.current.type == EventType.Repaint) Console.WriteLine(text); }
        public static bool Button(Rect rect, string text) => Button(rect, text, skin.button);
        public static bool Button(Rect rect, string text, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint) Console.WriteLine("[" + text + "]" + (enabled ? "" : " (disabled)"));
            float x = Input.mousePosition.x / matrix.scale.x, y = (Screen.height - Input.mousePosition.y) / matrix.scale.y;
            // A click is reported on MouseDown here. Unity's GUI.Button returns true on the
            // mouse-up that follows a press inside it.
            return Event.current.type == EventType.MouseDown && enabled && x >= rect.x && x < rect.x + rect.width && y >= rect.y && y < rect.y + rect.height;
        }
    }
    public class Texture : Object { }
    public enum TextureFormat { RGBA32 }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public static Texture2D whiteTexture { get; } = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }
}
